using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.Documente.Pdf;
using VelviLin.CitireActe.Motor;
using VelviLin.Helpers;

namespace PDFManager;

/// <summary>
/// Detectarea paginilor cu „FIȘA DE DATE A IMOBILULUI” într-un PDF scanat, prin OCR.
/// Se citește partea de sus a paginii la mai multe scări; dacă titlul nu apare,
/// se citește partea de jos întoarsă cu 180°, pentru paginile scanate invers.
/// </summary>
public static class DetectorFisaDate
{
    public const string TitluFisa = "FIȘA DE DATE A IMOBILULUI";
    public const double PragImplicit = 0.65;
    public const double PragInceput = 0.50;
    public const double FractieSusImplicita = 0.25;
    private const double Dpi = 200;

    /// <summary>Scara folosită la citirea părții de jos întoarse.</summary>
    internal const double ScaraIntoarsa = 5d;

    /// <summary>Scările încercate, în ordine, pe partea de sus a paginii.</summary>
    internal static readonly double[] Scari = [ScaraIntoarsa, 4d, 6d];

    private static readonly object Poarta = new object();

    private static Task<CititorTextPagina>? _cititor;

    /// <summary>Motorul OCR, încărcat o singură dată per proces. Un task eșuat sau
    /// anulat nu se păstrează; următorul apel reîncearcă.</summary>
    private static Task<CititorTextPagina> Cititor()
    {
        lock (Poarta)
        {
            // A faulted or canceled task is dropped under the lock, so a failed load is retried.
            // Concurrent callers share one pending load.
            if (_cititor is { IsFaulted: true } or { IsCanceled: true }) _cititor = null;
            return _cititor ??= Task.Run(() =>
            {
                var cfg = VelviLin.CitireActe.Configurare.IncarcatorConfigurare.Incarca(null, null);
                var date = VelviLin.CitireActe.Configurare.DirectorDate.Cale(cfg);
                var pachete = MotorCitireActe.CautaPachete(date, null) ??
                              throw new InvalidOperationException("Nu s-a găsit pachetul OCR.");
                return CititorTextPagina.DinPachete(pachete, cfg);
            });
        }
    }

    /// <summary>
    /// Indicii (0-based, în șirul concatenat al fișierelor) paginilor pare ale
    /// fiecărui fișier. <paramref name="paginiPeFisier"/> = numărul de pagini
    /// al fiecărui PDF consecutiv.
    /// </summary>
    public static List<int> PaginiCandidate(IReadOnlyList<int> paginiPeFisier)
    {
        var lista = new List<int>();
        var deBaza = 0;
        foreach (var pagini in paginiPeFisier)
        {
            // Only pages 0, 2, 4 … of each file are taken. With files of 3 and 4 pages this gives
            // 0, 2, 3, 5, since each file restarts on its own even page.
            for (var i = 0; i < pagini; i += 2) lista.Add(deBaza + i);
            deBaza += pagini;
        }
        return lista;
    }

    /// <summary>
    /// Găsește paginile care conțin titlul. Indexați 0-based.
    /// </summary>
    public static async Task<List<int>> DetecteazaPaginiAsync(string pdf,
        string titlu = TitluFisa, double fractieSus = FractieSusImplicita,
        double prag = PragImplicit,
        IProgress<(int Procesat, int Total)>? progres = null,
        CancellationToken ct = default,
        IReadOnlyList<int>? candidate = null) =>
        (await DetecteazaFiseAsync(pdf, titlu, fractieSus, prag,
            progres, ct, candidate)).Select(f => f.Pagina).ToList();

    /// <summary>
    /// Ca <see cref="DetecteazaPaginiAsync"/>, întorcând și scorul, orientarea și
    /// rândurile citite ale fiecărei potriviri.
    /// </summary>
    public static async Task<List<FisaGasita>> DetecteazaFiseAsync(string pdf,
        string titlu = TitluFisa, double fractieSus = FractieSusImplicita,
        double prag = PragImplicit,
        IProgress<(int Procesat, int Total)>? progres = null,
        CancellationToken ct = default,
        IReadOnlyList<int>? candidate = null)
    {
        var cititor = await Cititor();
        var tinta = Normalizeaza(titlu);

        // Opening the PDF, rendering and the page loop run off the caller's thread, so a WPF UI
        // thread stays free.
        return await Task.Run(async () =>
        {
            using var document = DocumentPdf.Deschide(pdf);
            // implicit: paginile pare (0-based); lista primită se limitează
            // la paginile existente în document
            var pagini = (candidate ?? Enumerable.Range(0, document.NumarPagini)
                    .Where(p => p % 2 == 0).ToList())
                .Where(p => p >= 0 && p < document.NumarPagini).Distinct()
                .OrderBy(p => p).ToList();
            var gasite = new List<FisaGasita>();

            for (var k = 0; k < pagini.Count; k++)
            {
                ct.ThrowIfCancellationRequested();
                var i = pagini[k];
                try
                {
                    var fisa = await DetecteazaPaginaAsync(cititor, document, i, tinta,
                        fractieSus, prag, ct);
                    if (fisa != null)
                    {
                        gasite.Add(fisa);
                        MessageManager.SendMessage(
                            $"Fișa: pagina {i + 1}/{document.NumarPagini} (scor {fisa.Scor:F2}{(fisa.Intoarsa ? ", întoarsă" : "")})",
                            Brushes.LimeGreen);
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    MessageManager.SendStatus($"Fișa: pagina {i + 1} omisă: {ex.Message}",
                        Brushes.Orange);
                }
                // Progress is reported for skipped and unmatched pages too, so Procesat always
                // reaches Total.
                progres?.Report((k + 1, pagini.Count));
            }
            return gasite;
        }, ct);
    }

    private static async Task<FisaGasita?> DetecteazaPaginaAsync(CititorTextPagina cititor,
        DocumentPdf document, int i, string tinta, double fractieSus, double prag,
        CancellationToken ct)
    {
        // partea de sus a paginii, citită la fiecare scară până la prima potrivire
        using (var cadru = document.RandeazaPagina(i, Dpi, fractieSus))
        {
            // Scales are tried in order and the first one that passes wins. The upside-down pass
            // runs only after all of them fail.
            foreach (var scara in Scari)
            {
                // Dpi / 25.4 gives pixels per millimetre, about 7.87 at 200 dpi. The predicate
                // lets the reader stop early once a line already passes.
                var colt = await cititor.CitesteAsync(cadru, Dpi / 25.4, scara,
                    text => AsemanareSpatiala(text, tinta) >= prag, ct);
                var asemanare = AsemanareSpatiala(colt, tinta);
                if (asemanare >= prag)
                    return new FisaGasita(i, asemanare, false, colt);
            }
        }

        // întors: partea de jos a paginii, rotită cu 180°
        using (var tarla = document.RandeazaPagina(i, Dpi, 1d))
        using (var cadru = DecupeazaGol(tarla, fractieSus))
        using (var intors = Geometrie.Roteste(cadru, 180))
        {
            var colt = await cititor.CitesteAsync(intors, Dpi / 25.4, ScaraIntoarsa,
                text => AsemanareSpatiala(text, tinta) >= prag, ct);
            var asemanare = AsemanareSpatiala(colt, tinta);
            return asemanare >= prag ? new FisaGasita(i, asemanare, true, colt) : null;
        }
    }

    private static Raster DecupeazaGol(Raster sursa, double fractieSus)
    {
        // The height is clamped to at least 1 row and at most the full page. The rows are taken
        // from the bottom, so the 180° turn brings them to the top in reading order.
        var inaltime = Math.Clamp((int)Math.Round(sursa.Inaltime * fractieSus), 1,
            sursa.Inaltime);
        var gol = new Raster(sursa.Latime, inaltime, sursa.Canale, sursa.Dpi, null);
        for (var i = 0; i < inaltime; i++)
            sursa.Rand(sursa.Inaltime - inaltime + i).CopyTo(gol.Rand(i));
        return gol;
    }

    /// <summary>
    /// Cea mai bună asemănare dintre titlu și un rând citit sau concatenarea a
    /// două rânduri consecutive (titlul poate fi rupt pe două rânduri).
    /// </summary>
    internal static double AsemanareSpatiala(IReadOnlyList<string> randuri, string tinta)
    {
        // An empty target would divide by zero in DistantaSuprafetei. After normalization, a title
        // with no letters or digits scores 0 on every page.
        if (tinta.Length == 0) return 0;
        // At least one character is kept, so a one-letter title still yields a non-empty first
        // half.
        var inceput = tinta[..Math.Max(1, tinta.Length / 2)];
        var randuriN = randuri.Select(Normalizeaza).Where(r => r.Length > 0).ToList();
        var scor = 0d;
        // The search stops once the score reaches 1, since nothing can beat an exact match.
        for (var i = 0; i < randuriN.Count && scor < 1d; i++)
        {
            scor = Math.Max(scor, Scor(randuriN[i], tinta, inceput));
            if (i + 1 < randuriN.Count)
                scor = Math.Max(scor, Scor(randuriN[i] + randuriN[i + 1], tinta, inceput));
        }

        return scor;
    }

    private static double Scor(string linie, string tinta, string inceput)
    {
        var scorTinta = DistantaSuprafetei(linie, tinta);
        var scorInceput = DistantaSuprafetei(linie, inceput);
        // dacă nici prima jumătate a titlului nu se potrivește, scorul e plafonat de ea
        return scorInceput >= PragInceput ? scorTinta : Math.Min(scorTinta, scorInceput);
    }

    /// <summary>
    /// Majuscule fără diacritice, păstrând doar literele A–Z și cifrele.
    /// </summary>
    internal static string Normalizeaza(string rand)
    {
        if (string.IsNullOrWhiteSpace(rand)) return string.Empty;
        var sb = new StringBuilder(rand.Length);
        var cruda = rand.ToUpperInvariant()
            .Replace('Ș', 'S').Replace('Ş', 'S')
            .Replace('Ț', 'T').Replace('Ţ', 'T')
            .Normalize(NormalizationForm.FormD);
        for (var i = 0; i < cruda.Length; i++)
        {
            var ch = cruda[i];
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark)
                continue;
            if ((ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9'))
                sb.Append(ch);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Asemănarea lui <paramref name="t"/> cu cel mai potrivit subșir al lui
    /// <paramref name="s"/>: 1 − distanța Levenshtein minimă raportată la lungimea lui
    /// <paramref name="t"/>.
    /// </summary>
    private static double DistantaSuprafetei(string s, string t)
    {
        var m = t.Length;
        var n = s.Length;
        var v0 = new int[n + 1];
        var v1 = new int[n + 1];

        // Row 0 of v0 stays all zeros, so the match may start at any column of s for free; that is
        // what makes this a best-substring distance and not a whole-string one.
        for (var i = 1; i <= m; i++)
        {
            v1[0] = i;
            for (var j = 1; j <= n; j++)
            {
                var cost = t[i - 1] == s[j - 1] ? 0 : 1;
                v1[j] = Math.Min(Math.Min(v0[j] + 1, v1[j - 1] + 1), v0[j - 1] + cost);
            }
            // After the swap v0 holds the row just filled. When m is 0 the loop never runs and v0
            // stays all zeros.
            var tmp = v0; v0 = v1; v1 = tmp;
        }

        var min = m;
        for (var j = 0; j <= n; j++)
            min = Math.Min(min, v0[j]);
        // Dividing by the title length turns the edit count into a score of at most 1; a lone
        // wrong letter in the 22-letter default title gives 1 − 1/22 ≈ 0.955. The minimum starts
        // at m because removing the whole title never costs more than m.
        return 1d - min / (double)m;
    }

    public sealed record FisaGasita(int Pagina, double Scor, bool Intoarsa,
        IReadOnlyList<string> Randuri);
}
