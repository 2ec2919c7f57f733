using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;

namespace VelviLin.Core.PdfEditor;

/// <summary>
/// Proprietățile documentului: dimensiunile paginii în milimetri și formatul
/// standard, datele PDF în clar și mărimea fișierului.
/// </summary>
public static class ProprietatiPdf
{
    // Formatele standard, în milimetri.
    private static readonly (string Nume, double W, double H)[] Formate =
    {
        ("A0", 841, 1189), ("A1", 594, 841), ("A2", 420, 594), ("A3", 297, 420),
        ("A4", 210, 297), ("A5", 148, 210), ("A6", 105, 148),
        ("Letter / Legal", 215.9, 279.4), ("Legal", 215.9, 355.6),
    };

    /// <summary>Lungimea unei pagini socotită din puncte tipografice în milimetri.</summary>
    // 1 punct = 1/72 de inch.
    public static Size InMilimetri(Size puncte) => new(puncte.Width * 25.4 / 72.0, puncte.Height * 25.4 / 72.0);

    /// <summary>Denumirea formatului standard, cu orientarea în clar, sau text gol pentru un format nestandard.</summary>
    public static string FormatHartie(Size puncte)
    {
        // Both sides are compared after sorting short/long, so a landscape page matches the same
        // entry as its portrait form; the tolerance is 3 mm per side.
        var mm = InMilimetri(puncte);
        double scurt = Math.Min(mm.Width, mm.Height), lung = Math.Max(mm.Width, mm.Height);
        foreach (var (nume, w, h) in Formate)
            if (Math.Abs(scurt - w) <= 3 && Math.Abs(lung - h) <= 3)
                return nume + " " + (mm.Width <= mm.Height ? Lang.Portret : Lang.Peisaj);
        return Lang.Gol;
    }

    /// <summary>Text afișabil al dimensiunilor: milimetri, întregi sau cu o zecimală, și formatul standard.</summary>
    public static string Dimensiuni(Size puncte)
    {
        var mm = InMilimetri(puncte);
        string format = ProprietatiPdf.FormatHartie(puncte);
        // "0.#" drops a trailing zero: A4 in points (595 × 842) shows as "209.9 × 297 mm".
        string cifre = $"{mm.Width:0.#} × {mm.Height:0.#} mm";
        return string.IsNullOrEmpty(format) ? cifre : cifre + " (" + format + ")";
    }

    /// <summary>
    /// Fragment de date PDF (D:aaaammddHHmmSS, cu fus) socotit într-un moment absolut.
    /// Valoare absentă când textul e gol sau nu respectă formatul.
    /// </summary>
    public static DateTimeOffset? DataPdf(string? text)
    {
        var m = Regex.Match(text ?? Lang.Gol, Lang.DataRegex);
        if (!m.Success) return null;
        var deplasarea = TimeSpan.Zero;
        // Apostrophes in the offset are removed first, so "+02'00'" becomes "+0200" and yields
        // hours 2, minutes 0.
        string OP = m.Groups[7].Value.Replace(Lang.ApostrofSimplu, Lang.Gol);
        if (OP.Length >= 3 && (OP[0] == '+' || OP[0] == '-'))
        {
            int or = int.Parse(OP.Substring(1, 2), CultureInfo.InvariantCulture);
            int minut = OP.Length >= 5 ? int.Parse(OP.Substring(3, 2), CultureInfo.InvariantCulture) : 0;
            deplasarea = new TimeSpan(or, minut, 0);
            // The sign is applied after building the span, so "-05'30" gives minus five and a half
            // hours, not minus five plus thirty minutes.
            if (OP[0] == '-') deplasarea = -deplasarea;
        }
        try
        {
            // Missing month and day default to 1, missing time fields to 0, so a year-only date
            // becomes 1 January at midnight.
            return new DateTimeOffset(Camp(1, 1), Camp(2, 1), Camp(3, 1), Camp(4, 0), Camp(5, 0), Camp(6, 0), deplasarea);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Out-of-range fields (month 13, an offset over 14 hours) throw here and are reported
            // as no date rather than failing the caller.
            return null;
        }

        int Camp(int ind, int imp) => m.Groups[ind].Success && m.Groups[ind].Value.Length > 0
            ? int.Parse(m.Groups[ind].Value, CultureInfo.InvariantCulture) : imp;
    }

    /// <summary>Data PDF pusă în clar (ora locală, secundele omise), pentru afișare.</summary>
    public static string DataLizibila(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return Lang.Gol;
        var momentul = DataPdf(text);
        // When the text does not parse, the raw text is shown unchanged instead of an empty value.
        return momentul is { } m
            ? m.ToLocalTime().ToString("d MMMM yyyy, HH:mm", CultureInfo.InvariantCulture)
            : text;
    }

    /// <summary>Dimensiunea unui fișier socotită lizibil (o, kb, MB, GB).</summary>
    public static string MarimeFisier(long octeti)
        => octeti < 1024 * 1024 ? (octeti < 1024 ? $"{octeti} o" : $"{octeti / 1024.0:0.#} kb")
         : octeti < 1024 * 1024 * 1024L ? $"{octeti / (1024.0 * 1024):0.#} MB"
         : $"{octeti / (1024.0 * 1024 * 1024):0.#} GB";
}
