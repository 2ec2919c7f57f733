using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;

using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Contracte;

namespace VelviLin.CitireActe.Modele;

// Pachetul de model dintr-un director (design §2 b, §5, §11.2): componenta
// distincta de calibrare/schema. Fail-closed: manifestul lipsa sau necitibil,
// hash-ul oricarui fisier diferit de manifest, licenta in afara listei
// permise, opset mai mare decat poate procesa codul sau versiune
// incompatibila => PachetModelInvalid (design §5) — nu modul degradat.
public sealed class PachetModelInvalidException(string pachet, string motiv)
    : Exception($"Pachetul de model „{pachet}” nu poate fi încărcat: {motiv}")
{
    public string Pachet { get; } = pachet;
}

// Pachetul validat de încărcare (design §11.2).
public sealed class PachetModel
{
    // Opsetul maxim pe care motorul îl procesează acum — un set
    // cu opset mai mare e refuzat la încărcare, nu pe la mijloc.
    public const int OpsetMaxim = 20;

    // Licențe de ponderi cu care motorul confirmă comercial pachetul (§11.2).
    public static readonly IReadOnlySet<string> LicentePermise =
        new HashSet<string>(StringComparer.Ordinal)
        {
            "LicenseRef-VelviLin-Proprietar",
            "MIT",
            "Apache-2.0",
            "BSD-2-Clause",
            "BSD-3-Clause"
        };

    private PachetModel(string director, ManifestModel manifest)
    {
        Director = director;
        Manifest = manifest;
    }

    public string Director { get; }
    public ManifestModel Manifest { get; }

    // Calea unui fișier din pachet.
    public string Cale(string fisier) => Path.Combine(Director, fisier);

    // Modelul efectiv (primul .onnx din listă), nu
    // literal „model.onnx" — corect și pentru pachetele cu model.onnx.data.
    public string CaleModel => Cale(Manifest.Fisiere.Keys.First(
        f => f.EndsWith(".onnx", StringComparison.OrdinalIgnoreCase)));

    public static PachetModel Incarca(string director)
    {
        // Trailing separators are trimmed so that "dir/" still yields "dir" as the package name
        // rather than an empty string.
        var pachet = Path.GetFileName(director.TrimEnd(
            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        var cale = Path.Combine(director, "manifest.yaml");
        if (!File.Exists(cale))
            throw new PachetModelInvalidException(pachet, "lipsește manifest.yaml");
        ManifestModel manifest;
        try
        {
            // YAML-ul e convertit pe structură la intrare (YamlJson), nu prin serializer YAML.
            var yaml = File.ReadAllText(cale, System.Text.Encoding.UTF8);
            var nod = YamlJson.Converteste(yaml, "manifest.yaml") as JsonObject
                ?? throw new PachetModelInvalidException(pachet, "manifestul e gol");
            // A PachetModelInvalidException thrown inside this try passes through unchanged,
            // because the catch filter only takes JSON and configuration errors.
            manifest = JsonSerializer.Deserialize<ManifestModel>(nod, ContracteJson.Optiuni)
                ?? throw new PachetModelInvalidException(pachet, "manifestul e gol");
        }
        catch (Exception e) when (e is JsonException or ConfigurareInvalidaException)
        {
            // Only parse errors are rewrapped here. File read errors propagate as they are.
            throw new PachetModelInvalidException(pachet, $"manifestul nu e valid ({e.Message})");
        }

        // From here on, errors name the manifest's id and version instead of the directory name.
        var id = $"{manifest.Id} {manifest.Versiune}";
        // This is an ordinal, case-sensitive match, so "ONNX" is refused.
        if (manifest.Format != "onnx")
            throw new PachetModelInvalidException(id,
                $"formatul „{manifest.Format}” nu e suportat (doar onnx)");
        // Opset equal to OpsetMaxim (20) is accepted. Only a higher value is refused.
        if (manifest.Opset > OpsetMaxim)
            throw new PachetModelInvalidException(id,
                $"cere opset {manifest.Opset}; motorul suportă cel mult {OpsetMaxim}");
        if (!LicentePermise.Contains(manifest.Licenta.Spdx))
            throw new PachetModelInvalidException(id,
                $"licența ponderilor „{manifest.Licenta.Spdx}” nu e permisă");
        if (CompareVersiuni(InformatiiModul.Versiune, manifest.Compatibil.ModulMin) < 0)
            throw new PachetModelInvalidException(id,
                $"cere modulul ≥ {manifest.Compatibil.ModulMin}; aveți {InformatiiModul.Versiune}");
        // This guarantees that the First call in CaleModel finds a match, so it never throws on a
        // validated package.
        if (!manifest.Fisiere.Keys.Any(f => f.EndsWith(".onnx", StringComparison.OrdinalIgnoreCase)))
            throw new PachetModelInvalidException(id, "manifestul nu listează niciun fișier .onnx");

        foreach (var (fisier, info) in manifest.Fisiere)
        {
            var caleFisier = Path.Combine(director, fisier);
            if (!File.Exists(caleFisier))
                throw new PachetModelInvalidException(id, $"lipsește fișierul {fisier}");
            using var fs = File.OpenRead(caleFisier);
            // Because of the short-circuit, a size mismatch refuses the file without hashing it.
            // The hash is lowercase hex compared with exact string equality, so the manifest must
            // store it in lowercase.
            if (fs.Length != info.Octeti
                || Convert.ToHexStringLower(SHA256.HashData(fs)) != info.Sha256)
                throw new PachetModelInvalidException(id,
                    $"fișierul {fisier} a fost modificat (hash diferit de manifest)");
        }
        // This is reached only when every file listed in the manifest exists with the expected
        // size and hash.
        return new PachetModel(director, manifest);
    }

    // Comparare semantică simplă pe segmentele numerice — suficientă pentru
    // versiuni x.y.z cu sufixe (1.4.21-alpha-walk-quality-v3).
    private static int CompareVersiuni(string a, string b)
    {
        // Everything after the first '-' is dropped, and any non-numeric segment counts as 0. So
        // "1.4.21-alpha" and "1.4.21" compare equal.
        static int[] Parti(string v) =>
            v.Split('-')[0].Split('.').Select(p => int.TryParse(p, out var n) ? n : 0).ToArray();
        var pa = Parti(a);
        var pb = Parti(b);
        // Missing trailing segments count as 0. Comparing "1.4.21" with "1.4" gives [1,4,21]
        // against [1,4,0], so the result is positive; "1.4" and "1.4.0" are equal.
        for (var i = 0; i < Math.Max(pa.Length, pb.Length); i++)
        {
            var x = i < pa.Length ? pa[i] : 0;
            var y = i < pb.Length ? pb[i] : 0;
            if (x != y) return x.CompareTo(y);
        }
        return 0;
    }
}
