using System;
using System.Globalization;

namespace VelviLin.Core.DxfEditor;

/// <summary>
/// Helpere pentru lucrul cu valori DXF în UI: formatarea invariantă, citirea valorilor
/// dintr-un TextBox, normalizarea unghiurilor pe 360.
/// </summary>
public static class NumarDxf
{
    /// <summary>Format invariant, implicit "F3".</summary>
    public static string Format(double valoare, string format = "F3")
        => valoare.ToString(format, CultureInfo.InvariantCulture);

    /// <summary>
    /// Citire tolerantă: acceptă spații la capete, semnul ° la final, minusul Unicode
    /// U+2212 și virgula ca separator zecimal — niciodată separator de mii.
    /// </summary>
    public static bool TryCiteste(string text, out double valoare)
    {
        valoare = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;

        // Spaces are trimmed both before and after removing °, so "45 °" is accepted.
        var curat = text.Trim().TrimEnd('°').Trim().Replace('−', '-');

        // Un singur separator zecimal: "1,234.5" sau "1.234,5" nu sunt format
        // utilizator acceptabil — nu se ghicește ce separă ce.
        int puncte = 0;
        foreach (var c in curat)
            if (c is ',' or '.') puncte++;
        // Only one comma or point is allowed. "1,5" reads as 1.5, while "1,234.5" is rejected.
        if (puncte > 1) return false;

        curat = curat.Replace(',', '.');

        // The styles allow no thousands separators or inner spaces. The finite check rejects
        // values that overflow to infinity, such as "1e999".
        return double.TryParse(curat,
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent,
            CultureInfo.InvariantCulture,
            out valoare) && double.IsFinite(valoare);
    }

    /// <summary>
    /// Normalizează un unghi în [0, 360). Valorile nefinite → 0. Valorile foarte
    /// apropiate de 360 (de ex. din `-1e-12`) devin `0`.
    /// </summary>
    public static double NormalizeazaUnghi(double grade)
    {
        if (!double.IsFinite(grade)) return 0;
        double n = grade % 360;
        if (n < 0) n += 360;
        // An input of -1e-12 leaves a result just under 360 after the modulo. Values that close to
        // 360 are snapped to 0.
        if (360 - n < 1e-9) n = 0;
        return n;
    }

    /// <summary>Distanța unghiulară cea mai scurtă între două unghiuri (0–180°).</summary>
    public static double DiferentaUnghi(double a, double b)
    {
        double d = Math.Abs(NormalizeazaUnghi(a) - NormalizeazaUnghi(b));
        // The difference is measured the short way around. For example, 350 and 10 give 20, not
        // 340.
        return Math.Min(d, 360 - d);
    }
}
