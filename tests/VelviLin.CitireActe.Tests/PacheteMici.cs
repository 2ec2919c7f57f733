/*
 * Builds tiny ONNX models in code with the Onnx protobuf classes and writes them out as model
 * packages with a YAML manifest, so the reading engine can run without trained networks. Each
 * public model method fills a GraphProto through Model, which sets IR version 8 and opset 13 and
 * serializes the result. Tensor, Valori, Nod, Int and Ints build graph inputs and outputs, float
 * initializers, nodes and attributes. Scrie writes one package directory, and PacheteMotor calls
 * it three times to place a classifier, a row detector and a CTC recognizer in one new temporary
 * directory.
 */
using System.Globalization;
using System.Security.Cryptography;
using Google.Protobuf;
using Onnx;

namespace VelviLin.CitireActe.Tests;

/// <summary>Pachete de model minuscule pentru teste: grafuri ONNX de câteva noduri și manifestul lor.</summary>
internal static class PacheteMici
{
    /// <summary>Clasificator: media canalelor → logits constante (clasa 1 și orientarea 0 câștigă).</summary>
    public static byte[] Clasificator(int clase) => Model(g =>
    {
        g.Input.Add(Tensor("intrare", 1, 3, "H", "W"));
        // The weights are all zero, so the class logits equal b1 whatever the image is. For two
        // classes that is [0, 5].
        g.Initializer.Add(Valori("w1", [3, clase], new float[3 * clase]));
        g.Initializer.Add(Valori("b1", [clase], Enumerable.Range(0, clase).Select(i => i == 1 ? 5f : 0f).ToArray()));
        g.Initializer.Add(Valori("w2", [3, 4], new float[12]));
        g.Initializer.Add(Valori("b2", [4], [5f, 0f, 0f, 0f]));
        // GlobalAveragePool turns [1,3,H,W] into [1,3,1,1], and Flatten with axis 1 gives [1,3].
        // That is the shape MatMul needs against the [3, classes] and [3, 4] weights, and it lets
        // the input size stay symbolic.
        g.Node.Add(Nod("GlobalAveragePool", ["intrare"], ["gap"]));
        g.Node.Add(Nod("Flatten", ["gap"], ["f"], Int("axis", 1)));
        g.Node.Add(Nod("MatMul", ["f", "w1"], ["m1"]));
        g.Node.Add(Nod("Add", ["m1", "b1"], ["clase"]));
        g.Node.Add(Nod("MatMul", ["f", "w2"], ["m2"]));
        g.Node.Add(Nod("Add", ["m2", "b2"], ["orientare"]));
        g.Output.Add(Tensor("clase", 1, clase));
        g.Output.Add(Tensor("orientare", 1, 4));
    });

    /// <summary>Detector: logit = 10 − 20 × luminozitate, mediat pe celule de 4 px (întunericul e text).</summary>
    public static byte[] Detector() => Model(g =>
    {
        g.Input.Add(Tensor("intrare", 1, 3, "H", "W"));
        // Each channel is weighted by −20/3. A pixel at 1 in all three channels gives 10 − 3 ×
        // 20/3 = −10, and a pixel at 0 gives +10.
        g.Initializer.Add(Valori("wc", [1, 3, 1, 1], [-20f / 3, -20f / 3, -20f / 3]));
        g.Initializer.Add(Valori("bc", [1], [10f]));
        g.Node.Add(Nod("Conv", ["intrare", "wc", "bc"], ["c"]));
        // Non-overlapping 4×4 windows make each map cell cover 4 px, which matches the
        // pas_orizontal: 4 that PacheteMotor writes for this package.
        g.Node.Add(Nod("AveragePool", ["c"], ["harta"], Ints("kernel_shape", 4, 4), Ints("strides", 4, 4)));
        g.Output.Add(Tensor("harta", 1, 1, "h", "w"));
    });

    /// <summary>Recunoaștere CTC pe alfabetul „A”: coloanele întunecate dau „A”, cele albe blank.</summary>
    public static byte[] Recunoastere() => Model(g =>
    {
        // Height is fixed at 32, so the 32-tall pool collapses every column block to one value; N
        // and W stay symbolic.
        g.Input.Add(Tensor("intrare", "N", 1, 32, "W"));
        // DataType 7 is INT64, the type Reshape requires for its shape input. In ONNX Reshape a 0
        // copies the input dimension, so [0, 0, 1] keeps the first two dimensions and makes the
        // last one 1.
        var forma = new TensorProto { Name = "forma", DataType = 7 };
        forma.Dims.Add(3);
        forma.Int64Data.Add([0, 0, 1]);
        g.Initializer.Add(forma);
        // For a strip with brightness v the logits are [10v, 10 − 10v]. A dark strip (v = 0) gives
        // [0, 10], so index 1, the letter A, wins. A white strip (v = 1) gives [10, 0], so index
        // 0, the blank, wins.
        g.Initializer.Add(Valori("wr", [1, 2], [10f, -10f]));
        g.Initializer.Add(Valori("br", [2], [0f, 10f]));
        // Pooling leaves [N,1,1,W/4]. The transpose to [N,W/4,1,1] and the reshape to [N,W/4,1]
        // turn this into one time step per 4-px strip, holding that strip's average brightness.
        g.Node.Add(Nod("AveragePool", ["intrare"], ["p"], Ints("kernel_shape", 32, 4), Ints("strides", 32, 4)));
        g.Node.Add(Nod("Transpose", ["p"], ["t"], Ints("perm", 0, 3, 1, 2)));
        g.Node.Add(Nod("Reshape", ["t", "forma"], ["r"]));
        g.Node.Add(Nod("MatMul", ["r", "wr"], ["m"]));
        g.Node.Add(Nod("Add", ["m", "br"], ["a"]));
        // Log-softmax over axis 2, the two-symbol axis, gives the per-step log-probabilities a CTC
        // decoder reads.
        g.Node.Add(Nod("LogSoftmax", ["a"], ["logp"], Int("axis", 2)));
        g.Output.Add(Tensor("logp", "N", "T", 2));
    });

    /// <summary>Scrie pachetul <c>&lt;id&gt;-1.0.0</c>: fișierele, apoi manifestul cu mărimile și SHA-256 lor.</summary>
    public static string Scrie(string director, string id, IReadOnlyDictionary<string, byte[]> fisiere,
        string intrare, string iesire, string? clase = null, string licenta = "MIT")
    {
        // The version in the directory name is fixed at 1.0.0, matching the versiune written into
        // the manifest.
        var dir = Directory.CreateDirectory(Path.Combine(director, id + "-1.0.0")).FullName;
        var lista = new List<string>();
        foreach (var (nume, octeti) in fisiere)
        {
            File.WriteAllBytes(Path.Combine(dir, nume), octeti);
            // Each entry records the lowercase hex SHA-256 and the byte count of exactly the bytes
            // just written. Any later change to the file therefore disagrees with the manifest,
            // which PachetModelVerificaHashSiLicenta relies on.
            lista.Add($"  {nume}: {{ sha256: {Convert.ToHexStringLower(SHA256.HashData(octeti))}, octeti: {octeti.Length} }}");
        }
        // Holes in this raw string take double braces, so the single braces of the YAML flow maps
        // stay literal. Each file entry starts with two spaces, which nests it under fisiere: once
        // the common indentation is removed. If clase is not given, it becomes an empty list.
        File.WriteAllText(Path.Combine(dir, "manifest.yaml"), $$"""
            id: {{id}}
            versiune: "1.0.0"
            format: onnx
            opset: 13
            fisiere:
            {{string.Join("\n", lista)}}
            licenta: { spdx: {{licenta}} }
            intrare: {{intrare}}
            iesire: {{iesire}}
            clase: {{clase ?? "[]"}}
            compatibil: { modul_min: "1.0.0", schema_config: 1 }
            """);
        return dir;
    }

    /// <summary>Cele trei pachete cerute de motor, într-un director nou.</summary>
    public static string PacheteMotor()
    {
        var dir = Directory.CreateTempSubdirectory("pachete-").FullName;
        // A scale of 1/255 maps 8-bit pixels to 0..1, the range the detector and recognizer
        // arithmetic above is worked out for.
        const string norm = "normalizare: { scala: 0.00392156862745098, deplasare: 0 }";
        // With two classes the fixed logits make index 1 win, so the engine should see
        // ci/ci_2009/fata.
        Scrie(dir, "cls-acte", new Dictionary<string, byte[]> { ["model.onnx"] = Clasificator(2) },
            $"{{ nume: intrare, forma: [1, 3, 64, 64], {norm} }}", "{ nume: clase, tip: clasificare }",
            "[altceva, ci/ci_2009/fata]");
        Scrie(dir, "det-randuri", new Dictionary<string, byte[]> { ["model.onnx"] = Detector() },
            $"{{ nume: intrare, forma: [1, 3, 544, 864], {norm} }}", "{ nume: harta, tip: harta_randuri, pas_orizontal: 4, micsorare: 1 }");
        // The alphabet holds only A, which becomes symbol 1 next to blank 0.
        Scrie(dir, "rec-randuri", new Dictionary<string, byte[]> { ["model.onnx"] = Recunoastere(), ["alfabet.txt"] = "A"u8.ToArray() },
            $"{{ nume: intrare, forma: [1, 1, 32, 256], {norm} }}", "{ nume: logp, tip: ctc, pas_orizontal: 4, blank: 0 }");
        return dir;
    }

    private static byte[] Model(Action<GraphProto> graf)
    {
        var g = new GraphProto { Name = "test" };
        graf(g);
        var m = new ModelProto { IrVersion = 8, Graph = g, ProducerName = "teste" };
        m.OpsetImport.Add(new OperatorSetIdProto { Domain = "", Version = 13 });
        return m.ToByteArray();
    }

    /// <summary>
    /// A string dimension becomes a symbolic DimParam, and anything else becomes a fixed DimValue
    /// through Convert.ToInt64. ElemType 1 is FLOAT.
    /// </summary>
    private static ValueInfoProto Tensor(string nume, params object[] dimensiuni)
    {
        var forma = new TensorShapeProto();
        foreach (var d in dimensiuni)
            forma.Dim.Add(d is string p ? new TensorShapeProto.Types.Dimension { DimParam = p }
                                        : new TensorShapeProto.Types.Dimension { DimValue = Convert.ToInt64(d, CultureInfo.InvariantCulture) });
        return new ValueInfoProto
        {
            Name = nume,
            Type = new TypeProto { TensorType = new TypeProto.Types.Tensor { ElemType = 1, Shape = forma } },
        };
    }

    private static TensorProto Valori(string nume, long[] dimensiuni, float[] valori)
    {
        // DataType 1 is FLOAT. The values are stored row-major, so their count must equal the
        // product of the dimensions.
        var t = new TensorProto { Name = nume, DataType = 1 };
        t.Dims.Add(dimensiuni);
        t.FloatData.Add(valori);
        return t;
    }

    private static NodeProto Nod(string op, string[] intrari, string[] iesiri, params AttributeProto[] atribute)
    {
        var n = new NodeProto { OpType = op };
        n.Input.Add(intrari);
        n.Output.Add(iesiri);
        n.Attribute.Add(atribute);
        return n;
    }

    private static AttributeProto Int(string nume, long v) =>
        new() { Name = nume, Type = AttributeProto.Types.AttributeType.Int, I = v };

    private static AttributeProto Ints(string nume, params long[] v)
    {
        var a = new AttributeProto { Name = nume, Type = AttributeProto.Types.AttributeType.Ints };
        a.Ints.Add(v);
        return a;
    }
}
