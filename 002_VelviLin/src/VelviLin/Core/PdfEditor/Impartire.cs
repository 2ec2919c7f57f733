namespace VelviLin.Core.PdfEditor;

using System.IO;
using System.Linq;

/// <summary>Împărțirea paginilor unui PDF în părți — intervalele de pagini și numele fișierelor.</summary>
public static class Impartire
{
    /// <summary>Părți de câte <paramref name="pas"/> pagini.</summary>
    /// <returns>Părțile ca intervale inclusive de indexuri.</returns>
    public static List<(int Primul, int Ultimul)> LaFiecare(int numarPagini, int pas)
    {
        var parti = new List<(int, int)>();
        // A step below 1 would never advance the loop, so it returns no parts.
        if (pas < 1) return parti;
        for (int primul = 0; primul < numarPagini; primul += pas)
            parti.Add((primul, Math.Min(numarPagini, primul + pas) - 1));
        return parti;
    }

    /// <summary>Părți care încep la indexurile de pagină date; prima parte începe mereu la 0.</summary>
    /// <returns>Părțile ca intervale inclusive de indexuri.</returns>
    public static List<(int Primul, int Ultimul)> DupaInceputuri(int numarPagini, IEnumerable<int> inceputuri)
    {
        // Starts at 0 or out of range are dropped, and 0 is always added back. Example: 10 pages
        // with starts {5, 3, 5} give 0–2, 3–4, 5–9.
        var lista = inceputuri.Where(d => d > 0 && d < numarPagini).Distinct().OrderBy(d => d).Prepend(0).ToList();
        var parti = new List<(int, int)>();
        for (int i = 0; i < lista.Count; i++)
            parti.Add((lista[i], (i + 1 < lista.Count ? lista[i + 1] : numarPagini) - 1));
        return parti;
    }

    /// <summary>Numele fișierelor părților: prefixul, numărul părții completat cu zerouri și, dacă
    /// există, titlul părții (caz în care numărul are cel puțin două cifre).</summary>
    /// <param name="titluri">Un titlu opțional pe parte; fără titlu, numele conține doar numărul.</param>
    public static List<string> Nume(string prefix, int numarParti, IReadOnlyList<string>? titluri = null)
    {
        // Padding matches the digits in the part count, so the names sort correctly. Example: 12
        // parts give "01".."12".
        int cifre = Math.Max(1, numarParti.ToString().Length);
        var nume = new List<string>();
        for (int i = 0; i < numarParti; i++)
        {
            // A title that cleans down to empty counts as no title.
            string titlu = titluri != null && i < titluri.Count ? CurataNume(titluri[i]) : "";
            nume.Add(titlu.Length == 0
                ? $"{prefix} {(i + 1).ToString().PadLeft(cifre, '0')}.pdf"
                : $"{prefix} {(i + 1).ToString().PadLeft(Math.Max(2, cifre), '0')} {titlu}.pdf");
        }
        return nume;
    }

    /// <summary>Înlocuiește cu spațiu tot ce nu merge într-un nume de fișier, strânge spațiile și
    /// taie la 60 de caractere.</summary>
    public static string CurataNume(string text)
    {
        var invalide = Path.GetInvalidFileNameChars();
        var sb = new System.Text.StringBuilder();
        foreach (char c in text.Trim()) sb.Append(invalide.Contains(c) ? ' ' : c);
        // Trailing dots are removed because file names cannot end in one on Windows.
        string curat = string.Join(' ', sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');
        // After cutting to 60 characters, the trailing space is trimmed again so the name does not
        // end in a space.
        return curat.Length <= 60 ? curat : curat[..60].TrimEnd();
    }

    /// <summary>Rezumatul părților, cu cel mult primele 8 intervale.</summary>
    public static string Descriere(IReadOnlyList<(int Primul, int Ultimul)> parti)
    {
        if (parti.Count == 0) return "nu sint pagini de pe care să ciceghe";
        // Page numbers are shown from 1; a part with a single page shows just one number.
        string plaja = string.Join(", ", parti.Take(8).Select(p => p.Primul == p.Ultimul ? $"{p.Primul + 1}" : $"{p.Primul + 1}–{p.Ultimul + 1}"));
        if (parti.Count > 8) plaja += " …";
        return $"{parti.Count} {(parti.Count == 1 ? "parte" : "partile")}: {plaja}";
    }
}
