using System.Globalization;
using System.Text.RegularExpressions;

namespace VelviLin.CitireActe.ModA.Tipuri;

/// <summary>
/// Formatele datelor în șablon (specificația 8.3.6): simbolurile ZZ/LL/LUN/MON/AA/AAAA,
/// separate prin {spații . / -}; scrierea unei date după format, tiparul de validare
/// și citirea unei valori scrise după format.
/// </summary>
public static class FormatData
{
    /// <summary>
    /// AAAA is listed before AA so a four-letter year is not read as two AA tokens; FirstOrDefault
    /// takes the first match.
    /// </summary>
    private static readonly string[] Jetoane = ["AAAA", "ZZ", "LL", "LUN", "MON", "AA"];
    public static readonly IReadOnlyList<string> LuniRo =
        ["IAN", "FEB", "MAR", "APR", "MAI", "IUN", "IUL", "AUG", "SEP", "OCT", "NOI", "DEC"];
    public static readonly IReadOnlyList<string> LuniEn =
        ["JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC"];

    /// <summary>Da dacă formatul e valid: fără jetoane repetate, cu ZZ, o lună (LL sau LUN/MON), un an (AA sau AAAA), separatori {spații . / -}.</summary>
    public static bool EsteValid(string format)
    {
        var jetoane = Descompune(format);
        if (jetoane is null) return false;
        // Single-character entries that are separators are dropped, leaving only date tokens for
        // the checks.
        var litere = jetoane.Where(x => x.Length > 1 || !EsteSeparator(x[0])).ToList();
        return litere.Count == litere.Distinct().Count()
               && litere.Contains("ZZ")
               && litere.Contains("LL") != (litere.Contains("LUN") || litere.Contains("MON"))
               && litere.Contains("AA") != litere.Contains("AAAA");
    }

    /// <summary>Scrie data după format.</summary>
    public static string Formateaza(DateOnly data, string format)
    {
        var jetoane = Descompune(format)
                      ?? throw new FormatException($"formatul de dată „{format}” nu e valid");
        var sb = new System.Text.StringBuilder();
        foreach (var j in jetoane)
            sb.Append(j switch
            {
                "ZZ" => data.Day.ToString("00", CultureInfo.InvariantCulture),
                "LL" => data.Month.ToString("00", CultureInfo.InvariantCulture),
                "LUN" => LuniRo[data.Month - 1],
                "MON" => LuniEn[data.Month - 1],
                "AA" => (data.Year % 100).ToString("00", CultureInfo.InvariantCulture),
                "AAAA" => data.Year.ToString("0000", CultureInfo.InvariantCulture),
                _ => j
            });
        return sb.ToString();
    }

    /// <summary>Tiparul regex al formatului, fără grupuri numite.</summary>
    public static string Tipar(string format) => TiparCu(format, grupuri: false);

    /// <summary>
    /// Text tipărit → data; null la nepotrivire. Pentru anul pe două cifre,
    /// <paramref name="inTrecut"/> nu lasă data să cadă după anul curent; altfel se
    /// admit până la 20 de ani în viitor.
    /// </summary>
    public static DateOnly? Parseaza(string text, string format, DateOnly? azi = null,
        bool inTrecut = false)
    {
        var m = Regex.Match(text.Trim(), $"^{TiparCu(format, grupuri: true)}$");
        if (!m.Success) return null;
        var zi = int.Parse(m.Groups["ZZ"].Value, CultureInfo.InvariantCulture);
        var luna = m.Groups["LL"].Success
            ? int.Parse(m.Groups["LL"].Value, CultureInfo.InvariantCulture)
            : m.Groups["LUN"].Success
                ? IndexLuna(LuniRo, m.Groups["LUN"].Value)
                : IndexLuna(LuniEn, m.Groups["MON"].Value);
        int an;
        if (m.Groups["AAAA"].Success)
            an = int.Parse(m.Groups["AAAA"].Value, CultureInfo.InvariantCulture);
        else
        {
            // Example with today in 2025 and inTrecut false: "44" → 2044 (≤ 2045 kept); "50" →
            // 2050 > 2045 → 1950. With inTrecut: "30" → 2030 > 2025 → 1930.
            an = 2000 + int.Parse(m.Groups["AA"].Value, CultureInfo.InvariantCulture);
            if (an > (azi ?? DateOnly.FromDateTime(DateTime.Today)).Year + (inTrecut ? 0 : 20))
                an -= 100;
        }
        // Day and month are checked before the DateOnly constructor, which would throw on
        // out-of-range values; years below 1800 are rejected.
        return luna is < 1 or > 12 || zi < 1 || an < 1800 || zi > DateTime.DaysInMonth(an, luna)
            ? null : new DateOnly(an, luna, zi);
    }

    /// <summary>Luna ca index 1..12, fără deosebire de majuscule; 0 dacă nu e găsită.</summary>
    private static int IndexLuna(IReadOnlyList<string> luni, string text)
        => luni.ToList().FindIndex(l => string.Equals(l, text, StringComparison.OrdinalIgnoreCase)) + 1;

    private static string TiparCu(string format, bool grupuri)
    {
        string Grup(string nume, string corp)
            => grupuri ? $"(?<{nume}>{corp})" : corp;

        var jetoane = Descompune(format)
                      ?? throw new FormatException($"formatul de dată „{format}” nu e valid");
        var sb = new System.Text.StringBuilder();
        foreach (var j in jetoane)
            sb.Append(j switch
            {
                "ZZ" => Grup("ZZ", @"\d{2}"),
                "LL" => Grup("LL", @"\d{2}"),
                "AA" => Grup("AA", @"\d{2}"),
                "AAAA" => Grup("AAAA", @"\d{4}"),
                "LUN" => Grup("LUN", "[A-Za-z]{3}"),
                "MON" => Grup("MON", "[A-Za-z]{3}"),
                " " => @"\s*",
                _ => @"\s*" + Regex.Escape(j) + @"\s*"
            });
        return sb.ToString();
    }

    /// <summary>Split pe jetoanele formatului (AAAA ZZ LL LUN MON AA + separatori); null la format invalid.</summary>
    private static List<string>? Descompune(string format)
    {
        var jetoane = new List<string>();
        var i = 0;
        while (i < format.Length)
        {
            if (EsteSeparator(format[i])) { jetoane.Add(format[i].ToString()); i++; continue; }
            // Compares the token against the format starting at i without taking a substring.
            var j = Jetoane.FirstOrDefault(x => string.CompareOrdinal(format, i, x, 0, x.Length) == 0);
            if (j is null) return null;
            jetoane.Add(j);
            i += j.Length;
        }
        // An empty format yields null, so Formateaza and TiparCu throw on it.
        return jetoane.Count == 0 ? null : jetoane;
    }

    private static bool EsteSeparator(char c) => c is ' ' or '.' or '/' or '-';
}
