using System;
using System.Collections.Generic;
using System.Linq;

namespace RuleEngine;

/// <summary>
/// Functiile pe care le pot chema regulile (metodele publice statice, vezi
/// <see cref="CatalogReguli.Functii"/>) si legatura motorului cu bara de mesaje.
/// </summary>
public static partial class RuleHelpers
{
    #region Mesaje

    /// <summary>Notele firului curent merg in aceasta lista, nu in bara (vezi <see cref="CapturaMesaje"/>).</summary>
    [ThreadStatic]
    private static List<string>? _note;

    /// <summary>Modul avertismentelor pentru rularea curenta (vezi <see cref="AplicareAvertismente"/>).</summary>
    [ThreadStatic]
    private static bool _avertismente;

    /// <summary>Mesajele deja trimise in bara de la ultima golire: acelasi mesaj nu se repeta.</summary>
    private static readonly HashSet<string> _trimise = new(StringComparer.Ordinal);

    /// <summary>
    /// Devieaza notele motorului (erorile la executie) in lista data, pe firul curent. La eliberare
    /// revine captura anterioara.
    /// </summary>
    internal static IDisposable CapturaMesaje(List<string> note)
    {
        List<string>? anterioara = _note;
        _note = note;
        return new Restaurare(() => _note = anterioara);
    }

    /// <summary>
    /// Stabileste, pe firul curent si pana la eliberare, daca rularea aplica avertismentele
    /// (corecturile propuse ale seturilor sectorului).
    /// </summary>
    internal static IDisposable AplicareAvertismente(bool aplica)
    {
        bool anterior = _avertismente;
        _avertismente = aplica;
        return new Restaurare(() => _avertismente = anterior);
    }

    /// <inheritdoc cref="AplicareAvertismente"/>
    internal static IDisposable A(bool aplica) => AplicareAvertismente(aplica);

    /// <summary>Uita mesajele trimise, ca o validare noua sa le arate din nou.</summary>
    internal static void ClearMessageCache()
    {
        lock (_trimise) _trimise.Clear();
    }

    /// <summary>O nota a motorului: in captura, daca exista; altfel in bara, daca se cere.</summary>
    internal static void Noteaza(string text, bool inBara)
    {
        if (_note != null)
        {
            if (!_note.Contains(text)) _note.Add(text);
            return;
        }
        if (inBara) InBara(text, null);
    }

    /// <summary>Trimite mesajul in bara ferestrei, o singura data pana la <see cref="ClearMessageCache"/>.</summary>
    internal static void InBara(string text, string? severitate)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        lock (_trimise)
            if (!_trimise.Add(severitate + "\n" + text)) return;
        TrimiteInBara(text, severitate);
    }

    static partial void TrimiteInBara(string text, string? severitate);

    private sealed class Restaurare(Action la) : IDisposable
    {
        private Action? _la = la;

        public void Dispose()
        {
            _la?.Invoke();
            _la = null;
        }
    }

    #endregion

    #region Coduri de identificare

    /// <summary>Codul folosit cand persoana nu are CNP cunoscut: 13 de 0 sau 13 de 9.</summary>
    [FunctieRegula("Cod de completare", "CNP-ul este un cod pus în locul unuia necunoscut (13 cifre de 0 sau de 9).")]
    public static bool IsPlaceholderIdCode(string cod)
    {
        string c = (cod ?? "").Trim();
        return c.Length == 13 && (c.All(x => x == '0') || c.All(x => x == '9'));
    }

    /// <summary>Data nasterii din CNP (cifrele 2-7, secolul din prima cifra) exista in calendar.</summary>
    [FunctieRegula("Data nașterii din CNP", "Data nașterii din CNP este o dată care există.")]
    public static bool CnpBirthDateIsValid(string cnp)
    {
        if (!EsteCnp(cnp)) return false;
        int secol = cnp[0] switch { '1' or '2' => 1900, '3' or '4' => 1800, '5' or '6' => 2000, '7' or '8' or '9' => 1900, _ => 0 };
        if (secol == 0) return false;
        int an = secol + int.Parse(cnp[1..3]), luna = int.Parse(cnp[3..5]), zi = int.Parse(cnp[5..7]);
        return luna is >= 1 and <= 12 && zi >= 1 && zi <= DateTime.DaysInMonth(an, luna);
    }

    /// <summary>Codul judetului din CNP (cifrele 8-9): 01-46, 51 sau 52.</summary>
    [FunctieRegula("Județul din CNP", "Codul județului din CNP există.")]
    public static bool CnpCountyIsValid(string cnp)
    {
        if (!EsteCnp(cnp)) return false;
        int judet = int.Parse(cnp[7..9]);
        return judet is >= 1 and <= 46 or 51 or 52;
    }

    /// <summary>Cifra de control a CNP-ului, cu constanta 279146358279.</summary>
    [FunctieRegula("Cifra de control a CNP-ului", "Ultima cifră a CNP-ului se potrivește cu celelalte.")]
    public static bool CnpChecksumIsValid(string cnp)
    {
        if (!EsteCnp(cnp)) return false;
        const string constanta = "279146358279";
        int suma = 0;
        for (int i = 0; i < 12; i++) suma += (cnp[i] - '0') * (constanta[i] - '0');
        int control = suma % 11 == 10 ? 1 : suma % 11;
        return cnp[12] - '0' == control;
    }

    /// <summary>Cifra de control a unui cod fiscal (CUI/CIF) de 2-10 cifre, cu constanta 753217532.</summary>
    [FunctieRegula("Cod fiscal valid", "Cifra de control a codului fiscal (CUI) se potrivește.")]
    public static bool IsCuiValid(string cui)
    {
        string c = (cui ?? "").Trim();
        if (c.Length is < 2 or > 10 || !c.All(char.IsAsciiDigit)) return false;
        const string constanta = "753217532";
        string corp = c[..^1].PadLeft(9, '0');
        int suma = 0;
        for (int i = 0; i < 9; i++) suma += (corp[i] - '0') * (constanta[i] - '0');
        int control = suma * 10 % 11 % 10;
        return c[^1] - '0' == control;
    }

    private static bool EsteCnp(string cnp) => cnp is { Length: 13 } && cnp.All(char.IsAsciiDigit);

    #endregion
}
