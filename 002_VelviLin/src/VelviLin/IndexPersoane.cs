using System.Linq;
using System.Text;

namespace VelviLin
{
    /// <summary>
    /// Index al persoanelor din preset (<c>Person</c>), pentru editorul din Protocol.
    /// <para/>Se construieste o singura data si se tine in memorie.
    /// </summary>
    public sealed class IndexPersoane
    {
        public static IndexPersoane? Curent
        {
            // Built on first read and cached. While the document manager is not initialized, null
            // comes back and is not stored, so a later read tries to build it again.
            get => _curent ?? (_curent = Construieste());
            set => _curent = value;
        }
        static IndexPersoane? _curent;

        static IndexPersoane? Construieste()
        {
            if (!DocumentManager.CGDocManager.IsInitialized)
                return null;
            return new IndexPersoane(DocumentManager.CGDocManager.Instance.PresetReader?.persoaneLista);
        }

        // ---------------------------------------------------------------------------

        readonly Dictionary<string, string> _numeDupaCnp = new(StringComparer.Ordinal);

        readonly List<(string Cnp, string Nume, string[] Cuvinte)> _persoane = new();

        public IndexPersoane(IReadOnlyDictionary<string, DxfClasses.Person>? persoane)
        {
            if (persoane == null)
                return;

            foreach (var (cnp, p) in persoane)
            {
                string nume = NumeComplet(p, cnp);

                // If a key appears twice, the dictionary keeps the last name while the list keeps
                // every entry.
                _numeDupaCnp[cnp] = nume;
                _persoane.Add((cnp, nume, Normalizeaza(nume).Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }

            // Ordinal sort by name, so the number search and Take(maxim) return the first names
            // alphabetically, not in dictionary order.
            _persoane.Sort((a, b) => string.CompareOrdinal(a.Nume, b.Nume));
        }

        /// <summary>
        /// Numele intreg: „&lt;Nume&gt; &lt;Prenume&gt;"; cheia, daca numele lipseste.
        /// </summary>
        static string NumeComplet(DxfClasses.Person p, string fallback)
        {
            // With both parts empty, the key is used as the name, so a person is never listed with
            // an empty name.
            string nume = (p.LastName + " " + p.FirstName).Trim();
            return nume.Length > 0 ? nume : fallback;
        }

        /// <summary>Numele unei persoane dupa CNP — null daca nu e in preset.</summary>
        public string? Nume(string cnp) => _numeDupaCnp.TryGetValue(cnp, out var nume) ? nume : null;

        public bool Contine(string cnp) => _numeDupaCnp.ContainsKey(cnp);

        public int Numar => _persoane.Count;

        // ---------------------------------------------------------------------------

        /// <summary>Persoana aleasa din sugestii, gata de pus in caseta „Persoana".</summary>
        public sealed record Sugestie(string Cnp, string Nume)
        {
            /// <summary>Data nasterii (din CNP); pentru codurile scurte, eticheta de firma.</summary>
            public string Detaliu
            {
                get
                {
                    if (DataNasterii(Cnp) is { } data)
                        return "n. " + data.ToString("dd.MM.yyyy");
                    // With no readable birth date, a code of 2 to 10 characters is labelled as a
                    // company, matching the CIF length rule in ProblemaCod.
                    return Cnp.Length is >= 2 and <= 10 ? "firma" : string.Empty;
                }
            }
        }

        /// <summary>
        /// Sugestiile pentru textul scris — maximum <paramref name="maxim"/>.
        /// <para/>Dintr-un CNP incomplet (>= 3 cifre), persoanele al caror CNP incepe cu el;
        /// altfel, dupa nume: fiecare cuvant cautat trebuie sa inceapa un cuvant din nume,
        /// in orice ordine, diacritice ignorate. Intai vin cele al caror prim cuvant incepe
        /// cu primul cuvant cautat.
        /// </summary>
        public IReadOnlyList<Sugestie> Cauta(string? text, int maxim = 8)
        {
            var cautat = (text ?? string.Empty).Trim();
            if (cautat.Length < 2)
                return Array.Empty<Sugestie>();

            // An all-digit text is taken as a partial CNP, matched as a prefix and never as a
            // name.
            if (cautat.All(char.IsDigit))
            {
                // One or two digits are too few to narrow the search and return nothing instead of
                // many matches.
                if (cautat.Length < 3)
                    return Array.Empty<Sugestie>();

                return _persoane
                    .Where(p => p.Cnp.StartsWith(cautat, StringComparison.Ordinal))
                    .Take(maxim)
                    .Select(p => new Sugestie(p.Cnp, p.Nume))
                    .ToList();
            }

            var cuvinte = Normalizeaza(cautat).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (cuvinte.Length == 0)
                return Array.Empty<Sugestie>();

            // A person matches only if every searched word starts some word of the name, in any
            // order. Example: "ion pop" finds "POPESCU ION".
            return _persoane
                .Where(p => cuvinte.All(c => p.Cuvinte.Any(w => w.StartsWith(c, StringComparison.Ordinal))))
                .OrderBy(p => p.Cuvinte.Length > 0 && p.Cuvinte[0].StartsWith(cuvinte[0], StringComparison.Ordinal) ? 0 : 1)
                .Take(maxim)
                .Select(p => new Sugestie(p.Cnp, p.Nume))
                .ToList();
        }

        /// <summary>
        /// Persoanele al caror nume are exact aceleasi cuvinte ca numele dat, in orice ordine.
        /// </summary>
        public IReadOnlyList<Sugestie> CuNumele(string? nume)
        {
            var cautat = Sorteaza(Normalizeaza(nume).Split(' ', StringSplitOptions.RemoveEmptyEntries));
            if (cautat.Length == 0)
                return Array.Empty<Sugestie>();

            return _persoane
                .Where(p => Sorteaza(p.Cuvinte) == cautat)
                .Select(p => new Sugestie(p.Cnp, p.Nume))
                .ToList();
        }

        static string Sorteaza(IEnumerable<string> cuvinte) =>
            string.Join(' ', cuvinte.Order(StringComparer.Ordinal));

        // ---------------------------------------------------------------------------

        /// <summary>
        /// Data nasterii din primele 7 cifre ale CNP-ului — sau null daca CNP-ul nu are
        /// 13 cifre ori luna/ziua nu sunt plauzibile.
        /// <para/>Prefixul: 1/2 dupa 1900, 3/4 dupa 1800, 5/6 dupa 2000; 7/8 dupa 1900,
        /// mutat cu un secol mai tarziu daca anul ar fi cu cel putin 100 de ani in urma.
        /// </summary>
        public static DateOnly? DataNasterii(string? cnp)
        {
            // Only ASCII digits are accepted; char.IsDigit would also let through other Unicode
            // digits, which int.Parse with the invariant culture cannot read.
            if (cnp is not { Length: 13 } || !cnp.All(char.IsAsciiDigit))
                return null;

            int secol = cnp[0] switch { '1' or '2' or '7' or '8' => 1900,
                                        '3' or '4' => 1800,
                                        '5' or '6' => 2000,
                                        _ => 0 };
            if (secol == 0)
                return null;

            int an = secol + int.Parse(cnp.AsSpan(1, 2), System.Globalization.CultureInfo.InvariantCulture);
            // Prefixes 7 and 8 start from 1900 and move up a century once that year is at least
            // 100 years back: with the current year 2025, "7" followed by "20" gives 1920, which
            // becomes 2020; "7" followed by "30" gives 1930, which stays.
            if (cnp[0] is '7' or '8' && an + 100 <= DateTime.Today.Year)
                an += 100;

            int luna = int.Parse(cnp.AsSpan(3, 2), System.Globalization.CultureInfo.InvariantCulture);
            int zi = int.Parse(cnp.AsSpan(5, 2), System.Globalization.CultureInfo.InvariantCulture);

            // DaysInMonth checks the day against the real month length, leap years included, so a
            // day 29 in February is accepted only in a leap year.
            if (luna is < 1 or > 12 || zi < 1 || zi > DateTime.DaysInMonth(an, luna))
                return null;

            return new DateOnly(an, luna, zi);
        }

        /// <summary>
        /// Motivul pentru care un cod (CNP sau CIF) nu trece de verificare — sau null daca
        /// trece ori daca textul nu e un cod.
        /// </summary>
        public static string? ProblemaCod(string? text)
        {
            var s = (text ?? string.Empty).Trim().Trim('"', '„').Trim();
            var fallback = s.StartsWith(baa.cal.Fu(), StringComparison.OrdinalIgnoreCase);
            // After the two-character prefix, only the rest must be digits; any text that is not a
            // code returns null, not a problem.
            var digits = (fallback ? s[2..] : s).Trim();
            if (digits.Length == 0 || !digits.All(char.IsAsciiDigit))
                return null;

            if (s == baa.cal.Gy() || RuleEngine.RuleHelpers.IsPlaceholderIdCode(s))
                return null;

            // Thirteen digits without the prefix are checked as a CNP, date first, then county,
            // then checksum, and only the first failure is reported.
            if (!fallback && digits.Length == 13)
            {
                if (!RuleEngine.RuleHelpers.CnpBirthDateIsValid(digits))
                    return $"codul {digits} nu e trecut de veridicitate (data nasterii)";
                if (!RuleEngine.RuleHelpers.CnpCountyIsValid(digits))
                    return $"codul {digits} nu e trecut de veridicitate (judetul {digits[7..9]} nu exista)";
                if (!RuleEngine.RuleHelpers.CnpChecksumIsValid(digits))
                    return $"codul {digits} nu e trecut de veridicitate (CIF invalid)";
                return null;
            }

            // Intre 2 si 10 cifre codul e CIF.
            var putini = digits.Length is >= 2 and <= 10;
            if (putini)
                return RuleEngine.RuleHelpers.IsCuiValid(digits)
                    ? null
                    : $"codul {s} nu e trecut de veridicitate (CIF invalid)";
            return fallback
                ? baa.cal.sm() + s + baa.cal.sn()
                : $"{digits}{baa.cal.df()}{digits.Length}{baa.cal.sN()}";
        }

        /// <summary>
        /// Problemele codurilor persoanelor din textul unui act — cate un text per problema.
        /// </summary>
        public static IEnumerable<string> ProblemeCoduri(string persoane)
        {
            if (!string.IsNullOrWhiteSpace(persoane))

                foreach (var text in PresetManager.ActDosar.ImpartePersoane(persoane))
                {
                    var p = PresetManager.ActDosar.CitesteSemne(FaraAcolade(text)).Text;
                    // Texts in ⟦⟧ refer to columns, not codes, so they are not checked.
                    if (!p.StartsWith('⟦') && ProblemaCod(p) is { } problema)
                        yield return problema;
                }
        }

        /// <summary>
        /// Problemele semnelor si codurilor persoanelor din textul unui act — cate un text
        /// per problema.
        /// </summary>
        public static IEnumerable<string> ProblemeSemne(string persoane)
        {
            if (string.IsNullOrWhiteSpace(persoane))
                yield break;

            foreach (var text in PresetManager.ActDosar.ImpartePersoane(persoane))
            {
                var p = PresetManager.ActDosar.CitesteSemne(
                    FaraAcolade(text).Replace('\u201C', '"').Replace('\u201D', '"'));
                if (!p.AreSemne && p.Problema == null)
                    continue;

                var scris = p.Text.Trim('"', '„');
                var eticheta = scris.Length > 0 ? scris : text.Trim();

                if (p.Problema != null)
                    yield return eticheta + baa.cal.df() + p.Problema;

                // A text counts as a bare code when it is all digits, or the prefix followed by
                // digits.
                bool doarCod = scris.Length > 0
                    && (scris.All(char.IsAsciiDigit)
                        || scris.StartsWith(baa.cal.Fu(), StringComparison.OrdinalIgnoreCase)
                           && scris[2..].Trim().All(char.IsAsciiDigit));
                bool stampila = scris == baa.cal.Gy() || scris == baa.cal.FJ();

                if (p.Cnp is { } cnp)
                {
                    // A CNP in the markings is first checked against what was written: missing or
                    // bare-code text, a single word, a wrong length or a placeholder are each
                    // reported before the code itself is validated.
                    if (scris.Length == 0 || doarCod || scris.StartsWith('⟦'))
                        yield return eticheta + baa.cal.axX() + cnp + baa.cal.axx();
                    else if (scris.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length < 2)
                        yield return eticheta + baa.cal.axY();
                    else if (cnp.Length != 13 || RuleEngine.RuleHelpers.IsPlaceholderIdCode(cnp))
                        yield return eticheta + baa.cal.axX() + cnp + baa.cal.axy();
                    else if (ProblemaCod(cnp) is { } problema)
                        yield return eticheta + baa.cal.df() + problema;
                }

                if (p.Decedata)
                {
                    if (scris.Length == 0)
                        yield return baa.cal.axZ();
                    else if (stampila)
                        yield return baa.cal.axz();
                    else if (doarCod && scris.Length != 13)
                        yield return eticheta + baa.cal.aYA();
                }
            }
        }

        // ---------------------------------------------------------------------------

        /// <summary>Persoanele din textul unui act, cu numele de afisat: din index (dupa text
        /// sau dupa CNP) ori din textul scris.</summary>
        public static IEnumerable<PersoanaDinAct> Rezolva(string persoane, IndexPersoane? index)
        {
            if (string.IsNullOrWhiteSpace(persoane))
                yield break;

            foreach (var text in PresetManager.ActDosar.ImpartePersoane(persoane))
            {
                var t = PresetManager.ActDosar.CitesteSemne(
                    FaraAcolade(text).Replace('\u201C', '"').Replace('\u201D', '"'));
                var scris = t.Text;
                var decedata = t.Decedata;
                // A CNP is kept only if it has 13 digits, passes the check and is not a
                // placeholder, so lookup by CNP and the stored Cnp never see an invalid code.
                var cnp = t.Cnp is { Length: 13 } c
                    && ProblemaCod(c) is null && !RuleEngine.RuleHelpers.IsPlaceholderIdCode(c)
                    ? c : null;

                if (scris.Length == 0 || scris == baa.cal.aC())
                    continue;

                if (scris == baa.cal.Gy() || scris == baa.cal.FJ())
                    yield return new PersoanaDinAct(scris, baa.cal.hA(), false);
                else if (scris.StartsWith('⟦'))
                    yield return new PersoanaDinAct(scris, IndexPersoane.NumeInActiv(scris), false, Decedata: decedata);
                else if (index?.Nume(scris) is { } nume)
                    yield return new PersoanaDinAct(scris, nume, false, Decedata: decedata);
                else if (cnp is not null && index?.Nume(cnp) is { } nume2)
                    yield return new PersoanaDinAct(scris, nume2, false, Cnp: cnp, Decedata: decedata);
                else if (scris.Trim('"', '„').Split(' ', StringSplitOptions.RemoveEmptyEntries)
                              is { Length: >= 2 } parti)
                    yield return new PersoanaDinAct(scris, string.Join(' ', parti).ToUpperInvariant(), false, Cnp: cnp, Decedata: decedata);
                else
                    yield return new PersoanaDinAct(scris, null, index != null, Cnp: cnp, Decedata: decedata);
            }
        }

        /// <summary>Textul fara prima secventa intre acolade.</summary>
        static string FaraAcolade(string text)
        {
            int start = text.IndexOf('{');
            // The search for the closing brace starts at the opening one; with no closing brace
            // the text is left unchanged. Example: "a{b}c" becomes "ac".
            int end = start < 0 ? -1 : text.IndexOf('}', start);
            return end >= 0 ? text.Remove(start, end - start + 1) : text;
        }

        /// <summary>
        /// Dintr-un text intre ⟦⟧: ce urmeaza dupa primul cuvant; fara text liber, coloana
        /// cu prefixul ei.
        /// </summary>
        static string NumeInActiv(string coloana)
        {
            var inner = coloana.Trim('⟦', '⟧').Trim();
            int spatiu = inner.IndexOf(' ');
            return spatiu >= 0 ? inner[(spatiu + 1)..].Trim() : baa.cal.sO() + inner;
        }

        /// <summary>Majuscule, cu diacriticele eliminate.</summary>
        public static string Normalizeaza(string? text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            var sb = new StringBuilder(text.Length);
            // Form D splits letters from their diacritics, the marks are dropped, and Form C puts
            // the rest back together, so "ș" becomes "S" after the upper-casing.
            foreach (var c in text.Normalize(NormalizationForm.FormD))
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c)
                    != System.Globalization.UnicodeCategory.NonSpacingMark)
                    sb.Append(c);

            return sb.ToString().Normalize(NormalizationForm.FormC).ToUpperInvariant();
        }

        public readonly record struct PersoanaDinAct(string Text, string? Nume, bool Necunoscuta,
                                                    string? Cnp = null, bool Decedata = false)
        {
            /// <summary>Numele cu marcajul DECEDAT — doar pentru afisare in grid-uri.</summary>
            public string? NumeAfisat => Nume is { } n && Decedata ? n + " DECEDAT" : Nume;
        }
    }
}
