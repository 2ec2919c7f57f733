using VelviLin.CitireActe.Contracte.ModA;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>
/// Verificarea structurală a zonei MRZ: <b>format detectat pe datele extrase</b> (TD1/TD2/TD3),
/// <b>cifra de control ICAO</b> recalculată față de cea transcrisă, <b>date plauzibile</b>
/// (alegerea secolului după data curentă) și <b>numele</b> reconstruit fără <c>&lt;</c> de padding.
/// </summary>
public static class Mrz
{
    private static readonly int[] Ponderi = { 7, 3, 1 };

    /// <summary>Valoarea unui caracter MRZ: cifrele 0–9, literele A–Z (10–35), <c>&lt;</c> = 0; -1 pentru orice altceva.</summary>
    public static int Valoare(char c) => c switch
    {
        >= '0' and <= '9' => c - '0',
        >= 'A' and <= 'Z' => c - 'A' + 10,
        '<' => 0,
        _ => -1
    };

    /// <summary>Suma ponderată 7-3-1 modulo 10; -1 dacă textul conține un caracter nevalid.</summary>
    public static int CifraControl(ReadOnlySpan<char> text)
    {
        var suma = 0;
        for (var i = 0; i < text.Length; i++)
        {
            var v = Valoare(text[i]);
            if (v < 0) return -1;
            // Weights repeat 7,3,1 from the first character. For "AB<" the sum is 10·7 + 11·3 +
            // 0·1 = 103, so the digit is 3.
            suma += v * Ponderi[i % 3];
        }
        // Only reached when every character was valid, so the result is 0–9. The -1 from an
        // invalid character never reaches the modulo.
        return suma % 10;
    }

    /// <summary>
    /// An invalid text (-1) or a transcribed digit that is not 0–9 always gives false, never a
    /// match.
    /// </summary>
    public static bool VerificaCifra(ReadOnlySpan<char> text, char cifra) =>
        CifraControl(text) is var c && c >= 0 && cifra is >= '0' and <= '9' && c == cifra - '0';

    /// <summary>
    /// Formatul MRZ <b>din lungimile liniilor</b> (nu din etichete): 3×30 = TD1, 2×36 = TD2, 2×44 = TD3.
    /// </summary>
    public static FormatMrz? DetecteazaFormat(IReadOnlyList<string> linii)
    {
        var lungimi = linii.Select(l => l.Length).ToArray();
        // An empty list maps to (0, 0) so lungimi[0] is never read; the guards check that the
        // other lines have the same length.
        return (lungimi.Length, lungimi.Length == 0 ? 0 : lungimi[0]) switch
        {
            (3, 30) when lungimi[1] == 30 && lungimi[2] == 30 => FormatMrz.TD1,
            (2, 36) when lungimi[1] == 36 => FormatMrz.TD2,
            (2, 44) when lungimi[1] == 44 => FormatMrz.TD3,
            _ => null
        };
    }

    /// <summary>
    /// Index access is safe only because DetecteazaFormat already checked the line count for each
    /// format.
    /// </summary>
    public static RezultatMrz? Parseaza(IReadOnlyList<string> linii) => DetecteazaFormat(linii) switch
    {
        FormatMrz.TD1 => ParseazaTd1(linii[0], linii[1], linii[2]),
        FormatMrz.TD2 => ParseazaTd23(FormatMrz.TD2, linii[0], linii[1]),
        FormatMrz.TD3 => ParseazaTd23(FormatMrz.TD3, linii[0], linii[1]),
        _ => null,
    };

    /// <summary>
    /// TD1 — cartea de identitate. Pozițiile ICAO (1-based):
    /// l1: 1–2 tipul · 3–5 emitent · 6–14 nr. document · 15 cifra · 16–30 date opționale ·
    /// l2: 1–6 data nașterii + cifră · 8 sex · 9–14 expirare + cifră · 16–18 naționalitatea · 19–29 date opționale 2 ·
    /// 30 cifra compozită · l3: 1–30 nume (separatorul <c>&lt;&lt;</c>).
    /// </summary>
    private static RezultatMrz ParseazaTd1(string l1, string l2, string l3)
    {
        // Număr de document mai lung de 9 caractere: poziția 15 e '<', iar numărul continuă în câmpul
        // opțional, urmat de propria cifră de control.
        var numarDocument = l1.Substring(5, 9); // doc number, 9 chars
        // Set in both branches below: the 9-character number with the digit at l1[14], or the
        // extended number checked against the last non-'<' character of optional field 1.
        bool? cifraNumar;
        var optionale1 = l1.Substring(15, 15); // optional data 1, 15 chars
        // Needs more than one character after trimming, because the last one is the check digit;
        // with a single character the number would get no extension.
        if (l1[14] == '<' && optionale1.TrimEnd('<').Length > 1)
        {
            var optionale1Taiat = optionale1.TrimEnd('<');
            numarDocument = numarDocument + optionale1Taiat[..^1];
            cifraNumar = VerificaCifra(numarDocument, optionale1Taiat[^1]);
            // The optional field was used up by the long document number, so no optional data 1 is
            // reported.
            optionale1 = "";
        }
        else
        {
            cifraNumar = VerificaCifra(numarDocument, l1[14]);
        }
        var (nume, prenume) = Nume(l3);
        // The composite covers l1 positions 6–30, birth date + digit, expiry + digit and optional
        // data 2. It skips the sex and nationality, 25+7+7+11 = 50 characters.
        var compozita = l1.Substring(5, 25) + l2.Substring(0, 7) + l2.Substring(8, 7) + l2.Substring(18, 11);
        return new RezultatMrz(FormatMrz.TD1, l1[..2].TrimEnd('<'), l1.Substring(2, 3).TrimEnd('<'), nume, prenume,
            new CampMrz(numarDocument.TrimEnd('<'), cifraNumar), l2.Substring(15, 3).TrimEnd('<'),
            new CampMrz(l2[..6], VerificaCifra(l2.AsSpan(0, 6), l2[6])), Sex(l2[7]),
            new CampMrz(l2.Substring(8, 6), VerificaCifra(l2.AsSpan(8, 6), l2[14])), new CampMrz(optionale1.TrimEnd('<')),
            l2.Substring(18, 11).TrimEnd('<'), VerificaCifra(compozita, l2[29]));
    }

    /// <summary>
    /// TD2/TD3 — documentele cu două linii (TD3: pașaportul).
    /// Pozițiile ICAO (1-based): l1: 1–2 tip · 3–5 emitent · 6+ nume; l2: 1–9 nr. document + cifră ·
    /// 11–13 naționalitatea · 14–19 nașterea + cifră · 21 sex · 22–27 expirarea + cifră ·
    /// 29–35 (TD2, fără cifră) / 29–42 (TD3, + cifră) opțional · 36 (TD2) / 44 (TD3) cifra compozită.
    /// </summary>
    private static RezultatMrz ParseazaTd23(FormatMrz format, string l1, string l2)
    {
        var (nume, prenume) = Nume(l1[5..]);
        var camp = l2[..9];
        CampMrz optional;
        string compozita;
        if (format == FormatMrz.TD2)
        {
            optional = new CampMrz(l2.Substring(28, 7).TrimEnd('<')); // TD2: un singur câmp opțional, fără cifră proprie
            // TD2 composite: document number + digit, birth + digit, expiry + digit + 7 optional
            // characters; 10+7+14 = 31 characters.
            compozita = l2[..10] + l2.Substring(13, 7) + l2.Substring(21, 14);
        }
        else
        {
            var zona = l2.Substring(28, 14);
            // Câmp opțional gol: cifra de control se acceptă atât ca '0', cât și ca '<'.
            var corectieZonaGoala = zona.Trim('<').Length == 0 && l2[42] is '0' or '<';
            optional = new CampMrz(zona.TrimEnd('<'), corectieZonaGoala || VerificaCifra(zona, l2[42]));
            // TD3 composite also takes the optional zone and its own digit: 10+7+22 = 39
            // characters.
            compozita = l2[..10] + l2.Substring(13, 7) + l2.Substring(21, 22);
        }
        // Index of the last character of line 2: 36 or 44 characters long.
        int pozCifraCompozita = format == FormatMrz.TD2 ? 35 : 43;
        return new RezultatMrz(format, l1[..2].TrimEnd('<'), l1.Substring(2, 3).TrimEnd('<'), nume, prenume,
            new CampMrz(camp.TrimEnd('<'), VerificaCifra(camp, l2[9])), l2.Substring(10, 3).TrimEnd('<'),
            new CampMrz(l2.Substring(13, 6), VerificaCifra(l2.AsSpan(13, 6), l2[19])), Sex(l2[20]),
            new CampMrz(l2.Substring(21, 6), VerificaCifra(l2.AsSpan(21, 6), l2[27])), optional, "",
            VerificaCifra(compozita, l2[pozCifraCompozita]));
    }

    /// <summary>Zona nume|prenume: separatorul <c>&lt;&lt;</c>, restul <c>&lt;</c> → spații (prenumele compus „ANN&lt;MARIE" → „ANN MARIE").</summary>
    private static (string Nume, string Prenume) Nume(string zona)
    {
        var trunchiat = zona.TrimEnd('<');
        var idx = trunchiat.IndexOf("<<", StringComparison.Ordinal);
        // Without "<<" the whole zone is the surname and the given name stays empty.
        if (idx < 0) return (trunchiat.Replace('<', ' ').Trim(), "");
        return (trunchiat[..idx].Replace('<', ' ').Trim(), trunchiat[(idx + 2)..].Replace('<', ' ').Trim());
    }

    private static char? Sex(char c) => c is 'M' or 'F' ? c : null;

    /// <summary>
    /// Data AAMMZZ în secolul 2000, mutată cu un secol mai devreme pentru nașterile care ar cădea în viitor
    /// sau pentru expirările cu peste 30 de ani în urmă. <c>null</c> dacă nu e o dată validă.
    /// </summary>
    public static DateOnly? Data(string aammzz, bool esteNastere, DateOnly? azi = null)
    {
        if (aammzz.Length != 6 || !aammzz.All(char.IsAsciiDigit)) return null;
        var a = int.Parse(aammzz[..2]);
        var l = int.Parse(aammzz[2..4]);
        var z = int.Parse(aammzz[4..]);
        var azi0 = azi ?? DateOnly.FromDateTime(DateTime.Today);
        var an = 2000 + a;
        // Example with today in 2025: birth "300101" gives 2030, which is in the future, so 1930.
        // Expiry "900101" gives 2090, which is kept; only years before 1995 move back a century.
        if (esteNastere ? an > azi0.Year : an < azi0.Year - 30) an -= 100;
        // The month is checked after the century is chosen, so 29 February is checked against the
        // leap year that was finally picked.
        if (l is < 1 or > 12 || z < 1 || z > DateTime.DaysInMonth(an, l)) return null;
        return new DateOnly(an, l, z);
    }
}

/// <summary>CNP-ul recuperat din câmpul opțional MRZ: complet (13 cifre) sau doar prima cifră
/// (<see cref="PrimaCifra"/>) și ultimele 6 cifre (<see cref="Ultimele6"/>).</summary>
public sealed record CnpDinMrz(string? Complet, char? PrimaCifra, string? Ultimele6)
{
    public static readonly CnpDinMrz Nimic = new(null, null, null);

    /// <summary><c>true</c> dacă MRZ-ul conține CNP-ul complet sau forma prescurtată.</summary>
    public bool AreInformatie => Complet is not null || PrimaCifra.HasValue;

    /// <summary>Concordanța cu CNP-ul citit: compară CNP-ul complet sau prima cifră și ultimele 6.
    /// <c>null</c> dacă MRZ-ul nu conține CNP.</summary>
    public bool? Concorda(string cnp)
    {
        if (Complet is not null) return Complet == cnp;
        // The short form requires a full 13-character CNP, then compares the first digit and
        // positions 8–13.
        if (PrimaCifra is { } prima && Ultimele6 is { } ultimele) return cnp.Length == 13 && cnp[0] == prima && cnp[7..] == ultimele;
        return null;
    }
}

/// <summary>Datele din care se construiește zona MRZ.</summary>
public sealed record DateMrz(string Nume, string Prenume, string Cnp, char Sex, DateOnly DataNasterii,
    DateOnly DataExpirarii, string NumarDocument, string Nationalitate = "ROU");
