using System.Text.Json;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.ModA.Extragere;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Varianta izotonă (pool adjacent violators) a calibratorului de încredere. Grupe: câte o curbă
/// proprie per câmp plus curba <c>implicit</c> pentru câmpurile fără observații suficiente.
/// Pragul fiecărei curbe e cel de la care limita Wilson superioară (95%) a ratei de eroare
/// rămâne sub riscul țintă. Fără curbă aplicabilă, încrederea rămâne neschimbată.
/// </summary>
public sealed class CalibratorIzoton : ICalibratorIncredere
{
    /// <summary>Prefixul numelor de fișier ale calibratorului (<c>calibrare-*.json</c>).</summary>
    public const string PrefixFisier = "calibrare-";

    private readonly FisierCalibrare _fisier;
    public CalibratorIzoton(FisierCalibrare fisier) => _fisier = fisier;

    public string Versiune => _fisier.Versiune;

    /// <summary>Fișierul de calibrare încărcat.</summary>
    public FisierCalibrare Fisier => _fisier;

    /// <summary>
    /// With no per-field curve and no `implicit` group, the raw confidence passes through
    /// unchanged.
    /// </summary>
    public double Calibreaza(string camp, CampCitit citit)
        => Grup(camp)?.Functie.Evalueaza(citit.Incredere) ?? citit.Incredere;

    public double? Prag(string camp) => Grup(camp)?.Prag;

    /// <summary>
    /// A field's own curve wins; otherwise the `implicit` curve applies; null when the file has
    /// neither.
    /// </summary>
    private GrupCalibrare? Grup(string camp)
        => _fisier.Grupuri.GetValueOrDefault(camp) ?? _fisier.Grupuri.GetValueOrDefault("implicit");

    /// <summary>
    /// Cel mai NOU calibrator găsit în director — sortarea după versiune, nu după nume.
    /// <c>null</c> dacă directorul nu există sau nu conține calibratoare.
    /// </summary>
    public static CalibratorIzoton? DinDirector(string director)
    {
        if (!Directory.Exists(director))
            return null;
        // Every matching file is deserialized before sorting, so one malformed file makes the
        // whole lookup throw.
        var fisiere = Directory.EnumerateFiles(director, $"{PrefixFisier}*.json")
            .Select(f =>
                JsonSerializer.Deserialize<FisierCalibrare>(File.ReadAllText(f), ContracteJson.Optiuni)!)
            .OrderBy(f => MotorCitireActe.CheieVersiune(f.Versiune))
            .ToList();
        // Sorted ascending by version key, so the last element is the newest; file name order
        // plays no part.
        return fisiere.Count == 0 ? null : new CalibratorIzoton(fisiere[^1]);
    }

    /// <summary>
    /// Antrenează un calibrator dintr-un lot de observații. Observațiile sunt grupate per câmp;
    /// câmpurile cu prea puține observații pică în grupul <c>implicit</c> (curba globală).
    /// </summary>
    public static FisierCalibrare Antreneaza(
        IReadOnlyList<ObservatieCalibrare> observatii, string versiune,
        IReadOnlyList<string> pachete, OptiuniCalibrare? optiuni = null)
    {
        optiuni ??= new OptiuniCalibrare();
        var grupuri = new Dictionary<string, GrupCalibrare>();

        // Only fields with at least ObservatiiMinime observations get their own curve; the rest
        // fall to `implicit`.
        foreach (var g in observatii.GroupBy(o => o.Camp)
                     .Where(g => g.Count() >= optiuni.ObservatiiMinime))
            grupuri[g.Key] = Potriveste(g.ToList(), optiuni.RiscTinta);

        // The `implicit` curve is built only when the whole batch reaches ObservatiiMinime, even
        // if no single field does.
        if (observatii.Count >= optiuni.ObservatiiMinime)
        {
            // Câmpurile critice stau complet afară din grupul `implicit`; curba globală se
            // ajustează pe cele necritice. Dacă lotul nu conține deloc câmpuri necritice,
            // curba globală rămâne pe întregul lot.
            var @implicit = observatii.Where(o => !optiuni.Critice.Contains(o.Camp))
                .DefaultIfEmpty().Where(o => o is not null).ToList();
            // If every observation is critical, the filtered list is empty and the global curve is
            // fitted on the full batch.
            grupuri["implicit"] = Potriveste(@implicit is { Count: >= 1 } ? @implicit : observatii, optiuni.RiscTinta);
        }

        return new FisierCalibrare
        {
            Versiune = versiune,
            Pachete = pachete,
            Grupuri = grupuri,
            RiscTinta = optiuni.RiscTinta,
        };
    }

    private static GrupCalibrare Potriveste(IReadOnlyList<ObservatieCalibrare> obs, double risc)
    {
        var functie = Izotona(obs.Select(o => o.IncredereBruta).ToList(),
            obs.Select(o => o.Corect ? 1.0 : 0.0).ToList());
        // Threshold and ECE are measured on the calibrated confidences of the same observations
        // used for fitting.
        var calib = obs.Select(o => (Incredere: functie.Evalueaza(o.IncredereBruta), o.Corect)).ToList();
        return new GrupCalibrare(functie, PragPeRisc(calib, risc), obs.Count,
            Math.Round(Ece(calib), 5));
    }

    /// <summary>
    /// Pool adjacent violators: potrivire izotonă 1-D pe unități ordonate după încrederea
    /// brută. Fiecare bloc dă punctul său de început și, dacă acoperă un interval, și
    /// punctul de sfârșit, la același nivel.
    /// </summary>
    public static FunctieIzotona Izotona(IReadOnlyList<double> x, IReadOnlyList<double> y)
    {
        // Points are visited in ascending raw confidence; ties keep their input order.
        var ordine = Enumerable.Range(0, x.Count).OrderBy(i => x[i]).ToList();
        // blocuri (suma valorilor, numărul, minim, maxim)
        var blocuri = new List<(double Suma, double Numar, double Min, double Max)>();
        foreach (var i in ordine)
        {
            blocuri.Add((y[i], 1, x[i], x[i]));
            // Merge backwards while the previous block's mean exceeds the last one's, so block
            // means end up non-decreasing. Example: y 1,0 at x 0.2,0.3 merge into one block of
            // mean 0.5 over 0.2–0.3.
            while (blocuri.Count >= 2 &&
                   blocuri[^2].Suma / blocuri[^2].Numar > blocuri[^1].Suma / blocuri[^1].Numar)
            {
                var (s, n, lo, _) = blocuri[^2];
                var (s2, n2, _, hi) = blocuri[^1];
                blocuri.RemoveRange(blocuri.Count - 2, 2);
                blocuri.Add((s + s2, n + n2, lo, hi));
            }
        }
        var puncteX = new List<double>();
        var puncteY = new List<double>();
        foreach (var (suma, numar, min, max) in blocuri)
        {
            var medie = suma / numar;
            puncteX.Add(min);
            puncteY.Add(medie);
            // capătul superior al blocului intră în curbă la același nivel
            if (max > min)
            {
                puncteX.Add(max);
                puncteY.Add(medie);
            }
        }
        return new FunctieIzotona(puncteX, puncteY);
    }

    /// <summary>
    /// Cel mai mic prag de încredere pentru care limita Wilson superioară (95%) a ratei de
    /// eroare rămâne sub risc: se parcurge de la încrederea cea mai mare în jos, acumulând
    /// erorile; încrederile egale nu se despart. Dacă niciun prag nu trece, rezultatul e
    /// <c>null</c>.
    /// </summary>
    public static double? PragPeRisc(IReadOnlyList<(double Incredere, bool Corect)> obs, double risc)
    {
        var ordonate = obs.OrderByDescending(o => o.Incredere).ToList();
        double? prag = null;
        var erori = 0;
        for (var i = 0; i < ordonate.Count; i++)
        {
            if (!ordonate[i].Corect)
                erori++;
            // Equal confidences are evaluated together, so the threshold never separates tied
            // observations.
            if (i + 1 < ordonate.Count && ordonate[i + 1].Incredere == ordonate[i].Incredere)
                continue; // încrederile egale se evaluează împreună
            // The count is errors, so this bounds the error rate. Scanning from high to low, the
            // last passing prefix gives the lowest threshold; a later prefix may pass even if an
            // earlier one failed.
            if (LimitaWilson(erori, i + 1) <= risc)
                prag = ordonate[i].Incredere;
        }
        return prag;
    }

    /// <summary>Limita superioară Wilson (z=1.96) pentru proporția de succese.</summary>
    public static double LimitaWilson(int succese, int total, double z = 1.96)
    {
        // With no data the bound is 1, the worst case, so no risk below 1 can pass.
        if (total == 0)
            return 1;
        // Example: 0 errors out of 100 at z=1.96 gives about 0.037.
        var p = (double)succese / total;
        var z2 = z * z;
        return (p + z2 / (2 * total) + z * Math.Sqrt(p * (1 - p) / total + z2 / (4.0 * total * total)))
               / (1 + z2 / total);
    }

    /// <summary>
    /// Expected Calibration Error pe intervale egale: greutatea intervalului × |încrederea
    /// medie calibrată − acuratețea medie|.
    /// </summary>
    public static double Ece(IReadOnlyList<(double Incredere, bool Corect)> obs, int intervale = 10)
    {
        if (obs.Count == 0)
            return 0;
        var e = 0.0;
        // Bins are floor(confidence×10); confidence 1.0 is folded into the top bin 9. Empty bins
        // add nothing.
        foreach (var interval in obs.GroupBy(o => Math.Min(intervale - 1, (int)(o.Incredere * intervale))))
            e += (double)interval.Count() / obs.Count
                 * Math.Abs(interval.Average(o => o.Incredere) - interval.Average(o => o.Corect ? 1.0 : 0.0));
        return e;
    }
}
