using System.Windows.Media;

namespace VelviLin.Core.Oracle;

/// <summary>
/// Paleta barelor de mesaje: culoarea cerută de apelant e încadrată într-o nuanță, din care
/// rezultă pensula afișată și simbolul din fața mesajului.
/// </summary>
public static class PaletaMesaje
{
    public enum Nuanta { Informatie, Succes, Progres, Avertisment, Eroare }

    private static readonly Dictionary<Nuanta, Brush> Pensule = new()
    {
        [Nuanta.Informatie] = Inghetata(Color.FromRgb(0xE0, 0xE0, 0xE0)),
        [Nuanta.Succes] = Inghetata(Color.FromRgb(0x4C, 0xAF, 0x50)),
        [Nuanta.Progres] = Inghetata(Color.FromRgb(0xF2, 0xC0, 0x37)),
        [Nuanta.Avertisment] = Inghetata(Color.FromRgb(0xFF, 0x98, 0x00)),
        [Nuanta.Eroare] = Inghetata(Color.FromRgb(0xE5, 0x39, 0x35)),
    };

    private static Brush Inghetata(Color culoare)
    {
        var pensula = new SolidColorBrush(culoare);
        pensula.Freeze();
        return pensula;
    }

    /// <summary>Nuanța după tonul culorii: roșu, portocaliu, galben, verde; fără saturație, informație.</summary>
    public static Nuanta Clasifica(Brush? culoare)
    {
        if (culoare is not SolidColorBrush { Color: var c }) return Nuanta.Informatie;
        int max = Math.Max(c.R, Math.Max(c.G, c.B)), min = Math.Min(c.R, Math.Min(c.G, c.B));
        if (max == 0 || (max - min) * 4 < max) return Nuanta.Informatie;

        double d = max - min, ton;
        if (max == c.R) ton = 60 * (((c.G - c.B) / d + 6) % 6);
        else if (max == c.G) ton = 60 * ((c.B - c.R) / d + 2);
        else ton = 60 * ((c.R - c.G) / d + 4);

        return ton switch
        {
            < 15 or >= 330 => Nuanta.Eroare,
            < 45 => Nuanta.Avertisment,
            < 70 => Nuanta.Progres,
            < 170 => Nuanta.Succes,
            _ => Nuanta.Informatie,
        };
    }

    public static Brush Pensula(Nuanta nuanta) => Pensule[nuanta];

    /// <summary>Simbolul mesajului; un mesaj gol nu primește simbol.</summary>
    public static string Simbol(Nuanta nuanta, string? mesaj)
    {
        if (string.IsNullOrWhiteSpace(mesaj)) return "";
        return nuanta switch
        {
            Nuanta.Succes => "\u2714",
            Nuanta.Progres => "\u2026",
            Nuanta.Avertisment => "\u26A0",
            Nuanta.Eroare => "\u2716",
            _ => "\u2139",
        };
    }
}
