/*
 * Constrains CTC decoding of per-frame log scores so the result fits a character pattern, and
 * builds those patterns for MRZ rows and for printed document elements. `TipareMrz`,
 * `PentruElement` and `AlternativePentruElement` turn definitions and templates into `TiparText`
 * position lists. `Viterbi` finds the best path through one pattern and `CelMaiBun` picks the best
 * over several. `AlfabetElement` gives the character set an element can contain. The helpers
 * `Fix`, `T`, `Repeta`, `Pozitie` and `DouaPozitii` only assemble positions.
 */
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.ModA.Tipuri;
using VelviLin.CitireActe.ModA.Validare;

namespace VelviLin.CitireActe.ModA.Recunoastere;

/// <summary>
/// Decodare CTC cu tipar. In locul unei decodari CTC libere, textul rezultat trebuie sa fie o
/// completare a tiparului: fiecare pozitie are un set de caractere admise, iar pozitiile
/// optionale pot lipsi. Tiparul este consecutiv (campurile nu au separatori intre ele).
/// </summary>
public static partial class DecodareTipar
{
    private const string Cifre = "0123456789";
    private const string Litere = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    /// <summary>Orice caracter al unui rand MRZ (pozitiile libere ale tiparului).</summary>
    private const string CaractereMrz = Cifre + Litere + "<";

    /// <summary>
    /// Plafonul de alternative ale unui element; peste el se foloseste tiparul unic, permisiv.
    /// </summary>
    private const int AlternativeMaxime = 512;

    /// <summary>
    /// Viterbi pe tipar: DP pe stari = (pozitie tipar, caracter admis), plus o stare „blank"
    /// dupa fiecare pozitie si o stare de inceput. Un caracter repetat cere un blank intre
    /// aparitii; pozitiile optionale pot fi sarite.
    /// </summary>
    /// <returns>Secventa si probabilitatea celei mai bune treceri; null daca nu e decodabila.</returns>
    public static (string Secventa, double Scor)? Viterbi(float[,] logp, TiparText tipar, string alfabet, int blank)
    {
        // Rows of logp are time frames and columns are classes; the class of an alphabet character
        // is its index plus one.
        var T = logp.GetLength(0);
        var N = tipar.Pozitii.Count;
        // Characters missing from the alphabet are dropped, so a position may end up with no
        // usable class.
        var idx = tipar.Pozitii.Select(p => p.Caractere.Select(ch => alfabet.IndexOf(ch))
            .Where(i => i >= 0).Select(i => i + 1).ToArray()).ToArray();
        // Each mandatory position needs at least one frame, so too few frames cannot fit the
        // pattern.
        if (N == 0 || idx.Any(c => c.Length == 0) || T < tipar.Pozitii.Count(p => !p.Optionala))
            return null;

        // Prefix sums give each position its first character state, e.g. lengths 10 and 26 give
        // baze = [0, 10, 36] and S = 36.
        var baze = new int[N + 1];
        for (var i = 0; i < N; i++)
            baze[i + 1] = baze[i] + idx[i].Length;
        var S = baze[N];                 // stari v ∈ [0, S)
        var F = S;                       // stare de inceput (nimic emis inca)
        // Layout: character states [0, S), then the start state S, then one blank state per
        // position at S+1+i.
        var nStari = S + 1 + N;          // + blank-stare dupa fiecare pozitie

        var scor = new float[nStari];
        var nou = new float[nStari];
        // Back-pointers for every frame and state; a value of -1 marks a path start.
        var inapoi = new int[T, nStari];

        int blankAnt(int i) => S + 1 + i;

        // Yields position i and the positions after it up to and including the first mandatory
        // one, e.g. optional, optional, mandatory yields 0, 1, 2.
        IEnumerable<int> PozitiiAccesibile(int i)
        {
            for (var j = i; j < N; j++)
            {
                yield return j;
                if (!tipar.Pozitii[j].Optionala)
                    yield break;
            }
        }

        // Unreached states stay at negative infinity, and Tranz ignores them as sources.
        Array.Fill(scor, float.NegativeInfinity);
        // start la bucata 0: inceput sau o stare de pozitia 0 (ori dupa pozitii optionale sarite)
        scor[F] = logp[0, blank];
        inapoi[0, F] = -1;
        foreach (var i in PozitiiAccesibile(0))
            for (var c = 0; c < idx[i].Length; c++)
            {
                scor[baze[i] + c] = logp[0, idx[i][c]];
                inapoi[0, baze[i] + c] = -1;   // start
            }

        // Reads the previous frame's scores and writes the new buffer, keeping the best source; on
        // equal scores the first source tried wins.
        void Tranz(int dinStare, int inStare, float emisie, int t)
        {
            if (scor[dinStare] == float.NegativeInfinity)
                return;
            var cand = scor[dinStare] + emisie;
            if (cand > nou[inStare])
            {
                nou[inStare] = cand;
                inapoi[t, inStare] = dinStare;
            }
        }

        for (var t = 1; t < T; t++)
        {
            // Every state starts each frame unreachable and is filled only by transitions from the
            // previous frame.
            Array.Fill(nou, float.NegativeInfinity);
            Tranz(F, F, logp[t, blank], t);
            for (var i = 0; i < N; i++)
            {
                for (var c = 0; c < idx[i].Length; c++)
                {
                    var stare = baze[i] + c;
                    var caracter = idx[i][c];
                    // Staying in the same state across frames emits the character once after
                    // collapsing.
                    Tranz(stare, stare, logp[t, caracter], t);
                    // Moving to the position's blank state ends the character, so a following
                    // identical character is read as a new one.
                    Tranz(stare, blankAnt(i), logp[t, blank], t);
                }
            }
            for (var i = 0; i < N; i++)
                Tranz(blankAnt(i), blankAnt(i), logp[t, blank], t);
            // intrarea intr-un caracter al pozitiei j: din pozitia anterioara (blank sau alt
            // caracter), coborand peste pozitiile optionale pana la inceput
            for (var j = 0; j < N; j++)
            {
                for (var ch = 0; ch < idx[j].Length; ch++)
                {
                    var stare = baze[j] + ch;
                    var caracter = idx[j][ch];
                    var emisie = logp[t, caracter];
                    // Walks back from j-1 over optional positions, so they can be skipped, and
                    // stops at the first mandatory one or at the start state.
                    for (var l = j - 1; l >= -1; l--)
                    {
                        if (l == -1)
                            Tranz(F, stare, emisie, t);                // debut
                        else
                        {
                            Tranz(blankAnt(l), stare, emisie, t);
                            // A direct jump needs a different character, because two equal classes
                            // in adjacent frames would collapse into one.
                            for (var c0 = 0; c0 < idx[l].Length; c0++)
                                if (idx[l][c0] != caracter)
                                    Tranz(baze[l] + c0, stare, emisie, t);
                        }
                        // se coboara doar peste pozitiile optionale
                        if (l >= 0 && !tipar.Pozitii[l].Optionala || l == -1)
                            break;
                    }
                }
            }
            (scor, nou) = (nou, scor);
        }

        // Index of the last mandatory position, or -1 when every position is optional.
        var ultimaObligatorie = Enumerable.Range(0, N)
            .LastOrDefault(i => !tipar.Pozitii[i].Optionala, -1);
        var (stareFinala, scorFinal) = (-1, float.NegativeInfinity);
        // A path may end on a character or blank state of the last mandatory position or any later
        // one. The start state is never final, so at least one character must be emitted.
        for (var i = Math.Max(0, ultimaObligatorie); i < N; i++)
            foreach (var s in Enumerable.Range(baze[i], idx[i].Length).Append(blankAnt(i)))
                if (scor[s] > scorFinal)
                    (stareFinala, scorFinal) = (s, scor[s]);
        if (stareFinala < 0 || scorFinal == float.NegativeInfinity)
            return null;

        // traseu inapoi; secventa = caractere in ordine, deduse din baze
        var sb = new System.Text.StringBuilder();
        var v = stareFinala;
        var traseu = new int[T];
        // Follows the back-pointers from the final state to frame 0, recording the state of each
        // frame.
        for (var t = T - 1; t >= 0; t--)
        {
            traseu[t] = v;
            v = inapoi[t, v];
        }
        // States are only entered from earlier positions, so a run of equal states is one
        // character; -2 differs from any state.
        var ultima = -2;
        foreach (var s in traseu)
        {
            if (s < S && s != ultima)
            {
                // Finds the position owning state s, e.g. with baze = [0, 10, 36], s = 12 gives
                // position 1 and its third character.
                var i = Array.FindLastIndex(baze, x => x <= s);
                sb.Append(alfabet[idx[i][s - baze[i]] - 1]);
            }
            ultima = s;
        }
        // The score is the exponent of the summed log values of the best path.
        return (sb.ToString(), Math.Exp(scorFinal));
    }

    /// <summary>
    /// Decodare pe alternative de tipar: rezultatul cu scorul cel mai mare peste toate tiparele.
    /// </summary>
    public static (string Secventa, double Scor)? CelMaiBun(
        float[,] logp, IReadOnlyList<TiparText> alternative, string alfabet, int blank)
    {
        (string Secventa, double Scor)? maiBun = null;
        // Keeps the first pattern among equal scores; returns null for an empty list or when no
        // pattern decodes.
        foreach (var p in alternative)
            if (Viterbi(logp, p, alfabet, blank) is { } r
                && (maiBun is null || r.Scor > maiBun.Value.Scor))
                maiBun = r;
        return maiBun;
    }

    /// <summary>
    /// Tiparele randurilor MRZ pentru formatul definit (TD1: trei randuri; TD2 si TD3: doua).
    /// </summary>
    public static IReadOnlyList<TiparText>? TipareMrz(DefinitieMrz def)
    {
        // The document code is padded with '<' to two characters and truncated to two, each a
        // fixed position.
        var cod = Fix(def.CodDocument.PadRight(2, '<')[..2]);
        var tara = Fix("ROU");
        var nationalitate = Repeta(CaractereMrz, 3);
        // Either nine free MRZ characters, or two letters, six digits and a fixed '<', which also
        // makes nine positions.
        var numar = def.NumarDocument == NumarDocumentMrz.NouaCartePf
            ? Repeta(CaractereMrz, 9)
            : T(Repeta(Litere, 2), Repeta(Cifre, 6), Fix("<")).Pozitii;
        // Six digits, one digit, one free character, six digits and one digit: 15 positions reused
        // by every format.
        var date = T(Repeta(Cifre, 6), Repeta(Cifre, 1), Repeta(CaractereMrz, 1), Repeta(Cifre, 6), Repeta(Cifre, 1)).Pozitii;

        // Row lengths match LungimeRandMrz: TD1 is 2+3+9+1+15 and 15+3+11+1, both 30; TD2 is
        // 2+3+31 and 9+1+3+15+7+1, both 36; TD3 is 2+3+39 and 9+1+3+15+14+1+1, both 44.
        return def.Format switch
        {
            FormatZonaMrz.Td1 =>
                [T(cod, tara, numar, Repeta(CaractereMrz, 1), def.DateOptionale switch
                     { DateOptionaleMrz.CnpIncadrat =>
                         T(Fix("<"), Repeta(Cifre, 13), Fix("<")).Pozitii,
                       DateOptionaleMrz.CnpLaInceput =>
                         T(Repeta(Cifre, 13), Fix("<<")).Pozitii,
                       DateOptionaleMrz.Gol => Fix(new string('<', 15)),
                       _ => Repeta(CaractereMrz, 15) }),
                 T(date, nationalitate,
                     def.DateOptionale is DateOptionaleMrz.CnpIncadrat or DateOptionaleMrz.CnpLaInceput or DateOptionaleMrz.Gol
                        ? Fix(new string('<', 11)) : Repeta(CaractereMrz, 11), Repeta(Cifre, 1)),
                 T(Repeta(CaractereMrz, 30, true))],
            FormatZonaMrz.Td2 =>
                [T(cod, tara, Repeta(CaractereMrz, 31, true)),
                 T(numar, Repeta(CaractereMrz, 1), nationalitate, date,
                     def.DateOptionale == DateOptionaleMrz.SSiUltimele6
                        ? Repeta(Cifre, 7) : Repeta(CaractereMrz, 7), Repeta(Cifre, 1))],
            _ =>
                [T(cod, tara, Repeta(CaractereMrz, 39, true)),
                 T(numar, Repeta(CaractereMrz, 1), nationalitate, date,
                   def.DateOptionale == DateOptionaleMrz.Cnp
                      ? T(Repeta(Cifre, 13), Fix("<")).Pozitii : Repeta(CaractereMrz, 14),
                   Repeta(CaractereMrz, 1), Repeta(Cifre, 1))]
        };
    }

    /// <summary>
    /// Every character becomes one mandatory position that admits only itself.
    /// </summary>
    private static PozitieTipar[] Fix(string text) =>
        text.Select(ch => new PozitieTipar(ch.ToString(), false)).ToArray();

    /// <summary>
    /// Joins the parts in order into one pattern.
    /// </summary>
    private static TiparText T(params IEnumerable<PozitieTipar>[] parti) =>
        new(parti.SelectMany(x => x).ToList());

    /// <summary>
    /// Lungimea unui rand MRZ pentru format.
    /// </summary>
    public static int LungimeRandMrz(FormatZonaMrz format) =>
        format switch { FormatZonaMrz.Td1 => 30, FormatZonaMrz.Td2 => 36, _ => 44 };

    /// <summary>
    /// Alternativele de tipar ale unui element: produsul variantelor fiecarei parti (datele cu
    /// luna in litere si anii 19xx/20xx dau mai multe variante). Peste plafon se intoarce
    /// tiparul unic. null: imposibil de tipar.
    /// </summary>
    public static IReadOnlyList<TiparText>? AlternativePentruElement(ElementTiparit e, DefinitieTipAct tip)
    {
        if (e.SablonDescompus is not { } sablon)
            return null;
        // Starts from one empty variant, so the first part's options become the variants
        // themselves.
        var variante = new List<List<PozitieTipar>> { new() };

        // Cartesian product: each existing variant is extended by each option, e.g. 3 variants
        // times 2 options give 6.
        void Adauga(IReadOnlyList<IReadOnlyList<PozitieTipar>> optiuni) =>
            variante = variante.SelectMany(v => optiuni.Select(o => v.Concat(o).ToList())).ToList();

        foreach (var parte in sablon.Parti)
        {
            switch (parte)
            {
                case ParteLiterala l:
                    // Literal spaces are optional positions; other literal characters are fixed.
                    Adauga([l.Text.Select(ch => ch == ' '
                        ? new PozitieTipar(" ", true)
                        : new PozitieTipar(ch.ToString(), false)).ToList()]);
                    break;
                case ParteCamp { Format: { } format }:
                    var alternativeData = AlternativeData(format);
                    if (alternativeData is null)
                        return null;
                    Adauga(alternativeData);
                    break;
                default:
                    // Other parts are patterned alone by wrapping them in a one-part template and
                    // calling PentruElement.
                    var tipar = PentruElement(e with { SablonDescompus = new SablonValoare([parte]) }, tip);
                    if (tipar is null)
                        return null;
                    Adauga([tipar.Pozitii]);
                    break;
            }
            // Checked after each part; e.g. two "ZZ LUN AAAA" dates give 72 × 72 = 5184 variants,
            // over 512, so the single looser pattern from PentruElement is used instead.
            if (variante.Count > AlternativeMaxime)
            {
                if (PentruElement(e, tip) is not { } permisiv)
                    return null;
                return [permisiv];
            }
        }
        return variante.Select(v => new TiparText(v)).ToList();
    }

    /// <summary>
    /// Variantele de pozitii ale unui format de data (zi, luna, an, separatori); pentru luna
    /// in litere, cate o varianta pe fiecare luna. null: format necunoscut.
    /// </summary>
    private static IReadOnlyList<IReadOnlyList<PozitieTipar>>? AlternativeData(string format)
    {
        var bucati = new List<string>();
        for (var i = 0; i < format.Length;)
        {
            // AAAA is tried before AA so a four-letter year is not split into two two-digit parts.
            var bucata = new[] { "AAAA", "LUN", "MON", "ZZ", "LL", "AA" }
                .FirstOrDefault(x => string.CompareOrdinal(format, i, x, 0, x.Length) == 0);
            if (bucata is not null)
            {
                bucati.Add(bucata);
                i += bucata.Length;
            }
            else if (format[i] is ' ' or '-' or '.' or '/')
                bucati.Add(format[i++].ToString());
            else
                return null;
        }

        // With a month name the format is expanded once per month index 0–11; otherwise a single
        // pass uses -1, which no month part reads.
        var cuLuna = bucati.Contains("LUN") || bucati.Contains("MON");
        var rezultat = new List<IReadOnlyList<PozitieTipar>>();
        foreach (var luna in cuLuna ? Enumerable.Range(0, 12) : [-1])
        {
            var variante = new List<List<PozitieTipar>> { new() };
            foreach (var bucata in bucati)
            {
                IReadOnlyList<IReadOnlyList<PozitieTipar>> optiuni = bucata switch
                {
                    "ZZ" => DouaPozitii(("0", "123456789"), ("12", Cifre), ("3", "01")),
                    "LL" => DouaPozitii(("0", "123456789"), ("1", "012")),
                    "AA" => [[Pozitie(Cifre), Pozitie(Cifre)]],
                    "LUN" => [FormatData.LuniRo[luna].Select(ch => Pozitie(ch.ToString())).ToList()],
                    "MON" => [FormatData.LuniEn[luna].Select(ch => Pozitie(ch.ToString())).ToList()],
                    "AAAA" => [[Pozitie("1"), Pozitie("9"), Pozitie(Cifre), Pozitie(Cifre)],
                               [Pozitie("2"), Pozitie("0"), Pozitie(Cifre), Pozitie(Cifre)]],
                    " " => [[new PozitieTipar(" ", true)]],
                    _ => [[Pozitie(bucata)]],
                };
                // The variants grow by the same cartesian product as in AlternativePentruElement,
                // e.g. "ZZ.LL.AAAA" gives 3 × 2 × 2 = 12 variants.
                variante = variante.SelectMany(v => optiuni.Select(o => v.Concat(o).ToList())).ToList();
            }
            rezultat.AddRange(variante);
        }
        // An empty format yields a single empty variant.
        return rezultat;
    }

    /// <summary>
    /// Tiparul unic al unui element: pozitiile literale si ale campurilor (data, CNP, sex,
    /// formate din regulile tipului). null: imposibil de tipar.
    /// </summary>
    public static TiparText? PentruElement(ElementTiparit e, DefinitieTipAct tip)
    {
        if (e.SablonDescompus is not { } sablon)
            return null;
        var pozitii = new List<PozitieTipar>();
        foreach (var parte in sablon.Parti)
        {
            switch (parte)
            {
                case ParteLiterala l:
                    pozitii.AddRange(l.Text.Select(ch => ch == ' '
                        ? new PozitieTipar(" ", true)
                        : new PozitieTipar(ch.ToString(), false)));
                    break;
                case ParteCamp { Format: { } format }:
                    // Dates here use one looser pattern than AlternativeData: any digits for day,
                    // month and year, and any letters for month names.
                    if (Data(format) is not { } data)
                        return null;
                    pozitii.AddRange(data);
                    break;
                case ParteCamp { Camp: "cnp" }:
                    // The CNP field is thirteen mandatory digit positions.
                    pozitii.AddRange(Enumerable.Repeat(new PozitieTipar(Cifre, false), 13));
                    break;
                case ParteCamp { Camp: "sex" }:
                    pozitii.Add(new PozitieTipar("MF", false));
                    break;
                // Other fields are patterned only when the type's rules give them a regex that
                // DinRegex can convert.
                case ParteCamp c when tip.Reguli?.Formate.GetValueOrDefault(c.Camp) is { } regex
                                      && DinRegex(regex) is { } dinRegex:
                    pozitii.AddRange(dinRegex);
                    break;
                default:
                    return null;
            }
        }
        return new TiparText(pozitii);
    }

    /// <summary>
    /// Alfabetul caracterelor posibile ale elementului (spatiul e mereu inclus).
    /// null: fara sablon sau cu o parte necunoscuta.
    /// </summary>
    public static string? AlfabetElement(ElementTiparit e)
    {
        if (e.SablonDescompus is not { } sablon)
            return null;
        // Space is always added because literal and date spaces are optional positions.
        var caractere = new HashSet<char> { ' ' };
        foreach (var parte in sablon.Parti)
            switch (parte)
            {
                case ParteLiterala l:
                    caractere.UnionWith(l.Text);
                    break;
                case ParteCamp { Format: { } fmt }:
                    caractere.UnionWith(Cifre);
                    // Letters are added only when the format has a month-name part.
                    if (fmt.Contains("LUN") || fmt.Contains("MON"))
                        caractere.UnionWith(Litere);
                    caractere.UnionWith(fmt.Where(ch => ch is ' ' or '-' or '.' or '/'));
                    break;
                case ParteCamp { Camp: "cnp" or "numar" }:
                    caractere.UnionWith(Cifre);
                    break;
                case ParteCamp { Camp: "serie" }:
                    caractere.UnionWith(Litere);
                    break;
                case ParteCamp { Camp: "sex" }:
                    caractere.UnionWith("MF");
                    break;
                case ParteCamp { Camp: "numar_document" }:
                    caractere.UnionWith(Cifre);
                    caractere.UnionWith(Litere);
                    break;
                default:
                    return null;
            }
        // Characters are returned sorted, so the same element always yields the same alphabet
        // string.
        return new string([.. caractere.Order()]);
    }

    /// <summary>
    /// Returns null on any character that is not a known date part or one of the separators space,
    /// '-', '.', '/'.
    /// </summary>
    private static List<PozitieTipar>? Data(string format)
    {
        var r = new List<PozitieTipar>();
        for (var i = 0; i < format.Length;)
        {
            var sufix = format[i..];
            if (sufix.StartsWith("AAAA", StringComparison.Ordinal))
            {
                r.AddRange(Enumerable.Repeat(new PozitieTipar(Cifre, false), 4));
                i += 4;
            }
            else if (sufix.StartsWith("LUN", StringComparison.Ordinal) || sufix.StartsWith("MON", StringComparison.Ordinal))
            {
                // A month name is taken as exactly three letters of any kind.
                r.AddRange(Enumerable.Repeat(new PozitieTipar(Litere, false), 3));
                i += 3;
            }
            else if (sufix.StartsWith("ZZ", StringComparison.Ordinal) || sufix.StartsWith("LL", StringComparison.Ordinal)
                     || sufix.StartsWith("AA", StringComparison.Ordinal))
            {
                r.AddRange(Enumerable.Repeat(new PozitieTipar(Cifre, false), 2));
                i += 2;
            }
            else if (format[i] == ' ')
            {
                r.Add(new PozitieTipar(" ", true));
                i++;
            }
            else if (format[i] is '-' or '.' or '/')
            {
                r.Add(new PozitieTipar(format[i].ToString(), false));
                i++;
            }
            else
                return null;
        }
        return r;
    }

    /// <summary>
    /// Tipar din regex simplu de camp (ReguliTip.Formate): doar bucati [CLASA]{n} concatenate;
    /// orice altceva da null.
    /// </summary>
    internal static List<PozitieTipar>? DinRegex(string regex)
    {
        var pozitii = new List<PozitieTipar>();
        // Tracks where the last match ended, so the pieces must cover the regex contiguously from
        // its start.
        var pozitiaTraversata = 0;
        foreach (System.Text.RegularExpressions.Match bucata in Bucata().Matches(regex))
        {
            // Any text between or before pieces rejects the regex, e.g. "^[A-Z]{2}$" fails because
            // its first piece starts at index 1.
            if (bucata.Index != pozitiaTraversata)
                return null;
            var alfabet = bucata.Groups[1].Value switch
            {
                "A-Z" => Litere,
                "0-9" => Cifre,
                "A-Z0-9" or "0-9A-Z" => Cifre + Litere,
                _ => "",
            };
            if (alfabet.Length == 0)
                return null;
            // Adds n copies of a position admitting the class, e.g. "[A-Z]{2}[0-9]{6}" gives two
            // letter positions, then six digit positions.
            pozitii.AddRange(Enumerable.Repeat(new PozitieTipar(alfabet, false), int.Parse(bucata.Groups[2].Value)));
            pozitiaTraversata = bucata.Index + bucata.Length;
        }
        // Trailing text, or an empty regex producing no positions, gives null.
        return pozitiaTraversata == regex.Length && pozitii.Count > 0 ? pozitii : null;
    }

    /// <summary>
    /// Group 1 captures the bracketed class and group 2 the repeat count.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\[([A-Z0-9-]+)\]\{(\d+)\}")]
    private static partial System.Text.RegularExpressions.Regex Bucata();

    internal static IEnumerable<PozitieTipar> Repeta(string caractere, int numar, bool optionala = false) =>
        Enumerable.Repeat(new PozitieTipar(caractere, optionala), numar);

    internal static PozitieTipar Pozitie(string caractere) =>
        new(caractere, false);

    /// <summary>
    /// Each pair becomes one two-position option: the first string for the first position, the
    /// second for the next.
    /// </summary>
    internal static IReadOnlyList<IReadOnlyList<PozitieTipar>> DouaPozitii(params (string, string)[] optiuni) =>
        optiuni.Select(IReadOnlyList<PozitieTipar> (o) => [Pozitie(o.Item1), Pozitie(o.Item2)]).ToList();
}
