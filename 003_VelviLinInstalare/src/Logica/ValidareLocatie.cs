using System;
using System.IO;
using System.Linq;

namespace VelviLin.Instalare.Logica;

/// <summary>Folderul în care se instalează: cel propus, verificarea celui ales și dacă o cale e în el.</summary>
internal static class ValidareLocatie
{
    /// <summary>Ce a ieșit din verificare; <see cref="Cale"/> nu e niciodată null.</summary>
    internal sealed class Rezultat
    {
        public bool   Ok                     { get; init; }
        /// <summary>De ce nu se poate folosi folderul - pentru utilizator.</summary>
        public string Mesaj                  { get; init; } = "";
        /// <summary>Spațiul liber pe disc; negativ dacă nu s-a putut măsura.</summary>
        public long   SpatiuLiber            { get; init; } = -1;
        public bool   EsteInstalareExistenta { get; init; }
        /// <summary>Calea întreagă, fără separator la coadă.</summary>
        public string Cale                   { get; init; } = "";
    }

    /// <summary>Folderul propus: același pe care îl caută <see cref="InstalareExistenta.Gaseste"/>.</summary>
    public static string CaleImplicita() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelviLinApp");

    /// <summary>Folderul se poate folosi dacă e gol, nu există încă ori e deja o instalare a pachetului,
    /// și dacă pe disc e loc de <paramref name="marimeNecesara"/>.</summary>
    public static Rezultat Verifica(string cale, long marimeNecesara, string pachetId)
    {
        if (string.IsNullOrWhiteSpace(cale))
            return new Rezultat { Mesaj = "Scrie folderul în care se instalează VelviLin." };
        string plina;
        try { plina = Normalizeaza(cale); }
        catch (Exception) { return new Rezultat { Mesaj = "Calea nu e validă.", Cale = cale.Trim() }; }

        long liber = SpatiuLiber(plina);
        bool existenta = InstalareExistenta.EsteInstalare(plina, pachetId);
        string? mesaj = null;
        if (File.Exists(plina))
            mesaj = "Există deja un fișier cu acest nume.";
        else if (!existenta && Directory.Exists(plina) && !EsteGol(plina))
            mesaj = "Folderul nu e gol. Alege un folder gol sau unul nou.";
        else if (liber >= 0 && liber < marimeNecesara)
            mesaj = $"Nu e destul spațiu pe disc: trebuie {Marimi.Text(marimeNecesara)}, liber e {Marimi.Text(liber)}.";

        return new Rezultat { Ok = mesaj == null, Mesaj = mesaj ?? "", SpatiuLiber = liber, EsteInstalareExistenta = existenta, Cale = plina };
    }

    /// <summary><paramref name="cale"/> e chiar <paramref name="radacina"/> ori e sub ea.</summary>
    public static bool EsteInauntru(string cale, string radacina)
    {
        try
        {
            var c = Normalizeaza(cale);
            var r = Normalizeaza(radacina);
            return c.Equals(r, StringComparison.OrdinalIgnoreCase)
                || c.StartsWith(r + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception) { return false; }
    }

    /// <summary>Folderul ales la „Răsfoiește": se folosește așa cum e dacă e gol, e deja o instalare ori
    /// poartă numele pachetului; altfel instalarea merge într-un subfolder cu numele pachetului.</summary>
    public static string DinFolderAles(string ales, string pachetId)
    {
        var cale = Normalizeaza(ales);
        if (EsteGol(cale) || InstalareExistenta.EsteInstalare(cale, pachetId)
            || string.Equals(Path.GetFileName(cale), pachetId, StringComparison.OrdinalIgnoreCase))
            return cale;
        return Path.Combine(cale, pachetId);
    }

    private static string Normalizeaza(string cale)
    {
        var plina = Path.GetFullPath(cale.Trim());
        // Rădăcina unui disc (C:\) își păstrează separatorul.
        return plina.Length > (Path.GetPathRoot(plina)?.Length ?? 0) ? plina.TrimEnd('\\', '/') : plina;
    }

    private static bool EsteGol(string folder)
    {
        try { return Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any(); }
        catch (Exception) { return false; }
    }

    private static long SpatiuLiber(string cale)
    {
        try { return new DriveInfo(Path.GetPathRoot(cale)!).AvailableFreeSpace; }
        catch (Exception) { return -1; }
    }
}
