/*
 * Classifies a page image with an ONNX model whose input, outputs and class list come from a
 * package manifest. Logituri letterboxes the page to a square of the input side, turns it into a
 * normalised tensor, runs the session and reads two vectors: type logits and orientation logits.
 * Clasifica softmaxes both, sums the type probabilities into three levels by splitting class names
 * on '/', and takes the orientation as the winning index times 90 degrees. The async method only
 * wraps that synchronous result, and Dispose releases the session given to the constructor.
 */
namespace VelviLin.CitireActe.ModA.Clasificare;

using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using VelviLin.CitireActe.Componente;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.Modele;

/// <summary>
/// Implementarea clasificatorului de tipuri: ONNX Runtime peste un pachet de model
/// (intrarea, ieșirile și clasele vin din manifest).
/// </summary>
public sealed class ClasificatorOnnx : IClasificatorDocument
{
    public const string Altceva = "altceva";

    private readonly PachetModel _pachet;
    private readonly SesiuneModel _sesiune;

    public string Nume => "clasificator-onnx";
    public string Versiune => _pachet.Manifest.Id + "@" + _pachet.Manifest.Versiune;

    /// <summary>Clasele modelului, din manifest.</summary>
    public IReadOnlyList<string> Clase => _pachet.Manifest.Clase;

    public ClasificatorOnnx(PachetModel pachet, SesiuneModel sesiune)
    {
        // Packages whose output type is not "clasificare" are rejected before any field is set.
        if (pachet.Manifest.Iesire.Tip != "clasificare")
            throw new PachetModelInvalidException(pachet.Manifest.Id,
                "nu e un clasificator");
        _pachet = pachet;
        _sesiune = sesiune;
    }

    /// <summary>Logițurile brute (tip, orientare).</summary>
    internal (float[] Tip, float[] Orientare) Logituri(Raster document)
    {
        var m = _pachet.Manifest;
        // The third entry of the input shape is used as the square side, and the padding value is
        // cast to a byte.
        using var panza = Letterbox.Patrat(document, m.Intrare.Forma[2], (byte)m.Intrare.Completare);
        var tensor = Letterbox.CaTensor(panza, m.Intrare.Normalizare);
        using var iesiri = _sesiune.Sesiune.Run(new[]
        {
            NamedOnnxValue.CreateFromTensor(m.Intrare.Nume, tensor),
        });
        float[] tipLog = iesiri.First(o => o.Name == m.Iesire.Nume).AsEnumerable<float>().ToArray();
        // When the manifest names no orientation output, the name "orientare" is used; First
        // throws if no output has that name.
        float[] orLog = iesiri.First(o => o.Name == (m.Iesire.Orientare ?? "orientare"))
            .AsEnumerable<float>().ToArray();
        return (tipLog, orLog);
    }

    public Task<RezultatClasificare> ClasificaAsync(Raster document, CancellationToken ct)
        => Task.FromResult(Clasifica(document).Rezultat);

    /// <summary>
    /// Clasifică și întoarce tripletul ierarhic + orientarea. Clasa „altceva"
    /// contribuie doar la nivelul de tip.
    /// </summary>
    public (RezultatClasificare Rezultat, string ClasaTop, double ProbabilitateTop,
        IReadOnlyList<Probabilitate> Intrarii) Clasifica(Raster document)
    {
        var (tipLog, orLog) = Logituri(document);
        var tip = Softmax(tipLog);
        var rotatie = Softmax(orLog);
        // ---- Tripletul ierarhic ----
        var probTip = new Dictionary<string, double>();
        var probCat = new Dictionary<string, double>();
        var probFrn = new Dictionary<string, double>();
        double probAltceva = 0;
        // The loop indexes Clase by position, so the class list must be at least as long as the
        // type vector.
        for (int i = 0; i < tip.Length; i++)
        {
            string clasa = Clase[i];
            // "altceva" has no slashes, so it is handled before the split and counts only at the
            // type level and in probAltceva.
            if (clasa == Altceva)
            {
                probAltceva += tip[i];
                probTip[Altceva] = probTip.GetValueOrDefault(Altceva) + tip[i];
                continue;
            }
            // Each other class needs at least three parts: "a/b/c" with p = 0.4 adds 0.4 to type
            // a, to probFrn under b and to probCat under c.
            var bucati = clasa.Split('/');
            probTip[bucati[0]] = probTip.GetValueOrDefault(bucati[0]) + tip[i];
            probFrn[bucati[1]] = probFrn.GetValueOrDefault(bucati[1]) + tip[i];
            probCat[bucati[2]] = probCat.GetValueOrDefault(bucati[2]) + tip[i];
        }

        // ---- Orientarea + clasele ordonate descrescător ----
        int rotatieGr = Array.IndexOf(rotatie, rotatie.Max()) * 90;
        // On ties, IndexOf returns the first maximum.
        int top = Array.IndexOf(tip, tip.Max());
        var clase = tip.Select((v, i) => new Probabilitate(Clase[i], v))
            .OrderByDescending(x => x.P).ToList();

        IReadOnlyList<Probabilitate> Ordonat(Dictionary<string, double> d)
            => d.OrderByDescending(kv => kv.Value)
                .Select(kv => new Probabilitate(kv.Key, kv.Value)).ToList();

        // The dictionaries are passed as type, then the third part, then the second; for example,
        // orientation index 2 gives 180 degrees.
        return (new RezultatClasificare(Ordonat(probTip), Ordonat(probCat), Ordonat(probFrn), rotatieGr, probAltceva)
        {
            ProbabilitatiOrientare = rotatie,
        }, Clase[top], tip[top], clase);
    }

    /// <summary>
    /// Subtracting the maximum keeps Exp from overflowing: [1, 2] becomes exp(-1), exp(0), giving
    /// about 0.269 and 0.731.
    /// </summary>
    internal static double[] Softmax(float[] v)
    {
        double max = v.Max();
        var e = v.Select(x => Math.Exp(x - max)).ToArray();
        double s = e.Sum();
        return e.Select(x => x / s).ToArray();
    }

    public void Dispose() => _sesiune.Dispose();
}
