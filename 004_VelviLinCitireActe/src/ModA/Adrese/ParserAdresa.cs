using System.Collections.Frozen;
using System.Text;
using System.Text.RegularExpressions;
using VelviLin.CitireActe.ModA.Tipuri;

namespace VelviLin.CitireActe.ModA.Adrese;

/// <summary>
/// Tokenizeaza o adresa in componente; textul dinaintea primei etichete ajunge la <c>uat</c>;
/// etichetele se recunosc pe forma lor intreaga, lipite de valoare sau citite aproximativ.
/// </summary>
public static class ParserAdresa
{
    public const double ScorMinimCandidat = 0.6;
    public const int CandidatiMaximi = 5;

    /// Scheletul unui cuvânt: caracterele confundate la citire se aduc la aceeași literă.
    private static string Schelet(string s)
    {
        var sb = new StringBuilder(s.Length);
        // "RN" and "NN" become "M" before the per-character mapping, since a scanned "M" is often
        // read as one of these pairs. The output can be shorter than the input, so positions in a
        // skeleton do not line up with the source word.
        foreach (var c in s.Replace("RN", "M").Replace("NN", "M"))
            sb.Append(c switch
            {
                '0' or 'Q' => 'O', '!' or '1' or 'J' or 'L' or '|' => 'I', '$' or '5' => 'S',
                '8' => 'B', '7' => 'T', '2' => 'Z', '4' => 'A', '6' => 'G', 'V' => 'U', '3' => 'E',
                _ => c,
            });
        return sb.ToString();
    }

    private static (Cheie Cheie, string Forma)? EtichetaAproximativa(string cuvant)
    {
        // An exact skeleton hit wins outright. Skeletons shared by labels of different components
        // were dropped from ScheleteEtichete, so this lookup can never pick between them.
        var sk = Schelet(cuvant);
        if (ScheleteEtichete.TryGetValue(sk, out var exacta))
            return exacta;

        // Only forms of 6 or more letters take part in the edit-distance search; short forms like
        // "NR" or "BL" would match too many ordinary words. A length gap above 2 is given distance
        // 99 so that it fails the filter without computing Levenshtein.
        var candidati = FormeEtichete
            .SelectMany(f => f.Forme.Where(forma => forma.Length >= 6).Select(forma => (f.Cheie, forma)))
            .Select(x => (x.Cheie, x.forma, dist: Math.Abs(x.forma.Length - sk.Length) > 2 ? 99
                : Extragere.TextComparare.Levenshtein(Schelet(x.forma), sk)))
            .Where(x => x.dist <= (x.forma.Length >= 9 ? 2 : 1))
            .ToList();
        if (candidati.Count == 0)
            return null;
        var minim = candidati.Min(x => x.dist);
        var celeMaiApropiate = candidati.Where(x => x.dist == minim).ToList();
        // If the closest forms belong to different components, the word is ambiguous and is not
        // treated as a label.
        return celeMaiApropiate.Select(x => x.Cheie).Distinct().Count() == 1 ? (celeMaiApropiate[0].Cheie, celeMaiApropiate[0].forma) : null;
    }

    private static (string? Cod, string Restul) Judetul(string valoare)
    {
        var cuvinte = valoare.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        // n counts words. Rest(n) is the text after the first n words.
        string Rest(int n) => string.Join(' ', cuvinte[n..]);

        if (cuvinte.Length == 0)
            return (null, "");
        // A two-letter or "B" car code in first position wins over any name.
        var cod = Pliaza(cuvinte[0]).Trim('.', ',');
        if (CoduriJudete.Contains(cod))
            return (cod, Rest(1));
        // Longer name prefixes are tried first (up to 3 words), so "SATU MARE" is found before the
        // one-word "SATU". Names are compared in NumeComparabil form, which turns hyphens into
        // spaces, as in "BISTRITA NASAUD".
        for (var n = Math.Min(3, cuvinte.Length); n >= 1; n--)
        {
            var nume = NumeComparabil(string.Join(' ', cuvinte[..n]));
            var gasit = NumeJudete.FirstOrDefault(kv => kv.Value == nume).Key;
            if (gasit is not null)
                return (gasit, Rest(n));
        }
        return (null, valoare);
    }

    private static Regex Cuvant(string model)
        => new("(?<![A-Z0-9-])(?:" + model + ")(?:\\.|(?=[\\s,]|\\d|$))",
               RegexOptions.CultureInvariant);

    /// <summary>
    /// Parseaza o adresa folosita ca referinta spatiala si, cand exista catalog si judet,
    /// o rezolva in catalog. <paramref name="catalog"/> null → doar parsarea.
    /// </summary>
    public static AdresaCitita ParseazaLoc(string text, ICatalogUat? catalog = null)
    {
        var (componente, probleme, arataSatul) = Descompune(text);
        // O referinta spatiala nu poarta artera, numar sau detalii de imobil; prezenta lor
        // face adresa neconforma.
        if (componente.Keys.Any(k => k is "tip_artera" or "apartament" or "artera"
                                      or "numar" or "scara" or "bloc" or "etaj"))
            probleme.Add("ADRESA_NECONFORMA");
        if (!componente.ContainsKey("uat") && !componente.ContainsKey("localitate"))
            probleme.Add("ADRESA_INCOMPLETA");
        // Here resolution needs a county as well as a catalogue. Parseaza resolves whenever a
        // catalogue is given.
        RezolvareSiruta? rezolvare = catalog != null && componente.ContainsKey("judet")
            ? Rezolva(componente, catalog, arataSatul) : null;
        return new AdresaCitita(componente, [.. probleme.Distinct()], rezolvare);
    }

    /// <summary>
    /// Parseaza o adresa de imobil si verifica daca e completa: UAT sau localitate, judet
    /// (in afara adresei libere), numar, apartament cand exista bloc; in intravilan, artera
    /// sau localitate. Cu catalog, o si rezolva.
    /// </summary>
    public static AdresaCitita Parseaza(string text, AsezareAdresa? asezare,
        ICatalogUat? catalog = null)
    {
        var (componente, probleme, arataSatul) = Descompune(text);
        var tipUat = componente.GetValueOrDefault("tip_uat");
        // Only a municipality, a town or a sector make the address urban. Only urban addresses
        // must have a street or a locality.
        var intravilan = tipUat is "Mun." or "Oraș" || componente.ContainsKey("sector");
        // §4.1: DUPĂ PARSAREA COMPONENTELOR, nu înainte, pentru că judecata se face
        // în contextul lor, nu al textului brut.
        if (!componente.ContainsKey("uat") && !componente.ContainsKey("localitate"))
            probleme.Add("ADRESA_INCOMPLETA");
        // A missing placement counts as not free, so the county is required.
        if (asezare.GetValueOrDefault() != AsezareAdresa.Libera && !componente.ContainsKey("judet"))
            probleme.Add("ADRESA_INCOMPLETA");
        // În Municipiul București UAT e „Bucureşti” însuşi (nu „Mun. București”): absenţa tipului
        // nu înseamnă rural şi nu cere artera. Sectorul (tipic, nu obligatoriu) contează la fel.
        if (intravilan && !componente.ContainsKey("artera") && !componente.ContainsKey("localitate"))
            probleme.Add("ADRESA_INCOMPLETA");
        if (!componente.ContainsKey("numar"))
            probleme.Add("ADRESA_INCOMPLETA");
        if (componente.ContainsKey("bloc") && !componente.ContainsKey("apartament"))
            probleme.Add("ADRESA_INCOMPLETA");
        RezolvareSiruta? rezolvare = catalog is null
            ? null : Rezolva(componente, catalog, arataSatul);
        return new AdresaCitita(componente, [.. probleme.Distinct()], rezolvare);
    }

    /// Descompune textul în componente, cu problemele de formă găsite și cu faptul
    /// dacă actul arată explicit localitatea (satul).
    private static (Dictionary<string, string> Componente, List<string> Probleme, bool ArataSatul)
        Descompune(string text)
    {
        var linii = string.Join(' ', text.Split(['\n', '\r'], StringSplitOptions.RemoveEmptyEntries));
        var pliat = Pliaza(linii);
        var gasite = Etichete(linii, pliat);
        var arataSatul = gasite.Any(g => g.Cheie.Componenta == "localitate");

        var componente = new Dictionary<string, string>();
        var probleme = new List<string>();

        void Pune(string componenta, string valoare)
        {
            // A component is never overwritten. A second value only marks the address as
            // malformed.
            if (componente.ContainsKey(componenta)) { probleme.Add("ADRESA_NECONFORMA"); return; }   // componentă repetată
            componente[componenta] = valoare;
        }

        // Text before the first label is taken as the UAT. With no labels at all, the whole text
        // becomes the UAT.
        var inceput = Curata(linii[..(gasite.Count > 0 ? gasite[0].Start : linii.Length)]);
        if (inceput.Length > 0)
            Pune("uat", inceput);

        for (var i = 0; i < gasite.Count; i++)
        {
            var (start, sfarsit, cheie, _) = gasite[i];
            var valoare = Curata(linii[sfarsit..(i + 1 < gasite.Count ? gasite[i + 1].Start : linii.Length)]);

            // Two street labels in a row form one compound street name. The second label's own
            // text is kept inside the name, for example "Calea Zoologiei Bd. Mareșal Averescu".
            if (cheie.Componenta == "artera" && i > 0 && gasite[i - 1].Cheie.Componenta == "artera")   // „Calea Zoologiei Bd. Mareșal Averescu"
                componente["artera"] = Curata(componente.GetValueOrDefault("artera") + " " + linii[start..sfarsit] + " " + valoare);
            else if (cheie.Componenta == "judet")
            {
                var (cod, rest) = Judetul(valoare);
                // When no county is recognised, the first word, upper-cased, is stored as the
                // county anyway. The validation pass below then flags it if it is not a known
                // code.
                Pune("judet", cod ?? valoare.Split(' ', 2)[0].ToUpperInvariant());
                if (cod is not null && rest.Length > 0)
                    Pune("uat", rest);   // ce urmează după județ e UAT-ul
                else if (cod is null)
                {
                    var parti = valoare.Split(' ', 2);
                    if (parti is not null && parti.Length == 2)
                    {
                        Pune("uat", parti[1]);                    // primul cuvânt e județul, restul UAT-ul
                    }
                }
            }
            else
            {
                // A UAT value starting with "BUCURESTI" sets the county to B and the type to Mun.
                // It skips the generic type handling so that no second tip_uat is written.
                if (cheie.Componenta == "uat" && (Pliaza(valoare)) is var fara
                    && fara.StartsWith("BUCURESTI", StringComparison.Ordinal))
                {
                    if (componente.GetValueOrDefault("judet") != "B")
                        Pune("judet", "B");             // UAT Bucureşti = Municipiul Bucureşti
                    Pune("tip_uat", "Mun.");
                    Pune("uat", valoare);
                    continue;
                }
                if (cheie.Tip is not null)
                    Pune(cheie.Componenta switch { "uat" => "tip_uat", "localitate" => "tip_localitate",
                                                    _ => "tip_artera" }, cheie.Tip);
                if (valoare.Length == 0)
                {                                       // o arteră goală e acceptată doar dacă urmează altă etichetă de arteră
                    // An empty value is allowed only for a street label that is immediately
                    // followed by another street label, which then supplies the name.
                    if (cheie.Componenta != "artera" || i + 1 >= gasite.Count || gasite[i + 1].Cheie.Componenta != "artera")
                        probleme.Add("ADRESA_NECONFORMA");
                }
                else Pune(cheie.Componenta, valoare);
            }
        }

        // Bucureştiul fără județ: DOAR dacă valoarea UAT e exact capitala, nu „Bucureşti" ca subșir.
        if (!componente.ContainsKey("judet") && componente.GetValueOrDefault("uat") is { } uatc
            && Pliaza(uatc) == "BUCURESTI")
            componente["judet"] = "B";

        foreach (var (cheie, valoare) in componente)
        {
            var valid = cheie switch
            {
                "judet" => CoduriJudete.Contains(valoare),
                "uat" or "localitate" => NumeLocalitateBun(valoare),
                "artera" => NumeArteraBun(valoare),
                _ => !Forme.TryGetValue(cheie, out var f) || f.IsMatch(valoare),
            };
            if (!valid)
                probleme.Add("ADRESA_NECONFORMA");
        }
        return (componente, probleme, arataSatul);
    }

    /// Găsește etichetele din text, fără suprapuneri, ordonate după poziție; o etichetă
    /// aproximativă urmată de o valoare neplauzibilă se renunță.
    private static List<Potrivire> Etichete(string original, string pliat)
    {
        var gasite = new List<Potrivire>();
        bool Libera(int start, int sfarsit)
            => !gasite.Any(g => start < g.Sfarsit && g.Start < sfarsit);

        // The three passes run in a fixed order: exact labels, then glued labels, then approximate
        // ones. Libera rejects any span that overlaps one already taken, so an earlier pass always
        // wins a contested stretch of text.
        foreach (var (regex, cheie) in Chei)
            foreach (Match m in regex.Matches(pliat))
                if (Libera(m.Index, m.Index + m.Length))
                    gasite.Add(new Potrivire(m.Index, m.Index + m.Length, cheie));

        // forma lipită: eticheta lipită de valoarea care o urmează („SatBerzești”, „nr12”).
        foreach (Match m in EtichetaLipita.Matches(original))
            if (Libera(m.Index, m.Index + m.Length))
                if (FormeEtichete.FirstOrDefault(f
                        => f.Forme.Contains(Pliaza(m.Value))).Cheie is { } cheie)
                    gasite.Add(new Potrivire(m.Index, m.Index + m.Length, cheie, true));

        // Forma de etichetă citită greșit (COMVNA pentru „Comuna”): se aplică la cuvântul
        // întreg; pe cuvânt, nu pe schelet, ca să nu prindă subșiri ale unor valori.
        foreach (Match m in Regex.Matches(pliat, @"[A-Z0-9$|!]+"))
        {
            var (start, sfarsit) = (m.Index, m.Index + m.Length);
            if (!Libera(start, sfarsit) || m.Length < 2)
                continue;
            if (!m.Value.Any(char.IsAsciiLetterUpper))   // fără nicio literă nu e etichetă
                continue;
            // A word right after a hyphen is part of a compound name, as in "Cluj-Napoca", not a
            // label.
            if (start > 0 && pliat[start - 1] == '-')
                continue;
            var aprox = EtichetaAproximativa(m.Value);
            if (aprox is null)
                continue;
            var urmator = sfarsit < pliat.Length ? pliat[sfarsit] : ' ';
            // Short approximate labels (4 letters or fewer, except "SAT") need a dot or a digit
            // right after them. Without this, common short words would be taken as labels. Longer
            // labels only need a separator or a digit.
            var scurta = aprox.Value.Forma.Length <= 4 && aprox.Value.Forma != "SAT";
            var respinsa = scurta
                ? urmator != '.' && !char.IsAsciiDigit(urmator)
                : urmator is not (' ' or ',' or '.') && !char.IsAsciiDigit(urmator);
            if (!respinsa)
                gasite.Add(new Potrivire(start, urmator == '.' ? sfarsit + 1 : sfarsit, aprox.Value.Cheie, true));
        }

        gasite = gasite.OrderBy(g => g.Start).ToList();
        // Substantiv canonic + formă scurtă plasată chiar lângă el: nu se repetă eticheta („Oraș. ORAS GHEZORGHENI").
        for (var i = 1; i < gasite.Count; i++)
        {
            var cheie = gasite[i - 1].Cheie;
            // A typed label directly followed, with only spaces, commas or dots in between, by
            // another place, street or sector label repeats itself, as in "Oraș. ORAS X". The
            // second match is dropped. Number, block, stair and floor labels are kept because they
            // normally follow a street.
            if (cheie is not null && cheie.Componenta is "uat" or "localitate" or "artera"
                    && cheie.Tip is not null   // substantiv canonic, nu o formă izolată gen NR/BL (sub Artera, cu Tip=null)
                && pliat[gasite[i - 1].Sfarsit..gasite[i].Start].All(ch => ch is ' ' or ',' or '.')
                && gasite[i].Cheie.Componenta is "artera" or "localitate" or "uat" or "sector")   // nu numar/bloc/scara/etaj, care urmează firesc unei artere
                gasite.RemoveAt(i--);
        }

        bool schimbat;
        // Dropping an approximate label extends the value of the label before it, so plausibility
        // is checked again from the start after each removal until nothing changes.
        do
        {
            schimbat = false;
            for (var i = 0; i < gasite.Count; i++)
                if (gasite[i].Aproximativa)
                {
                    var cheie = gasite[i].Cheie.Componenta;
                    var valoare = Curata(original[gasite[i].Sfarsit..(i + 1 < gasite.Count ? gasite[i + 1].Start : original.Length)]);
                    // An approximate label is kept only if the text that follows looks like a
                    // value of its component. This stops a stray word that resembles "NR" from
                    // splitting a name.
                    if (!ValoarePlauzibila(cheie, valoare))
                    {
                        gasite.RemoveAt(i);
                        schimbat = true;
                        break;
                    }
                }
        }
        while (schimbat);

        return gasite;
    }

    /// Dacă valoarea care urmează unei etichete aproximative se potrivește componentei.
    private static bool ValoarePlauzibila(string componenta, string valoare)
    {
        if (valoare.Length == 0)
            return false;
        // For short components only the first word is matched against the pattern, because the
        // rest may belong to text that is not labelled.
        var prima = valoare.Split(' ', 2)[0];
        return componenta switch
        {
            "judet" => Judetul(valoare).Cod is not null,
            "uat" or "localitate" => NumeLocalitateBun(valoare),
            "artera" => NumeArteraBun(valoare),
            _ => Forme.TryGetValue(componenta, out var f) && f.IsMatch(prima),
        };
    }

    /// Acoperă „Pata Rât”, „Cluj-Napoca”, „Țicăr”, „București-Giurgiu”.
    /// Un cuvânt numai din cifre e acceptat doar pe primul loc; celelalte au doar litere, apostrof, cratimă și punct.
    private static bool NumeLocalitateBun(string nume)
    {
        var cuvinte = nume.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < cuvinte.Length; i++)
        {
            var c = cuvinte[i].Trim('.', ',', '-');
            if (c.Length == 0)
                continue;
            // A word made only of digits is allowed only in first position. For example, "1 Mai"
            // is accepted and "Sat 2" is not.
            if (c.All(char.IsAsciiDigit) ? i > 0
                                         : !c.All(ch => char.IsLetter(ch) || ch is '\'' or '-' or '.'))
                return false;
        }
        // A name must contain at least one letter, so a value of only digits or punctuation fails.
        return cuvinte.Any(c => c.Any(char.IsLetter));
    }

    /// Numele arterei: cel puțin o literă; fiecare cuvânt e număr sau are doar litere, apostrof, cratimă și punct.
    private static bool NumeArteraBun(string nume)
    {
        var cuvinte = nume.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim('.', ',', '-')).Where(c => c.Length > 0).ToList();
        return cuvinte.Any(c => c.Any(char.IsLetter))
               && cuvinte.All(c => c.All(char.IsAsciiDigit)
                               || c.All(ch => char.IsLetter(ch) || ch is '\'' or '-' or '.'));
    }

    /// Normalizează spațiile și virgulele și taie punctele, spațiile și cratimele de la capete.
    private static string Curata(string s)
        => string.Join(' ', s.Split([' ', ','], StringSplitOptions.RemoveEmptyEntries)).Trim('.', ' ', '-');

    /// Trece textul la majuscule și pliază diacriticele: Ă/Â → A, Î → I, Ș/Ş → S, Ț/Ţ → T.
    internal static string Pliaza(string s)
    {
        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
            sb.Append(char.ToUpperInvariant(c) switch
            {
                'Â' or 'Ă' => 'A', 'Î' => 'I', 'Ş' or 'Ș' => 'S', 'Ţ' or 'Ț' => 'T',
                { } x => x,
            });
        return sb.ToString();
    }

    /// Forma de comparare a unui nume: î din interiorul cuvântului devine â, diacriticele se pliază,
    /// cratimele și punctele devin spații, iar prefixul de tip (Mun., Com., Sat...) se taie.
    public static string NumeComparabil(string nume)
    {
        var sb = new StringBuilder(nume);
        // An "î" between two letters is spelled "â" first, so "Tîrgu" and "Târgu" both fold to
        // "TARGU".
        for (var i = 1; i < sb.Length - 1; i++)
            if (sb[i] is 'Î' or 'î' && char.IsLetter(sb[i - 1]) && char.IsLetter(sb[i + 1]))
                sb[i] = 'â';
        var s = Pliaza(sb.ToString()).Replace('-', ' ').Replace('.', ' ')
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var cheie = string.Join(' ', s);
        // Only the first matching prefix is cut, so longer prefixes are listed before their
        // shorter forms.
        foreach (var p in Prefixe)
        {
            // Dots in the prefix are removed and a space is added, because the key already has
            // dots turned into spaces. For example, "Mun. Cluj-Napoca" becomes "CLUJ NAPOCA".
            var fara = p.Replace(".", "").Trim() + " ";
            if (cheie.StartsWith(fara, StringComparison.Ordinal))
                return cheie[fara.Length..];
        }
        return cheie;
    }

    private static RezolvareSiruta Rezolva(Dictionary<string, string> componente, ICatalogUat catalog,
        bool satPeAct)
    {
        var judet = componente.GetValueOrDefault("judet");
        var j = judet is null ? null : catalog.Judete.FirstOrDefault(
            x => string.Equals(x.Cod, judet, StringComparison.OrdinalIgnoreCase));
        if (j is null)
            return new RezolvareSiruta(null, null, null, [], [], "UAT_NEREZOLVAT");   // fara judecata: lipsa judetului e alta problema

        var uaturi = catalog.Uaturi(j.Id);
        UatCatalog? u;
        IReadOnlyList<CandidatSiruta> candUat;
        string? problemaUat;
        // In Bucharest the UAT is the sector. A catalogue name matches if it is "SECTORUL n" or
        // ends with " SECTORUL n".
        if (j.Cod == "B" && componente.GetValueOrDefault("sector") is { } sector)
        {
            var dinSector = uaturi.Where(x => { var n = NumeComparabil(x.Nume);
                return n == "SECTORUL " + sector || n.EndsWith(" SECTORUL " + sector, StringComparison.Ordinal); }).ToList();
            u = dinSector.Count == 1 ? dinSector[0] : null;   // în București UAT-ul e sectorul
            candUat = [.. dinSector.Select(x => new CandidatSiruta(x.Id, x.Nume, x.Siruta, 1.0))];
            problemaUat = dinSector.Count == 1 ? null : dinSector.Count > 1 ? "UAT_AMBIGUU" : "UAT_NEREZOLVAT";
        }
        else if (componente.GetValueOrDefault("uat") is { } uatNume)
            (u, candUat, problemaUat) = Alege(uaturi, x => x.Nume, x => (x.Id, x.Siruta), uatNume);
        else
            return new RezolvareSiruta(j, null, null, [], [], "UAT_NEREZOLVAT");

        if (u is null)
            return new RezolvareSiruta(j, null, null, candUat, [], problemaUat);

        var localitati = catalog.Localitati(u.Id);
        // Without an explicit locality, the UAT's name is used as the locality. This is only done
        // when the document does not show a village; if it does, a missing locality is left
        // unresolved.
        var numeLoc = componente.GetValueOrDefault("localitate")
                      ?? (satPeAct ? null : u.Nume);   // fără localitate explicită, localitatea poartă numele UAT-ului, dacă actul nu arată satul
        if (numeLoc is null)
            return new RezolvareSiruta(j, u, null, candUat, [], "UAT_NEREZOLVAT");
        var (loc, candLoc, problemaLoc) = Alege(localitati, x => x.Nume, x => (x.Id, x.Siruta), numeLoc);
        // In Bucharest with no locality given, a failed lookup by sector name is retried with the
        // locality "BUCURESTI".
        if (loc is null && j.Cod == "B" && !componente.ContainsKey("localitate"))
            (loc, candLoc, problemaLoc) = Alege(localitati, x => x.Nume, x => (x.Id, x.Siruta), "BUCURESTI");
        return new RezolvareSiruta(j, u, loc, candUat, candLoc,
            loc is null && (componente.ContainsKey("localitate") || satPeAct) ? problemaLoc : null);
    }

    public static (LocalitateCatalog? Localitate, IReadOnlyList<CandidatSiruta> Candidati)
        LocalitateInUat(ICatalogUat catalog, string idUat, string numeLocalitate)
    {
        var (loc, cand, _) = Alege(catalog.Localitati(idUat), x => x.Nume,
            x => (x.Id, x.Siruta), numeLocalitate);
        return (loc, cand);
    }

    private static (T? Rezolvat, IReadOnlyList<CandidatSiruta>, string? Problema) Alege<T>(
        IReadOnlyList<T> lista, Func<T, string> nume, Func<T, (string Id, string Siruta)> id,
        string cautat) where T : class
    {
        var cheie = NumeComparabil(cautat);
        // Only exact matches of the comparable form resolve a name. Similarity candidates are
        // always returned, but only as suggestions.
        var exacte = lista.Where(x => NumeComparabil(nume(x)) == cheie).ToList();
        // Candidates need a score of at least ScorMinimCandidat (0.6) and are capped at
        // CandidatiMaximi (5). Scores are rounded to 3 decimals.
        var candidati = lista.Select(x => (x, s: Extragere.TextComparare.Similaritate(NumeComparabil(nume(x)), cheie)))
            .Where(x => x.s >= ScorMinimCandidat)
            .OrderByDescending(x => x.s).Take(CandidatiMaximi)
            .Select(x => new CandidatSiruta(id(x.x).Id, nume(x.x), id(x.x).Siruta, Math.Round(x.s, 3)))
            .ToList();
        // The UAT_ codes are also used when choosing localities.
        return exacte.Count switch
        {
            1 => (exacte[0], candidati, null),
            > 1 => (null, candidati, "UAT_AMBIGUU"),
            _ => (null, candidati, "UAT_NEREZOLVAT"),
        };
    }

    /// Etichetele recunoscute pe textul pliat, ca și cuvânt întreg urmat de punct, spațiu,
    /// virgulă, cifră sau sfârșitul textului.
    private static readonly (Regex Regex, Cheie Cheie)[] Chei =
    [
        (Cuvant("JUD(?:ET(?:UL)?)?"), new("judet", null)),
        (Cuvant("MUN(?:ICIPIUL)?"), new("uat", "Mun.")),
        (Cuvant("OR(?:AS(?:UL)?|S)?"), new("uat", "Oraș")),
        (Cuvant("COM(?:UNA)?"), new("uat", "Com.")),
        (Cuvant("SAT(?:UL)?"), new("localitate", "Sat")),
        (Cuvant("LOC(?:ALITATEA)?"), new("localitate", "Loc.")),
        // „Sec(tor)” doar urmat de o cifră 1–6, cu sau fără punct ori spațiu între ele
        // („Sec 1”, „Sect.2”).
        (new Regex(@"(?<![A-Z0-9-])SEC(?:T(?:OR(?:UL)?)?)?(?:\.\s*|\s+)?(?=[1-6](?![0-9]))",
                   RegexOptions.CultureInvariant), new("sector", null)),
        (Cuvant("STR(?:ADA)?"), new("artera", "Str.")),
        (Cuvant("BD|B-DUL|BULEVARDUL"), new("artera", "Bd.")),
        (Cuvant("CALEA"), new("artera", "Calea")),
        (Cuvant("AL(?:EEA)?"), new("artera", "Aleea")),
        (Cuvant("SOS(?:EAUA)?"), new("artera", "Șos.")),
        (Cuvant("PIATA|P-TA"), new("artera", "Piața")),
        (Cuvant("INTR(?:AREA)?"), new("artera", "Intr.")),
        (Cuvant("SPL(?:AIUL)?"), new("artera", "Splaiul")),
        (Cuvant("DRUMUL"), new("artera", "Drumul")),
        (Cuvant("FUNDATURA|FDT"), new("artera", "Fundătura")),
        (Cuvant("FUNDACUL"), new("artera", "Fundacul")),
        (Cuvant("PREL(?:UNGIREA)?"), new("artera", "Prelungirea")),
        (Cuvant("PASAJUL"), new("artera", "Pasajul")),
        (Cuvant("STRADELA"), new("artera", "Stradela")),
        (Cuvant("NR|NUMAR(?:UL)?"), new("numar", null)),
        (Cuvant("BL(?:OC(?:UL)?)?"), new("bloc", null)),
        (Cuvant("SC(?:ARA)?"), new("scara", null)),
        (Cuvant("ET(?:AJ(?:UL)?)?"), new("etaj", null)),
        (Cuvant("AP(?:ARTAMENT(?:UL)?|T)?"), new("apartament", null)),
    ];

    /// Formele etichetelor, folosite la recunoașterea aproximativă și a formelor lipite.
    private static readonly (Cheie Cheie, string[] Forme)[] FormeEtichete =
    [
        (new("judet", null), ["JUD", "JUDET", "JUDETUL"]),
        (new("uat", "Mun."), ["MUN", "MUNICIPIUL"]),
        (new("uat", "Oraș"), ["ORAS", "ORASUL"]),
        (new("uat", "Com."), ["COM", "COMUNA"]),
        (new("localitate", "Sat"), ["SAT", "SATUL"]),
        (new("localitate", "Loc."), ["LOC", "LOCALITATEA"]),
        (new("sector", null), ["SEC", "SECT", "SECTOR", "SECTORUL"]),
        (new("artera", "Str."), ["STR", "STRADA"]),
        (new("artera", "Bd."), ["BD", "BDUL", "BULEVARDUL"]),
        (new("artera", "Calea"), ["CALEA"]),
        (new("artera", "Aleea"), ["ALEEA"]),
        (new("artera", "Șos."), ["SOS", "SOSEAUA"]),
        (new("artera", "Piața"), ["PIATA"]),
        (new("artera", "Intr."), ["INTR", "INTRAREA"]),
        (new("artera", "Splaiul"), ["SPL", "SPLAIUL"]),
        (new("artera", "Drumul"), ["DRUMUL"]),
        (new("artera", "Fundătura"), ["FDT", "FUNDATURA"]),
        (new("artera", "Fundacul"), ["FUNDACUL"]),
        (new("artera", "Prelungirea"), ["PREL", "PRELUNGIREA"]),
        (new("artera", "Pasajul"), ["PASAJUL"]),
        (new("artera", "Stradela"), ["STRADELA"]),
        (new("numar", null), ["NR", "NUMAR", "NUMARUL"]),
        (new("bloc", null), ["BL", "BLOC", "BLOCUL"]),
        (new("scara", null), ["SC", "SCARA"]),
        (new("etaj", null), ["ET", "ETAJ", "ETAJUL"]),
        (new("apartament", null), ["AP", "APT", "APARTAMENT", "APARTAMENTUL"]),
    ];

    /// <summary>
    /// Groups whose skeleton belongs to more than one component are removed, so a misread skeleton
    /// never resolves to an arbitrary label.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (Cheie Cheie, string Forma)> ScheleteEtichete
        = FormeEtichete.SelectMany(f => f.Forme.Select(forma => (schelet: Schelet(forma), f.Cheie, forma)))
            .GroupBy(x => x.schelet).Where(g => g.Select(x => x.Cheie).Distinct().Count() == 1)
            .ToDictionary(g => g.Key, g => (g.First().Cheie, g.First().forma));

    /// Eticheta lipită de valoare: „SatBerzești”, „nr12”.
    private static readonly Regex EtichetaLipita = new(
        @"(?<![\p{L}\d-])(?<e>Jud|Judet|Județul|Judetul|Mun|Oraș|Oras|Com|Comuna|Sat|Satul|Str|Strada|Bd|Calea|Aleea|Intr|Spl|Prel|Șos|Sos)(?=\p{Lu}\p{Ll})|(?<![\p{L}\d-])(?<e>nr|bl|sc|et|ap)(?=\p{Lu}|\d)",
        RegexOptions.CultureInvariant);

    /// Denumirile pliate ale județelor, după codul auto.
    public static readonly IReadOnlyDictionary<string, string> NumeJudete =
        new Dictionary<string, string>
        {
            ["AB"] = "ALBA", ["AR"] = "ARAD", ["AG"] = "ARGES", ["BC"] = "BACAU", ["BH"] = "BIHOR",
            ["BN"] = "BISTRITA NASAUD", ["BT"] = "BOTOSANI", ["BV"] = "BRASOV", ["BR"] = "BRAILA",
            ["BZ"] = "BUZAU", ["CS"] = "CARAS SEVERIN", ["CJ"] = "CLUJ", ["CT"] = "CONSTANTA",
            ["CV"] = "COVASNA", ["DB"] = "DAMBOVITA", ["DJ"] = "DOLJ", ["GL"] = "GALATI",
            ["GJ"] = "GORJ", ["HR"] = "HARGHITA", ["HD"] = "HUNEDOARA", ["IL"] = "IALOMITA",
            ["IS"] = "IASI", ["IF"] = "ILFOV", ["MM"] = "MARAMURES", ["MH"] = "MEHEDINTI",
            ["MS"] = "MURES", ["NT"] = "NEAMT", ["OT"] = "OLT", ["PH"] = "PRAHOVA",
            ["SM"] = "SATU MARE", ["SJ"] = "SALAJ", ["SB"] = "SIBIU", ["SV"] = "SUCEAVA",
            ["TR"] = "TELEORMAN", ["TM"] = "TIMIS", ["TL"] = "TULCEA", ["VS"] = "VASLUI",
            ["VL"] = "VALCEA", ["VN"] = "VRANCEA", ["CL"] = "CALARASI", ["GR"] = "GIURGIU",
            ["B"] = "BUCURESTI",
        };

    /// Codurile auto ale județelor.
    public static readonly IReadOnlySet<string> CoduriJudete =
        new HashSet<string>(NumeJudete.Keys);

    /// Formele admise ale componentelor scurte.
    private static readonly IReadOnlyDictionary<string, Regex> Forme =
        new Dictionary<string, Regex>
        {
            ["judet"] = new("^[A-Z]{1,2}$"),
            ["sector"] = new(@"^[1-6]$"),
            ["numar"] = new(@"^(?:\d{1,4}[A-Z]?(?:BIS)?(?:[-/]\d{1,4}[A-Z]?)?|FN|F\.N\.|S/N)$",
                            RegexOptions.IgnoreCase),
            ["bloc"] = new(@"^[A-Z0-9]{1,5}(?:[-/][A-Z0-9]{1,4})?$", RegexOptions.IgnoreCase),
            ["scara"] = new(@"^[A-Z0-9]{1,3}$", RegexOptions.IgnoreCase),
            ["etaj"] = new(@"^(?:\d{1,2}|P|PARTER|D|M|S|-1)$", RegexOptions.IgnoreCase),
            ["apartament"] = new(@"^\d{1,4}[A-Z]?$", RegexOptions.IgnoreCase),
        };

    /// Tipurile de arteră recunoscute, în ordinea etichetelor.
    public static IReadOnlyList<string> TipuriArtera { get; } =
        [.. Chei.Where(c => c.Cheie.Componenta == "artera").Select(c => c.Cheie.Tip!).Distinct()];

    private static readonly string[] Prefixe =
        ["MUNICIPIUL ", "MUN. ", "MUN ", "ORASUL ", "ORAS ", "OR. ", "COMUNA ", "COM. ",
         "SATUL ", "SAT "];

    /// Componenta la care trimite o etichetă și tipul pe care îl aduce.
    private sealed record Cheie(string Componenta, string? Tip);

    private sealed record Potrivire(int Start, int Sfarsit, Cheie Cheie,
        bool Aproximativa = false);
}
