namespace VelviLin.Core.PdfEditor;

using System.Globalization;
using System.Text;

/// <summary>Căutarea în textul extras al paginilor, fără nicio dependență de biblioteca PDF.</summary>
/// <remarks>
/// Textul e textul <i>stocat</i> al documentului, nu cel desenat: un PDF scanat, fără OCR, nu are
/// nimic de găsit.
/// </remarks>
public static class CautareText
{
    /// <summary>Textul unei pagini, cu spațiile consecutive (și NBSP) strânse la unul singur, plus o
    /// hartă de la indexul în text înapoi la indexul real în pagină.</summary>
    /// <param name="Text">Textul normalizat — căutarea lucrează aici.</param>
    /// <param name="Harta">Pentru fiecare index din <c>Text</c>, indexul caracterului corespunzător
    /// din textul original.</param>
    public sealed record TextNormalizat(string Text, int[] Harta);

    /// <summary>
    /// Whitespace at the start is dropped and each later run becomes one space, mapped to the first
    /// character of the run. Whitespace at the end can leave one trailing space.
    /// </summary>
    public static TextNormalizat Normalizeaza(string text, bool exact)
    {
        var sb = new StringBuilder(text.Length);
        var harta = new List<int>(text.Length);
        bool antet = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (char.IsWhiteSpace(c) || c == '\u00A0')
            {
                // sb.Length > 0 drops whitespace at the start, so Harta never points at it.
                if (!antet && sb.Length > 0) { sb.Append(' '); harta.Add(i); }
                antet = true;
            }
            else
            {
                antet = false;
                sb.Append(exact ? c : Pliaza(c));
                harta.Add(i);
            }
        }
        return new TextNormalizat(sb.ToString(), harta.ToArray());
    }

    /// <summary>Litera mică fără diacritice — literele românești direct, celelalte prin descompunerea
    /// Unicode (NFD).</summary>
    /// <param name="c">Caracterul de pliat.</param>
    public static char Pliaza(char c)
    {
        // The Romanian letters are folded directly; the s and t forms with a cedilla and with a
        // comma both fold the same way.
        c = char.ToLowerInvariant(c);
        switch (c)
        {
            case 'â' or 'ă': return 'a';
            case 'î': return 'i';
            case 'ş' or 'ș': return 's';
            case 'ţ' or 'ț': return 't';
        }
        // ASCII is already free of accents, so the decomposition step is skipped.
        if (c < 128) return c;
        string nfd = c.ToString().Normalize(NormalizationForm.FormD);
        // Only a base letter followed by a combining mark is reduced; otherwise the character is
        // kept, so the result is always one char.
        return nfd.Length > 1 && CharUnicodeInfo.GetUnicodeCategory(nfd[1]) == UnicodeCategory.NonSpacingMark
            ? nfd[0] : c;
    }

    /// <summary>Toate potrivirile interogării în textele paginilor date.</summary>
    /// <param name="exact">Dacă e adevărat, literele se compară exact cum sunt scrise; altfel fără
    /// deosebire de majuscule și diacritice.</param>
    public static List<RezultatCautare> Cauta(IReadOnlyList<string> textePagini, string interogare, bool exact)
    {
        var rezultat = new List<RezultatCautare>();
        // Trim removes the trailing space that normalisation can leave, so the query "ab " matches
        // the same as "ab".
        string q = Normalizeaza(interogare, exact).Text.Trim();
        if (q.Length == 0) return rezultat;

        for (int p = 0; p < textePagini.Count; p++)
        {
            TextNormalizat n = Normalizeaza(textePagini[p] ?? "", exact);
            // Matches do not overlap: the search resumes after the end of each match.
            for (int i = 0; i <= n.Text.Length - q.Length;)
            {
                int gasit = n.Text.IndexOf(q, i, StringComparison.Ordinal);
                if (gasit < 0) break;
                int start = n.Harta[gasit];
                // The end is mapped from the last matched character, so Numar spans the original
                // text, including any whitespace runs it collapsed.
                int sfarsit = n.Harta[gasit + q.Length - 1];
                rezultat.Add(new RezultatCautare(p, start, sfarsit - start + 1));
                i = gasit + q.Length;
            }
        }
        return rezultat;
    }
}

/// <summary>O potrivire: pagina (indexată de la 0) plus intervalul ei în textul <i>original</i> al
/// paginii, nu în cel normalizat.</summary>
public sealed record RezultatCautare(int Pagina, int Start, int Numar);
