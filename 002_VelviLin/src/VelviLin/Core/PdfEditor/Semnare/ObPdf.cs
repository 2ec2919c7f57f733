using System.Globalization;
using System.Text;

namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>
/// Obiect al limbajului PDF: număr, șir, nume, boolean, nul sau referință
/// la un obiect indirect.
/// </summary>
public abstract class ObPdf
{
}

/// <summary>Nume PDF (scris cu bară inițială).</summary>
public sealed class ObNume : ObPdf
{
    /// <summary>Numele, fără bara inițială.</summary>
    public string Valoare { get; }

    public ObNume(string valoare) => Valoare = valoare;

    public override string ToString() => Lang.MNP + Valoare;
}

/// <summary>Număr întreg sau cu virgulă, păstrat ca text.</summary>
public sealed class ObNumar : ObPdf
{
    /// <summary>Numărul, exact cum apare în textul PDF.</summary>
    public string Text { get; }

    public ObNumar(string text) => Text = text;

    /// <summary>Aceeași valoare, socotită numeric.</summary>
    public double Valoare => double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;

    /// <summary>Valoarea rotunjită la întreg.</summary>
    public long Intreg => (long)Math.Round(Valoare);

    /// <summary>
    /// At most three decimals are written, so 1.23456 becomes "1.235" and 2.0 becomes "2";
    /// invariant culture keeps a dot separator.
    /// </summary>
    public static ObNumar Din(double v) => new(v.ToString("0.###", CultureInfo.InvariantCulture));

    public static ObNumar Din(long v) => new(v.ToString(CultureInfo.InvariantCulture));

    public override string ToString() => Text;
}

/// <summary>
/// Șir PDF: dintre paranteze (cu eșapări) sau dintre parantezele unghiulare (hexazecimal).
/// Textul se citește ca UTF-16BE sau UTF-8 cu indicator de ordine, altfel ca Latin-1;
/// la scriere, textul ASCII simplu rămâne literal, celălalt devine UTF-16BE hexazecimal.
/// </summary>
public sealed class ObSir : ObPdf
{
    /// <summary>Octeții așa cum apar în text.</summary>
    public byte[] Brut { get; }

    /// <summary>Hexazecimal (&lt;...&gt;) ori literal ((...)).</summary>
    public bool Hex { get; }

    public ObSir(byte[] brut, bool hex)
    {
        Brut = brut;
        Hex = hex;
    }

    /// <summary>Octeții desfășurați din hexazecimal sau eșapari.</summary>
    public byte[] Octeti => Hex ? DinHex(Brut) : DinLiteral(Brut);

    /// <summary>Textul decodificat: UTF-16BE sau UTF-8 cu indicator de ordine; altfel Latin-1.</summary>
    public string Text
    {
        get
        {
            byte[] octeti = Octeti;
            // A leading FE FF marks UTF-16BE; the marker is skipped so it does not appear in the
            // text.
            if (octeti.Length >= 2 && octeti[0] == 0xFE && octeti[1] == 0xFF)
                return Encoding.BigEndianUnicode.GetString(octeti, 2, octeti.Length - 2);
            if (octeti.Length >= 3 && octeti[0] == 0xEF && octeti[1] == 0xBB && octeti[2] == 0xBF)
                return Encoding.UTF8.GetString(octeti, 3, octeti.Length - 3);
            return Encoding.Latin1.GetString(octeti);
        }
    }

    /// <summary>Șir format din text: simplu ASCII sau UTF-16BE cu indicator, în hexazecimal.</summary>
    public static ObSir DinText(string text)
    {
        // Only printable ASCII stays literal; parentheses and backslash are escaped so the
        // string's delimiters stay balanced.
        if (text.All(c => c >= 32 && c < 127))
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c is '(' or ')' or '\\') sb.Append('\\');
                sb.Append(c);
            }
            return new ObSir(Encoding.ASCII.GetBytes(sb.ToString()), false);
        }
        // Other text gets the FE FF marker so Text decodes it back as UTF-16BE.
        var cuOrele = new byte[] { 0xFE, 0xFF }.Concat(Encoding.BigEndianUnicode.GetBytes(text)).ToArray();
        return new ObSir(Encoding.ASCII.GetBytes(Convert.ToHexString(cuOrele)), true);
    }
    public static byte[] DinHex(byte[] brut)
    {
        // Whitespace and any non-hex bytes are ignored inside hex strings.
        var cifre = brut.Where(b => Uri.IsHexDigit((char)b)).Select(b => (char)b).ToList();
        // An odd count is padded with a trailing 0, so "A" reads as 0xA0.
        if (cifre.Count % 2 == 1) cifre.Add('0');
        var octeti = new byte[cifre.Count / 2];
        for (int i = 0; i < octeti.Length; i++)
            octeti[i] = (byte)Convert.ToInt32(new string(new[] { cifre[2 * i], cifre[2 * i + 1] }), 16);
        return octeti;
    }
    private static byte[] DinLiteral(byte[] a)
    {
        var d = new List<byte>(a.Length);
        for (int k = 0; k < a.Length; k++)
        {
            byte c = a[k];
            // A backslash as the last byte is kept as itself.
            if (c != (byte)'\\' || k + 1 >= a.Length) { d.Add(c); continue; }
            byte n = a[++k];
            switch ((char)n)
            {
                case 'n': d.Add(10); break;
                case 'r': d.Add(13); break;
                case 't': d.Add(9); break;
                case 'b': d.Add(8); break;
                case 'f': d.Add(12); break;
                // A backslash before a line ending is a line continuation and produces no byte; CR
                // LF counts as one ending.
                case '\n': break;
                case '\r':
                    if (k + 1 < a.Length && a[k + 1] == '\n') k++;
                    break;
                default:
                    if (n >= '0' && n <= '7')
                    {
                        int valoare = n - '0';
                        // Octal escapes take at most three digits: "\0053" gives byte 5 followed
                        // by '3'.
                        for (int i = 0; i < 2 && k + 1 < a.Length && a[k + 1] >= '0' && a[k + 1] <= '7'; i++)
                            valoare = valoare * 8 + (a[++k] - '0');
                        // Values above 255 (e.g. "\777") are truncated to their low byte by the
                        // cast.
                        d.Add((byte)valoare);
                    }
                    else
                        d.Add(n);
                    break;
            }
        }
        return d.ToArray();
    }
}

/// <summary>Bulean: adevărat sau fals.</summary>
public sealed class ObBool : ObPdf
{
    /// <summary>Valoarea lui booleană.</summary>
    public bool Valoare { get; }

    public ObBool(bool valoare) => Valoare = valoare;
}

/// <summary>Nulul: absența oricărei valori.</summary>
public sealed class ObNul : ObPdf
{
    public ObNul() { }
    public static readonly ObNul Instanta = new();
}

/// <summary>Referința la un obiect indirect, identificat prin număr și generație.</summary>
public sealed class ObRef : ObPdf
{
    /// <summary>Numărul obiectului.</summary>
    public int Numar { get; }

    /// <summary>Generația.</summary>
    public int Generatie { get; }

    public ObRef(int numar, int generatie)
    {
        Numar = numar;
        Generatie = generatie;
    }

    public override string ToString() => $"{Numar} {Generatie} R";
}
