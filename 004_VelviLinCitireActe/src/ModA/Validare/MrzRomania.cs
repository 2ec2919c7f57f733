/*
 * Builds Romanian MRZ lines and reads a CNP back out of a parsed result. Construieste assembles
 * each line from fixed-width pieces and appends ICAO check digits through Mrz.CifraControl. It
 * computes the composite digit over the same character ranges that Mrz's parsers check.
 * DateOptionale writes the CNP into the optional field according to the chosen structure, and Cnp
 * undoes that layout for each structure.
 */
using System.Globalization;
using System.Text;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.ModA.Tipuri;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>
/// Profilul MRZ românesc: extragerea CNP-ului din câmpul opțional și construirea zonei MRZ
/// (TD1, TD2, TD3) din datele documentului.
/// </summary>
public static class MrzRomania
{
    /// <summary>CNP-ul recuperat din structura MRZ.</summary>
    /// <returns>CNP-ul complet, prima cifră și ultimele 6 cifre, sau <see cref="CnpDinMrz.Nimic"/>.</returns>
    public static CnpDinMrz Cnp(RezultatMrz mrz, DateOptionaleMrz structura)
    {
        var camp = mrz.DateOptionale1.Valoare;
        switch (structura)
        {
            case DateOptionaleMrz.CnpIncadrat:
            case DateOptionaleMrz.CnpLaInceput:
            case DateOptionaleMrz.Cnp:
                // Trimming both ends removes the '<' framing the full-CNP layouts add, so each of
                // them reduces to exactly 13 digits.
                var c = camp.Trim('<');
                return c.Length == 13 && c.All(char.IsAsciiDigit) ? new CnpDinMrz(c, null, null) : CnpDinMrz.Nimic;
            case DateOptionaleMrz.SSiUltimele6:
                // prima cifră + ultimele 6 cifre ale CNP-ului
                return camp.Length == 7 && camp.All(char.IsAsciiDigit) ? new CnpDinMrz(null, camp[0], camp[1..]) : CnpDinMrz.Nimic;
            default:
                return CnpDinMrz.Nimic;
        }
    }

    /// <summary>Construiește liniile zonei MRZ din date, după formatul definiției: TD1 (3×30), TD2 (2×36) sau TD3 (2×44),
    /// cu cifrele de control calculate.</summary>
    public static IReadOnlyList<string> Construieste(DefinitieMrz def, DateMrz d)
    {
        var doc = def.CodDocument.PadRight(2, '<');
        var data1 = d.DataNasterii.ToString("yyMMdd", CultureInfo.InvariantCulture);
        var data2 = d.DataExpirarii.ToString("yyMMdd", CultureInfo.InvariantCulture);
        // The number is padded to 9 characters and gets its own check digit, giving the 10
        // characters every format expects.
        var nr = Cu(d.NumarDocument.PadRight(9, '<'));
        switch (def.Format)
        {
            case FormatZonaMrz.Td1:
            {
                // The line is 2 + 3 + 10 + 15 = 30 characters, and the CNP sits in the
                // 15-character optional field.
                var l1 = doc + "ROU" + nr + DateOptionale(def.DateOptionale, d.Cnp, 15);
                // Birth and expiry dates with their digits, nationality and 11 fillers make 29
                // characters; the composite digit appended below makes 30.
                var l2 = Cu(data1) + d.Sex + Cu(data2) + d.Nationalitate + new string('<', 11);
                // These are the same ranges Mrz.ParseazaTd1 uses for its composite check.
                l2 += Cifra(l1.Substring(5, 25) + l2[..7] + l2.Substring(8, 7) + l2.Substring(18, 11));
                return [l1, l2, Nume(d.Nume, d.Prenume, 30)];
            }
            case FormatZonaMrz.Td2:
            {
                var l1 = doc + "ROU" + Nume(d.Nume, d.Prenume, 31);
                // The line is 10 + 3 + 7 + 1 + 7 + 7 = 35 characters, and the composite digit
                // becomes the 36th.
                var l2 = nr + d.Nationalitate + Cu(data1) + d.Sex + Cu(data2) + DateOptionale(def.DateOptionale, d.Cnp, 7);
                l2 += Cifra(l2[..10] + l2.Substring(13, 7) + l2.Substring(21, 14));
                return [l1, l2];
            }
            default:
            {
                var l1 = doc + "ROU" + Nume(d.Nume, d.Prenume, 39);
                // The 14-character optional field gets its own digit; an all-'<' field yields '0',
                // one of the two values the parser accepts for an empty zone.
                var l2 = nr + d.Nationalitate + Cu(data1) + d.Sex + Cu(data2) + Cu(DateOptionale(def.DateOptionale, d.Cnp, 14));
                l2 += Cifra(l2[..10] + l2.Substring(13, 7) + l2.Substring(21, 22));
                return [l1, l2];
            }
        }

        // Cu appends the check digit. For "520727" the weighted sum is 5·7 + 2·3 + 0 + 7·7 + 2·3 +
        // 7·1 = 103, which gives "5207273".
        static string Cu(string s) => s + Cifra(s);
        static char Cifra(string s) => (char)('0' + Mrz.CifraControl(s));
    }

    /// <summary>Numele: uppercase, fără diacritice, separatorul <c>&lt;&lt;</c>, completat cu <c>&lt;</c> până la lungime (trunchiat peste).</summary>
    public static string Nume(string nume, string prenume, int lungime)
    {
        var compus = Litere(nume) + "<<" + Litere(prenume);
        // Names longer than lungime are cut off, so part of the given name can be lost.
        return compus.Length >= lungime ? compus[..lungime] : compus.PadRight(lungime, '<');
    }

    private static string Litere(string s)
    {
        var sb = new StringBuilder();
        // FormD splits letters such as Ș into S plus a combining mark, and the loop skips that
        // mark.
        var fd = s.Trim().ToUpperInvariant().Normalize(NormalizationForm.FormD);
        foreach (var ch in fd)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue; // cediliile/virgulele canonice
            // Only A–Z are kept, so digits and other punctuation disappear.
            if (ch is >= 'A' and <= 'Z') sb.Append(ch);
            else if (ch is ' ' or '-' && sb.Length > 0 && sb[^1] != '<') sb.Append('<'); // spații/cratimele devin <
        }
        // Trailing '<' is trimmed so that a final space or hyphen cannot lengthen the '<<'
        // separator.
        return sb.ToString().TrimEnd('<');
    }

    public static string DateOptionale(DateOptionaleMrz structura, string cnp, int lungime)
    {
        string camp = structura switch
        {
            DateOptionaleMrz.CnpIncadrat => "<" + cnp + "<",
            DateOptionaleMrz.CnpLaInceput => cnp + "<<",
            DateOptionaleMrz.Cnp => cnp + "<",
            DateOptionaleMrz.SSiUltimele6 => cnp[0] + cnp[7..], // prima cifră + ultimele 6 cifre ale CNP-ului
            _ => "",
        };
        // With a 13-digit CNP, CnpIncadrat and CnpLaInceput need 15 characters, Cnp 14 and
        // SSiUltimele6 7. So TD1 accepts all four, TD3 rejects the two 15-character layouts, and
        // TD2 accepts only SSiUltimele6.
        if (camp.Length > lungime)
            throw new ArgumentException($"Câmpul opțional „{structura}” are {camp.Length} caractere; formatul permite {lungime}.");
        return camp.PadRight(lungime, '<');
    }
}
