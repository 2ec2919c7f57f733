using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace VelviLin.CitireActe.Jurnal;

/// <summary>
/// Curățarea sensitivă a textelor de jurnal: înlocuiește căile de fișier, CNP-urile și
/// liniile MRZ cu jetoane hash cu cheie. Hashurile sunt păstrate ca să poți identifica,
/// peste timp, dacă același document sau cont a produs mai multe erori, fără ca atacatorul
/// să poată verifica pe offline o valoare cunoscută.
/// </summary>
public sealed partial class JurnalSigur
{
    /// <summary>Instanța implicită, cu o cheie locală, pe mașina curentă.</summary>
    public static JurnalSigur Local => _local.Value;

    private static readonly Lazy<JurnalSigur> _local = new(() => new JurnalSigur(CheieLocala()));
    private readonly byte[] _cheie;

    /// <summary>Cheia trebuie să rămână secretă — cu ea, hashurile din log pot fi recalculate.</summary>
    public JurnalSigur(byte[] cheie)
    {
        ArgumentNullException.ThrowIfNull(cheie);
        if (cheie.Length < 16) throw new ArgumentException("Cheia trebuie să aibă cel puțin 16 octeți.", nameof(cheie));
        // The key is copied, so later changes to the caller's array do not alter the hashes.
        _cheie = (byte[])cheie.Clone();
    }

    private static byte[] CheieLocala()
    {
        var fisier = Path.Combine(CaiLocale.DirectorModul, "cheie-jurnal.bin");
        try
        {
            if (File.Exists(fisier))
            {
                var existenta = File.ReadAllBytes(fisier);
                // A file shorter than 16 bytes is not used; a fresh 32-byte key is written over it
                // instead.
                if (existenta.Length >= 16) return existenta;
            }
            // The key file is only written when it is missing or too short, so tokens stay
            // comparable across restarts.
            Directory.CreateDirectory(Path.GetDirectoryName(fisier)!);
            var noua = RandomNumberGenerator.GetBytes(32);
            File.WriteAllBytes(fisier, noua);
            return noua;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Fără drept de scriere: cheie efemeră — hashurile nu se mai pot corela
            // peste reporniri, dar nu compromitem nimic.
            return RandomNumberGenerator.GetBytes(32);
        }
    }

    // ---------------------------------------------------------------------
    // Curățarea textelor
    // ---------------------------------------------------------------------

    [GeneratedRegex(@"(?:\b[A-Za-z]:\\|\\\\[^\\\s]+\\)[^\r\n""'<>|*?]*")]
    private static partial Regex CaleFisier();

    /// <summary>
    /// The lookahead requires at least one '&lt;' in the run, so long all-caps or digit words
    /// without filler are not taken as MRZ lines.
    /// </summary>
    [GeneratedRegex(@"(?<![A-Z0-9<])(?=[A-Z0-9<]*<)[A-Z0-9<]{25,}(?![A-Z0-9<])")]
    private static partial Regex LinieMrz();

    [GeneratedRegex(@"(?<!\d)\d{13}(?!\d)")]
    private static partial Regex TreispreceCifre();

    /// <summary>
    /// Înlocuiește căile de fișier, liniile MRZ și numerele de 13 cifre
    /// (posibile CNP-uri) cu jetoane hash.
    /// </summary>
    public string Curata(string mesaj)
    {
        // A null message comes back as an empty string, not null.
        if (string.IsNullOrEmpty(mesaj)) return mesaj ?? "";
        // Paths run first and are trimmed and lower-cased before hashing, so different casing of
        // the same path gives the same token.
        var rezultat = CaleFisier().Replace(mesaj, m => "cale#" + Hash(m.Value.Trim().ToLowerInvariant()));
        // MRZ: un cuvânt neîntrerupt de ≥25 caractere din [A-Z0-9<] care conține cel puțin un '<'
        // (umplutura MRZ).
        rezultat = LinieMrz().Replace(rezultat, m => "mrz#" + Hash(m.Value));
        // CNP: 13 cifre izolate. Numerele mai scurte rămân.
        rezultat = TreispreceCifre().Replace(rezultat, m => "cnp#" + Hash(m.Value));
        return rezultat;
    }

    /// <summary>
    /// Mesajele și stiva excepțiilor (inclusiv cele interne) pot conține căi
    /// sau date despre documente — se curăță întreaga cauză.
    /// </summary>
    public string Exceptie(Exception ex)
    {
        var sb = new StringBuilder();
        // Walks the whole InnerException chain, so the inner messages are cleaned as well.
        for (var e = ex; e is not null; e = e.InnerException)
        {
            if (sb.Length > 0) sb.Append(" ---> ");
            sb.Append(e.GetType().FullName).Append(": ").Append(Curata(e.Message));
        }
        // Only the outer exception's stack trace is appended; inner stack traces are not included.
        if (ex.StackTrace is { } stiva) sb.AppendLine().Append(Curata(stiva));
        return sb.ToString();
    }

    // ---------------------------------------------------------------------
    // Hashul cu jetoane (pentru corelarea fără clar a valorilor)
    // ---------------------------------------------------------------------

    /// <summary>HMAC-SHA256 cu cheia locală, în hexazecimal minuscule, primii 4 octeți.</summary>
    public string Hash(string valoare) => Hash(valoare, 4);

    /// <summary>
    /// The byte count is clamped to 1..32, so 0 gives 2 hex characters and 100 gives the full 64.
    /// </summary>
    public string Hash(string valoare, int octeti)
    {
        var rezumat = HMACSHA256.HashData(_cheie, Encoding.UTF8.GetBytes(valoare));
        return Convert.ToHexStringLower(rezumat, 0, Math.Clamp(octeti, 1, rezumat.Length));
    }
}
