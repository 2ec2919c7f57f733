using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace VelviLin.CitireActe.ModA.Tipuri;

/// <summary>
/// Șablonul unei valori compuse (specificația 8.3.6): text care poate conține câmpuri,
/// cele de dată cu formatul lor, de ex. <c>„{data_emiterii:ZZ.LL.AAAA}”</c>.
/// </summary>
public sealed record SablonValoare(IReadOnlyList<ParteSablon> Parti)
{
    /// <summary>Câmpurile folosite, în ordinea întâlnirii la citire.</summary>
    public IReadOnlyList<string> Campuri
        => [.. Parti.OfType<ParteCamp>().Select(p => p.Camp)];

    /// <summary>
    /// Despărțirea valorii după șablon: dict câmp → valoare normalizată (datele, YYYY-MM-DD).
    /// Nu se potrivește sau o dată nu se poate citi → null.
    /// </summary>
    public IReadOnlyDictionary<string, string>? Desparte(string text, DateOnly? azi = null)
    {
        var (valori, esuate) = DesparteTolerant(text, azi);
        return valori is not null && esuate.Count == 0 ? valori : null;
    }

    /// <summary>
    /// Ca <see cref="Desparte(string, DateOnly?)"/>, dar întoarce și câmpurile-dată care nu
    /// s-au putut citi. Dacă despărțirea leneșă și cea lacomă nu dau același rezultat,
    /// valoarea e ambiguă și rezultatul e (null, gol).
    /// </summary>
    public (IReadOnlyDictionary<string, string>? Valori, IReadOnlySet<string> Esuate) DesparteTolerant(
        string text, DateOnly? azi = null)
    {
        var esuate = new HashSet<string>();
        var valori = Desparte(text, azi, lacom: false, esuate);
        // Only unformatted fields use the ".+" group whose laziness can move a boundary; formatted
        // dates have fixed-width patterns.
        int faraFormat = Parti.OfType<ParteCamp>().Count(p => p.Format is null);
        // Verificarea lacomă are sens doar cu cel puțin două câmpuri fără format.
        if (valori is null || faraFormat < 2) return (valori, esuate);
        var esuateLung = new HashSet<string>();
        var valoriLung = Desparte(text, azi, lacom: true, esuateLung);
        // Example "{nume} {prenume}" on "ION POP DAN": lazy gives nume=ION, greedy gives nume=ION
        // POP, so the result is ambiguous.
        var ok = valoriLung is not null
                 && valori.All(kv => valoriLung.GetValueOrDefault(kv.Key) == kv.Value)
                 && esuate.SetEquals(esuateLung);
        // The empty failed-set here means "ambiguous", not "all dates parsed"; callers see Valori
        // null.
        return ok ? (valori, esuate) : (null, []);
    }

    private Dictionary<string, string>? Desparte(
        string text, DateOnly? azi, bool lacom, HashSet<string> esuate)
    {
        // Leading whitespace is allowed before the first part, and each part swallows the
        // whitespace after it.
        var re = new StringBuilder("^\\s*");
        for (int i = 0; i < Parti.Count; i++)
        {
            switch (Parti[i])
            {
                case ParteLiterala l:
                    // Every literal character is followed by \s*, so "A.B" in the template also
                    // matches "A . B" or "A.  B".
                    foreach (var ch in l.Text)
                        re.Append(char.IsWhiteSpace(ch) ? "\\s*"
                                                        : Regex.Escape(ch.ToString()) + "\\s*");
                    break;
                case ParteCamp { Format: { } fmt }:
                    // Group names use the part index, not the field name, so the same field twice
                    // gets two groups without a name clash.
                    re.Append($"(?<c{i}>{FormatData.Tipar(fmt)})\\s*");
                    break;
                case ParteCamp:
                    re.Append($"(?<c{i}>.+{(lacom ? "" : "?")})\\s*");
                    break;
            }
        }
        re.Append('$');
        // Singleline lets ".+" span line breaks in multi-line printed values.
        var m = Regex.Match(text, re.ToString(), RegexOptions.Singleline);
        if (!m.Success) return null;
        var valori = new Dictionary<string, string>();
        for (int i = 0; i < Parti.Count; i++)
            if (Parti[i] is ParteCamp camp)
            {
                // Trim is needed because the lazy group can stop before trailing spaces only when
                // the next \s* takes them.
                var brut = m.Groups[$"c{i}"].Value.Trim();
                if (camp.Format is { } fmt)
                {
                    var data = FormatData.Parseaza(brut, fmt, azi,
                        inTrecut: camp.Camp is "data_nasterii" or "data_emiterii");
                    if (data is null)
                    {
                        esuate.Add(camp.Camp);
                        // A date that matched the pattern but is not a real date (e.g. 31.02) is
                        // recorded as failed and left out of the values.
                        continue;
                    }
                    // Dates are stored as ISO yyyy-MM-dd whatever their printed format.
                    brut = data.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                valori[camp.Camp] = brut;
            }
        return valori;
    }

    /// <summary>Reface textul din valori (datele, în formatul yyyy-MM-dd).</summary>
    public string Formateaza(IReadOnlyDictionary<string, string> valori)
    {
        var sb = new StringBuilder();
        foreach (var parte in Parti)
            sb.Append(parte switch
            {
                ParteLiterala l => l.Text,
                ParteCamp { Format: { } fmt } c => FormatData.Formateaza(
                    DateOnly.ParseExact(valori[c.Camp], "yyyy-MM-dd",
                        CultureInfo.InvariantCulture), fmt),
                ParteCamp c => valori[c.Camp],
                _ => ""
            });
        return sb.ToString();
    }

    /// <summary>Despică textul unui șablon în părți; aruncă FormatException la un șablon invalid.</summary>
    public static SablonValoare Parseaza(string sablon)
    {
        var parti = new List<ParteSablon>();
        var lit = new StringBuilder();
        for (int i = 0; i < sablon.Length; i++)
        {
            // A lone "}" is rejected; closing braces are consumed only by the IndexOf below.
            if (sablon[i] == '}') throw new FormatException($"„}}” fără „{{” la poziția {i}");
            if (sablon[i] != '{') { lit.Append(sablon[i]); continue; }
            int sf = sablon.IndexOf('}', i + 1);
            if (sf < 0) throw new FormatException($"„{{” neînchis la poziția {i}");
            var camp = sablon[(i + 1)..sf];
            // The first "}" closes the field, so "{a{b}" is caught here as nesting.
            if (camp.Contains('{')) throw new FormatException($"acolade imbricate la poziția {i}");
            if (lit.Length > 0) { parti.Add(new ParteLiterala(lit.ToString())); lit.Clear(); }
            // Only the first colon splits name from format; a later colon stays inside the format
            // and fails validation.
            var idx = camp.IndexOf(':');
            var nume = idx < 0 ? camp : camp[..idx];
            string? format = idx < 0 ? null : camp[(idx + 1)..];
            if (!CampuriActe.Toate.Contains(nume))
                throw new FormatException($"câmp necunoscut „{nume}”");
            var areData = CampuriActe.Date.Contains(nume);
            if (areData && format is null)
                throw new FormatException(
                    $"câmpul „{nume}” e o dată și are nevoie de format (ex. {{{nume}:ZZ.LL.AAAA}})");
            if (!areData && format is not null)
                throw new FormatException($"câmpul „{nume}” nu primește format");
            if (format is not null && !FormatData.EsteValid(format))
                throw new FormatException(
                    $"formatul de dată „{format}” nu e valid (ZZ, LL, LUN, MON, AA, AAAA, " +
                    "separate de spațiu . / -)");
            parti.Add(new ParteCamp(nume, format));
            // Resumes after the closing brace; the loop increment then moves past it.
            i = sf;
        }
        if (lit.Length > 0) parti.Add(new ParteLiterala(lit.ToString()));
        // A template of pure literal text is rejected because there would be nothing to split out.
        if (!parti.OfType<ParteCamp>().Any())
            throw new FormatException("șablonul nu conține niciun câmp");
        return new SablonValoare(parti);
    }
}

/// <summary>Parte a șablonului: text literal sau câmp (eventual cu format de dată).</summary>
public abstract record ParteSablon;

/// <summary>Text literal din șablon.</summary>
public sealed record ParteLiterala(string Text) : ParteSablon;

/// <summary>Câmp din șablon; <see cref="Format"/> e formatul, doar pentru câmpurile de dată.</summary>
public sealed record ParteCamp(string Camp, string? Format) : ParteSablon;
