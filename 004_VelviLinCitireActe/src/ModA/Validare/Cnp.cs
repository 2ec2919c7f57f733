/*
 * Checks and breaks down a 13-digit CNP. Analizeaza stops at the first problem, in this order:
 * length and digits, first digit, birth date, county code, then the control digit. Only a CNP that
 * gets past the county check returns sex, date, county and the foreign flag; earlier rejections
 * leave them null.
 */
using System.Globalization;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>Problema găsită la verificarea unui CNP.</summary>
public enum ProblemaCnp { Niciuna, Format, PrimaCifra, DataNasterii, Judet, CifraControl }

/// <summary>
/// Codul numeric personal: 13 cifre S AA LL ZZ JJ NNN C. S dă secolul și sexul, AALLZZ data
/// nașterii, JJ județul, C cifra de control (ponderile 279146358279, modulo 11, 10 → 1).
/// </summary>
public static class Cnp
{
    private const string Ponderi = "279146358279";

    /// <summary>
    /// Codes 49 and 50 are not in the table, so a CNP carrying either is rejected as Judet.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Judete = new Dictionary<string, string>
    {
        ["01"] = "Alba", ["02"] = "Arad", ["03"] = "Argeș", ["04"] = "Bacău", ["05"] = "Bihor",
        ["06"] = "Bistrița-Năsăud", ["07"] = "Botoșani", ["08"] = "Brașov", ["09"] = "Brăila",
        ["10"] = "Buzău", ["11"] = "Caraș-Severin", ["12"] = "Cluj", ["13"] = "Constanța",
        ["14"] = "Covasna", ["15"] = "Dâmbovița", ["16"] = "Dolj", ["17"] = "Galați", ["18"] = "Gorj",
        ["19"] = "Harghita", ["20"] = "Hunedoara", ["21"] = "Ialomița", ["22"] = "Iași", ["23"] = "Ilfov",
        ["24"] = "Maramureș", ["25"] = "Mehedinți", ["26"] = "Mureș", ["27"] = "Neamț", ["28"] = "Olt",
        ["29"] = "Prahova", ["30"] = "Satu Mare", ["31"] = "Sălaj", ["32"] = "Sibiu", ["33"] = "Suceava",
        ["34"] = "Teleorman", ["35"] = "Timiș", ["36"] = "Tulcea", ["37"] = "Vaslui", ["38"] = "Vâlcea",
        ["39"] = "Vrancea", ["40"] = "București", ["41"] = "București Sector 1", ["42"] = "București Sector 2",
        ["43"] = "București Sector 3", ["44"] = "București Sector 4", ["45"] = "București Sector 5",
        ["46"] = "București Sector 6", ["47"] = "București Sector 7", ["48"] = "București Sector 8",
        ["51"] = "Călărași", ["52"] = "Giurgiu",
    };

    /// <summary>Da dacă textul e un CNP valid.</summary>
    public static bool EsteValid(string? cnp) => cnp is not null && Analizeaza(cnp).EsteValid;

    /// <summary>Cifra de control a primelor 12 cifre.</summary>
    public static int CifraControl(ReadOnlySpan<char> primele12)
    {
        var suma = 0;
        for (var i = 0; i < 12; i++)
            suma += (primele12[i] - '0') * (Ponderi[i] - '0');
        // Sum modulo 11, except that a remainder of 10 becomes 1: a sum of 43 gives 43 % 11 = 10,
        // so 1; a sum of 35 gives 2.
        return suma % 11 == 10 ? 1 : suma % 11;
    }

    /// <summary>Componentele CNP-ului și prima problemă găsită.</summary>
    public static AnalizaCnp Analizeaza(string cnp, DateOnly? azi = null)
    {
        AnalizaCnp Respins(ProblemaCnp p) => new(cnp, false, p, null, null, null, null, false);
        // This check runs first, so the int.Parse calls below only ever see ASCII digits.
        if (cnp.Length != 13 || !cnp.All(char.IsAsciiDigit)) return Respins(ProblemaCnp.Format);
        var s = cnp[0] - '0';
        // 0 is the only first digit rejected; 7, 8 and 9 are accepted as foreign residents.
        if (s == 0) return Respins(ProblemaCnp.PrimaCifra);
        var aa = int.Parse(cnp.AsSpan(1, 2), CultureInfo.InvariantCulture);
        var luna = int.Parse(cnp.AsSpan(3, 2), CultureInfo.InvariantCulture);
        var zi = int.Parse(cnp.AsSpan(5, 2), CultureInfo.InvariantCulture);
        // 1/2: 1900, 3/4: 1800, 5/6: 2000; 7/8/9 (străini): secolul care nu pune nașterea în viitor.
        var an = s switch
        {
            1 or 2 => 1900 + aa,
            3 or 4 => 1800 + aa,
            5 or 6 => 2000 + aa,
            _ => 2000 + aa > (azi ?? DateOnly.FromDateTime(DateTime.Today)).Year ? 1900 + aa : 2000 + aa,
        };
        // Month is checked before DaysInMonth is called, so that call never gets an out-of-range
        // month; DaysInMonth also rejects 29 February in a non-leap year.
        if (luna is < 1 or > 12 || zi < 1 || zi > DateTime.DaysInMonth(an, luna))
            return Respins(ProblemaCnp.DataNasterii);
        var data = new DateOnly(an, luna, zi);
        var codJudet = cnp.Substring(7, 2);
        if (!Judete.TryGetValue(codJudet, out var judet)) return Respins(ProblemaCnp.Judet);
        // First digit 9 gives no sex; otherwise odd means M and even means F.
        char? sex = s == 9 ? null : s % 2 == 1 ? 'M' : 'F';
        var strain = s >= 7;
        // The whole string is passed, but CifraControl reads only its first 12 characters.
        var valid = CifraControl(cnp) == cnp[12] - '0';
        return new AnalizaCnp(cnp, valid, valid ? ProblemaCnp.Niciuna : ProblemaCnp.CifraControl,
            sex, data, codJudet, judet, strain);
    }
}
