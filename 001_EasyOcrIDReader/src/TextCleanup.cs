/*
 * Corrects OCR text read from Romanian identity cards. CleanupText runs a fixed chain of steps.
 * First, fixed replacements repair words where a diacritic came out as '?'. Next, exact phrase
 * corrections run, then fuzzy rewriting of the known field labels, scored by Levenshtein
 * similarity. Last, every run of letters is corrected on its own. The word set and phrase table
 * are filled in the constructor and can be extended through AddToDictionary and
 * AddPhraseCorrection; each later call reads them. Word correction accepts known words, then tries
 * a diacritic-insensitive dictionary lookup, then single-character OCR repairs and diacritic
 * combinations, taking the first candidate the dictionary accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EasyOcr_IDReader
{
    /// <summary>
    /// Clean up OCR results with fuzzy matching and comprehensive Romanian text corrections
    /// </summary>
    public class TextCleanup
    {
        // Dictionary of valid Romanian words
        private readonly HashSet<string> _dictionary;

        // Dictionary of common phrase corrections
        private readonly Dictionary<string, string> _phraseCorrections;

        // Romanian diacritic mappings
        private static readonly Dictionary<char, char[]> DiacriticVariants = new Dictionary<char, char[]>
        {
            { 'a', new[] { 'ă', 'â' } },
            { 'A', new[] { 'Ă', 'Â' } },
            { 'i', new[] { 'î' } },
            { 'I', new[] { 'Î' } },
            { 's', new[] { 'ș' } },
            { 'S', new[] { 'Ș' } },
            { 't', new[] { 'ț' } },
            { 'T', new[] { 'Ț' } }
        };

        // Normalize diacritics to base characters
        private static readonly Dictionary<char, char> DiacriticToBase = new Dictionary<char, char>
        {
            { 'ă', 'a' }, { 'Ă', 'A' }, { 'â', 'a' }, { 'Â', 'A' },
            { 'î', 'i' }, { 'Î', 'I' }, { 'ș', 's' }, { 'Ș', 'S' },
            { 'ț', 't' }, { 'Ț', 'T' }, { 'ş', 's' }, { 'Ş', 'S' },
            { 'ţ', 't' }, { 'Ţ', 'T' }
        };

        // Map of common OCR digit/letter confusions
        private static readonly Dictionary<char, char> LetterToDigit = new Dictionary<char, char>
        {
            { 'O', '0' }, { 'o', '0' }, { 'l', '1' }, { 'I', '1' },
            { 'Z', '2' }, { 'z', '2' }, { 'S', '5' }, { 's', '5' },
            { 'B', '8' }, { 'g', '9' }
        };

        // Map of common OCR letter/digit confusions
        private static readonly Dictionary<char, char> DigitToLetter = new Dictionary<char, char>
        {
            { '0', 'O' }, { '1', 'I' }, { '2', 'Z' }, { '5', 'S' },
            { '8', 'B' }, { '9', 'g' }
        };

        // Fuzzy matching threshold
        private const double FuzzyMatchThreshold = 0.5; // 50% similarity required

        /// <summary>
        /// Both lookups are built here, before any cleanup call can run. Their OrdinalIgnoreCase
        /// comparer makes word and phrase keys match whatever the letter case, so "Bacău" and
        /// "BACĂU" reach the same entry.
        /// </summary>
        public TextCleanup(string? dictionaryPath = null)
        {
            _dictionary = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _phraseCorrections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            
            // Load dictionary
            AddBasicWords();
            
            // Initialize phrase corrections
            InitializePhraseCorrections();
        }

        /// <summary>
        /// Normalize text by removing diacritics for base comparison
        /// </summary>
        private static string NormalizeDiacritics(string word)
        {
            if (string.IsNullOrEmpty(word))
                return word;

            var sb = new StringBuilder(word.Length);
            foreach (char c in word)
            {
                // Characters missing from the table, digits and punctuation included, pass through
                // unchanged. Comma-below (ș, ț) and cedilla (ş, ţ) forms collapse to the same
                // base, so "Brașov" and "Braşov" both become "Brasov".
                if (DiacriticToBase.TryGetValue(c, out char baseChar))
                    sb.Append(baseChar);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fix common corrupted diacritic patterns
        /// </summary>
        private static string FixCorruptedDiacritics(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Fix corrupted diacritics by context
            var corruptedToCorrect = new Dictionary<string, string>
            {
                { "Fratau?ii", "Frătăuții" },
                { "FRATAU?II", "FRĂTĂUȚII" },
                { "Radau?i", "Rădăuți" },
                { "RADAU?I", "RĂDĂUȚI" },
                { "Bucure?ti", "București" },
                { "Constan?a", "Constanța" },
                { "Bra?ov", "Brașov" },
                { "Timi?oara", "Timișoara" },
                { "Ia?i", "Iași" },
                { "Boto?ani", "Botoșani" },
                { "Gala?i", "Galați" },
                { "Ploie?ti", "Ploiești" },
                { "Pite?ti", "Pitești" },
                { "Cetă?enie", "Cetățenie" },
                { "Ceta?enie", "Cetățenie" },
                { "na?tere", "naștere" },
                { "Na?tere", "Naștere" },
                { "na?ionalitate", "naționalitate" },
                { "Român?", "Română" }
            };

            // Replacements are ordinal, case-sensitive and not tied to word edges, so "Radau?i" is
            // repaired even inside a longer token. A lowercase "radau?i" is left for the later
            // steps.
            foreach (var pair in corruptedToCorrect)
                text = text.Replace(pair.Key, pair.Value);

            return text;
        }

        /// <summary>
        /// Add basic Romanian words and common ID terms
        /// </summary>
        private void AddBasicWords()
        {
            // Add common Romanian place names with correct diacritics
            string[] places = new[]
            {
                "Frătăuții", "Rădăuți", "București", "Constanța", "Brașov",
                "Timișoara", "Iași", "Botoșani", "Galați", "Ploiești",
                "Pitești", "Târgu", "Mureș", "Focșani", "Bârlad", "Bacău",
                "Neamț", "română", "cetățenie", "naționalitate", "naștere",
                "străină", "țară", "județ", "oraș", "comună", "adresă",
                "stradă", "emisă"
            };

            // These entries are lowercase and mostly without diacritics. They act as plain twins,
            // letting IsValidWord accept an accented spelling once it is normalized.
            string[] commonWords = new[]
            {
                "romania", "roumanie", "romana", "romane", "rou", "carte",
                "identitate", "identity", "card", "didentite", "seria", "serie",
                "nr", "numar", "number", "nume", "nom", "name", "last", "prenume",
                "prenom", "first", "prenoms", "cetatenie", "nationalite", "nationality",
                "sex", "sexe", "masculin", "feminin", "male", "female", "m", "f",
                "loc", "nastere", "naissance", "birth", "place", "lieu", "of", "de",
                "domiciliu", "adresse", "address", "adresa", "emisa", "delivree",
                "issued", "par", "by", "valabilitate", "validite", "validity", "valabil",
                "cnp", "jud", "judet", "judetul", "mun", "municipiul", "municipiu",
                "com", "comuna", "sat", "oras", "sector", "str", "strada", "bl",
                "bloc", "sc", "scara", "et", "etaj", "ap", "apartament",
                "bucuresti", "cluj", "timisoara", "iasi", "constanta", "brasov",
                "craiova", "suceava", "radauti", "fratautii", "vechi", "noi",
                "grigore", "antipa", "ianuarie", "februarie", "martie", "aprilie",
                "mai", "iunie", "iulie", "august", "septembrie", "octombrie",
                "noiembrie", "decembrie",
                // Common names
                "ion", "maria", "gheorghe", "elena", "vasile", "ana", "mihai",
                "ioana", "alexandru", "andreea", "adrian", "cristina", "bogdan",
                "diana", "catalin", "florin", "gabriel", "marius", "nicoleta",
                "oana", "petru", "radu", "stefan", "vladescu", "popescu", "ionescu",
                "popa", "moraru", "sebastian", "lucian", "si", "la", "in", "din",
                "pe", "cu", "pentru", "sau", "nu", "da", "spclep", "idrou",
                // Region codes
                "sv", "bv", "cj", "tm", "is", "ct", "b", "ag", "ar", "bc", "bh",
                "bn", "bt", "br", "bz", "cs", "cl", "cv", "db", "dj", "gl", "gr",
                "gj", "hr", "hd", "il", "mm", "mh", "ms", "nt", "ot", "ph", "sm",
                "sj", "sb", "tr", "tl", "vs", "vl", "vn", "xv", "na", "cn"
            };

            // Add to dictionary
            foreach (var word in commonWords)
                _dictionary.Add(word);
            // Place names keep their capitals and diacritics. A place with no plain twin in
            // commonWords, such as "Bacău", is only reachable through TryCorrectDiacritics, not
            // through IsValidWord.
            foreach (var place in places)
                _dictionary.Add(place);

            // This count is the set size after case-insensitive deduplication, so it can be lower
            // than the two arrays' combined length.
            Console.WriteLine($"Cuvinte de baza incarcate: {_dictionary.Count}");
        }

        /// <summary>
        /// Initialize common phrase corrections
        /// </summary>
        private void InitializePhraseCorrections()
        {
            // Mappings are applied as whole tokens, case-insensitively and longest key first.
            // Full-label entries therefore win over the single-word entries they contain: "Loc
            // nasloro/Liou do naissanco Placo o/ birth" is rewritten as one piece before "nasloro"
            // or "Liou" alone could match.
            var phraseMappings = new[]
            {
                // Document-specific corrections from common ID formats
                ("Numo Nomllasl name", "Nume/Nom/Last name"),
                ("PronumolPronom Firsl neme", "Prenume/Prenom/First name"),
                ("Cetalonic/Nallonollle/Nalionallly", "Cetățenie/Nationalité/Nationality"),
                ("Cetatenie/Nationalite/Nationality", "Cetățenie/Nationalité/Nationality"),
                ("Loc nasloro/Liou do naissanco Placo o/ birth", "Loc naștere/Lieu de naissance/Place of birth"),
                ("Loc nastere/Lieu de naissance/Place of birth", "Loc naștere/Lieu de naissance/Place of birth"),
                
                ("Domiciliu/Adrosse/Addross", "Domiciliu/Adresă/Address"),
                ("Domiciliu/Adresse/Address", "Domiciliu/Adresă/Address"),
                ("Emisa dolDelivree parllssued by", "Emisă de/Délivrée par/Issued by"),
                ("Emisa de/Delivree par/Issued by", "Emisă de/Délivrée par/Issued by"),
                ("Valooulale ve", "Valabilitate/Validité/Validity"),
                ("Valabilitate/Validite/Validity", "Valabilitate/Validité/Validity"),
                ("Oile Validily", "Valabilitate/Validité/Validity"),
                
                ("Ser Seze Ser", "Sex/Sexe/Sex"),
                ("Caate De", "Carte de"),
                ("Caanl", "Carte"),
                ("identiiate", "identitate"),
                ("ioentity", "identity"),
                ("Oideniite", "d'identité"),
                ("SCAIA", "SERIA"),
                ("Caao", "Card"),
                
                // Common place names with corrupted diacritics
                ("Fratau?ii Vechi", "Frătăuții Vechi"),
                ("Fratautii Vechi", "Frătăuții Vechi"),
                ("Fratau?ii", "Frătăuții"),
                ("Fratautii", "Frătăuții"),
                ("Radau?i", "Rădăuți"),
                ("Radauti", "Rădăuți"),

                // Additional common corrections
                ("nasloro", "naștere"),
                ("nastere", "naștere"),
                ("Liou", "Lieu"),
                ("naissanco", "naissance"),
                ("Placo", "Place"),
                ("Adrosse", "Adresă"),
                ("Addross", "Address"),
                ("dolDelivree", "de/Délivrée"),
                ("parllssued", "par/Issued"),
                ("Validily", "Validity"),
                ("Nomllasl", "Nom/Last"),
                ("Firsl", "First"),
                ("neme", "name"),
                ("Nallonollle", "Nationalité"),
                ("Nalionallly", "Nationality"),
                ("Cetalonic", "Cetățenie"),
                ("Cetatenie", "Cetățenie"),
                ("Romana", "Română"),
                ("Româna", "Română")
            };

            // Add phrase corrections
            foreach (var (incorrect, correct) in phraseMappings)
                _phraseCorrections[incorrect] = correct;
        }

        /// <summary>
        /// Null or whitespace is rejected. Any word of one or two characters is accepted outright,
        /// so CorrectWord never changes such a word. Longer words pass if found in the set ignoring
        /// case, or if their diacritic-free form is found; e.g. "Rădăuți" normalizes to "Radauti",
        /// which matches "radauti".
        /// </summary>
        public bool IsValidWord(string word)
        {
            if (string.IsNullOrWhiteSpace(word))
                return false;

            // Allow short words (1-2 chars) without validation
            if (word.Length <= 2)
                return true;

            // Check exact match in dictionary
            if (_dictionary.Contains(word.ToLowerInvariant()))
                return true;

            // Check if normalized version matches
            var normalized = NormalizeDiacritics(word);
            if (_dictionary.Contains(normalized.ToLowerInvariant()))
                return true;

            return false;
        }

        /// <summary>
        /// Clean up OCR text with fuzzy corrections
        /// </summary>
        public string CleanupText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;

            // After word correction, runs of spaces and tabs collapse to one space and the ends
            // are trimmed. Newlines inside the text are not collapsed, so line breaks between
            // fields survive.
            var result = text;

            // Step 1: Fix corrupted diacritics
            result = FixCorruptedDiacritics(result);

            // Step 2: Apply fuzzy phrase corrections
            result = ApplyFuzzyPhraseCorrections(result);

            // Step 3: Split into parts to correct individual words
            var parts = new StringBuilder();
            // The three alternatives cover letters, digits and everything else, so joining all
            // matches rebuilds the string exactly. A token like "B0B" therefore arrives as "B",
            // "0", "B", and the digit-to-letter candidates in GenerateCandidates only come into
            // play when CorrectWord is called directly.
            var matches = Regex.Matches(result, @"([\p{L}]+)|([\p{N}]+)|([^\p{L}\p{N}]+)");

            foreach (Match match in matches)
            {
                var value = match.Value;

                // Only pure letter runs, accented letters included, reach CorrectWord. Digits,
                // punctuation and whitespace are copied untouched.
                if (Regex.IsMatch(value, @"^[\p{L}]+$"))
                {
                    // Word → correct
                    parts.Append(CorrectWord(value));
                }
                else
                {
                    // Number or punctuation → keep
                    parts.Append(value);
                }
            }

            // Clean multiple spaces
            return Regex.Replace(parts.ToString(), @"[ \t]+", " ").Trim();
        }

        /// <summary>
        /// Apply fuzzy phrase corrections using similarity matching
        /// </summary>
        private string ApplyFuzzyPhraseCorrections(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;

            var result = text;

            // Apply exact phrase corrections first
            foreach (var kvp in _phraseCorrections.OrderByDescending(x => x.Key.Length))
            {
                // The lookarounds require that no letter or digit touches either end of the match,
                // so "neme" is fixed as a word but not inside "nemesis". Keys are escaped, so '/'
                // and '?' match literally. The value, however, is a replacement pattern, where a
                // '$' is read as a substitution token.
                result = Regex.Replace(result, @"(?<![\p{L}\p{N}])" + Regex.Escape(kvp.Key) + @"(?![\p{L}\p{N}])", kvp.Value, RegexOptions.IgnoreCase);
            }

            // Apply fuzzy phrase corrections for common document patterns
            result = ApplyFuzzyMatching(result);

            return result;
        }

        /// <summary>
        /// Apply fuzzy string matching for common OCR errors
        /// </summary>
        private string ApplyFuzzyMatching(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;

            // Common document text patterns to match fuzzily
            var fuzzyPatterns = new[]
            {
                ("Carte De Identitate", "carte de identitate"),
                ("Nume/Nom/Last name", "nume/nom/last name"),
                ("Prenume/Prenom/First name", "prenume/prenom/first name"),
                ("Domiciliu/Adresă/Address", "domiciliu/adresa/address"),
                ("Loc naștere/Lieu de naissance/Place of birth", "loc nastere/lieu de naissance/place of birth"),
                ("Cetățenie/Nationalité/Nationality", "cetatenie/nationalite/nationality"),
                ("Emisă de/Délivrée par/Issued by", "emisa de/delivree par/issued by"),
                ("Valabilitate/Validité/Validity", "valabilitate/validite/validity"),
                ("Sex/Sexe/Sex", "sex/sexe/sex")
            };

            // Find best match for each pattern
            var matches = new List<(int start, int length, double similarity, string replacement, string pattern)>();

            // Each label is compared in its lowercase, diacritic-free form against normalized
            // windows of the text. Only its single best window is kept, so each label is rewritten
            // at most once per call, even if the text holds it twice.
            foreach (var (replacement, pattern) in fuzzyPatterns)
            {
                var bestMatch = FindBestFuzzyMatch(text, pattern);
                // A label with no window reaching the threshold adds nothing. A label already
                // present scores 1 and is still replaced, which also resets its casing; e.g.
                // "NUME/NOM/LAST NAME" becomes "Nume/Nom/Last name".
                if (bestMatch.found)
                {
                    matches.Add((
                        bestMatch.position,
                        bestMatch.length,
                        bestMatch.similarity,
                        replacement,
                        pattern
                    ));
                }
            }

            // Sort by similarity (highest first) and then by length (longest first)
            matches = matches
                .OrderByDescending(m => m.similarity)
                .ThenByDescending(m => m.pattern.Length)
                .ToList();

            // Apply replacements, shifting each by the length changes made before it
            var result = text;
            // Each accepted match is stored in original-text coordinates together with the length
            // change its replacement caused. Overlap checks can therefore compare raw match
            // positions with no adjustment.
            var usedRanges = new List<(int start, int end, int delta)>();

            foreach (var match in matches)
            {
                // Check if this match would overlap with already used ranges
                var matchEnd = match.start + match.length;
                // Overlap is judged on original ranges. A lower-ranked label whose window touches
                // an accepted one is dropped whole, not trimmed.
                var isOverlapping = usedRanges.Any(r =>
                    (matchEnd > r.start && match.start < r.end));

                if (!isOverlapping)
                {
                    // The shift adds the deltas of accepted ranges ending at or before this start.
                    // Example: "Nume/Nom/Last nme" (17 chars) at 0 becomes the 18-char label, a
                    // delta of +1, so a later match found at 30 is cut at 31 in the current
                    // string. Ranges lying after this match do not shift it.
                    var adjustedStart = match.start + usedRanges.Where(r => r.end <= match.start).Sum(r => r.delta);
                    var before = result.Substring(0, adjustedStart);
                    // The original window length still fits here, because no accepted replacement
                    // lies inside this window.
                    var after = result.Substring(adjustedStart + match.length);

                    var beforeLength = result.Length;
                    result = before + match.replacement + after;
                    var newLength = result.Length;

                    // The delta is measured from the whole string's length before and after, which
                    // equals the replacement length minus the window length.
                    usedRanges.Add((match.start, match.start + match.length, newLength - beforeLength));
                }
            }

            return result;
        }

        /// <summary>
        /// Find best fuzzy match for a pattern in text
        /// </summary>
        private (bool found, int position, int length, double similarity) FindBestFuzzyMatch(string text, string pattern)
        {
            // A position of -1 is the sentinel that makes the returned found flag false.
            var bestPosition = -1;
            var bestLength = 0;
            var bestSimilarity = 0.0;
            var patternLength = pattern.Length;

            // Try different window sizes around the pattern length
            var minLength = (int)(patternLength * 0.7);
            // Window lengths run from 70% to 140% of the pattern, truncated toward zero; e.g.
            // "sex/sexe/sex" (12 chars) tries windows of 8 through 16 characters.
            var maxLength = (int)(patternLength * 1.4);

            // A text shorter than minLength yields no start position, so the pattern is reported
            // as not found.
            for (var start = 0; start < text.Length - minLength + 1; start++)
            {
                for (var length = minLength; length <= maxLength && start + length <= text.Length; length++)
                {
                    var substring = text.Substring(start, length);
                    var normalizedSubstring = NormalizeDiacritics(substring).ToLowerInvariant();
                    var normalizedPattern = NormalizeDiacritics(pattern).ToLowerInvariant();

                    // Each window costs a full Levenshtein run. Work therefore grows with text
                    // length times window range times pattern length squared.
                    var similarity = CalculateSimilarity(normalizedSubstring, normalizedPattern);

                    // The strict greater-than keeps the first window reaching a given score, which
                    // is the earliest start, then the shortest length. A candidate must score at
                    // least the 0.5 threshold.
                    if (similarity >= FuzzyMatchThreshold && similarity > bestSimilarity)
                    {
                        bestSimilarity = similarity;
                        bestPosition = start;
                        bestLength = length;
                    }
                }
            }

            return (bestPosition >= 0, bestPosition, bestLength, bestSimilarity);
        }

        /// <summary>
        /// Calculate similarity between two strings using Levenshtein distance
        /// </summary>
        private static double CalculateSimilarity(string s1, string s2)
        {
            // Two empty strings count as identical; if only one is empty the score is 0.
            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
                return 1.0;

            if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
                return 0.0;

            var distance = LevenshteinDistance(s1, s2);
            var maxLength = Math.Max(s1.Length, s2.Length);
            // Dividing by the longer length keeps the score between 0 and 1. Example:
            // "sex/sexe/sex" against "sex/sexe/sx" has distance 1 over length 12, giving about
            // 0.917. A 16-char window against a 12-char pattern passes the threshold with up to 8
            // edits.
            return 1.0 - (double)distance / maxLength;
        }

        /// <summary>
        /// Calculate Levenshtein distance between two strings
        /// </summary>
        private static int LevenshteinDistance(string s1, string s2)
        {
            var len1 = s1.Length;
            var len2 = s2.Length;

            if (len1 == 0) return len2;
            if (len2 == 0) return len1;

            // Two rows suffice because each cell reads only the row above and its left neighbour.
            // Memory is proportional to the second string's length.
            var previousRow = new int[len2 + 1];
            var currentRow = new int[len2 + 1];

            for (var j = 0; j <= len2; j++)
                previousRow[j] = j;

            for (var i = 1; i <= len1; i++)
            {
                currentRow[0] = i;

                for (var j = 1; j <= len2; j++)
                {
                    // Characters compare ordinally, which is why callers lowercase and strip
                    // diacritics before scoring.
                    var cost = s1[i - 1] == s2[j - 1] ? 0 : 1;
                    // The three terms are insertion, deletion and substitution, the last being
                    // free when the characters match.
                    currentRow[j] = Math.Min(
                        Math.Min(currentRow[j - 1] + 1, previousRow[j] + 1),
                        previousRow[j - 1] + cost
                    );
                }

                // After the swap, previousRow holds the row just finished. That is why the result
                // is read from previousRow, not currentRow.
                var temp = previousRow;
                previousRow = currentRow;
                currentRow = temp;
            }

            return previousRow[len2];
        }

        /// <summary>
        /// Correct a single word using fuzzy matching
        /// </summary>
        public string CorrectWord(string word)
        {
            if (string.IsNullOrWhiteSpace(word))
                return word;

            // If valid, no correction needed
            if (IsValidWord(word))
                return word;

            // Try to fix diacritics
            var diacriticFixed = TryCorrectDiacritics(word);
            // This step is reached only for words IsValidWord rejected. Example: for "BACAU",
            // "bacau" is not in the set, but "Bacău" normalizes to "bacau", so the result is
            // PreserveCase("BACAU", "Bacău"), which gives "BACĂU".
            if (diacriticFixed != null)
                return PreserveCase(word, diacriticFixed);

            // Try fuzzy correction with OCR error patterns
            var candidates = GenerateCandidates(word);
            // The first valid candidate in generation order wins, so GenerateCandidates' order
            // decides between competing fixes. Example: "Tirnisoara" has no valid one-character
            // fix, but the rn-to-m merge yields "Timisoara", accepted through "timisoara".
            foreach (var candidate in candidates)
            {
                if (IsValidWord(candidate))
                    return PreserveCase(word, candidate);
            }

            // No correction found, return original
            return word;
        }

        /// <summary>
        /// Try to correct a word by adding/fixing diacritics
        /// </summary>
        private string TryCorrectDiacritics(string word)
        {
            if (string.IsNullOrEmpty(word))
                return null;

            // Normalize input to remove diacritics
            var normalized = NormalizeDiacritics(word).ToLowerInvariant();

            // Find word in dictionary with same normalized form
            foreach (var dictWord in _dictionary)
            {
                var normalizedDict = NormalizeDiacritics(dictWord).ToLowerInvariant();
                // Every set entry is normalized on each call, and the first match in the set's
                // enumeration order is returned.
                if (normalizedDict == normalized)
                    return dictWord;
            }

            // Null tells CorrectWord to fall through to candidate generation.
            return null;
        }

        /// <summary>
        /// Generate candidate corrections based on common OCR errors
        /// </summary>
        private IEnumerable<string> GenerateCandidates(string word)
        {
            var candidates = new List<string>();

            // Try common OCR error corrections
            for (var i = 0; i < word.Length; i++)
            {
                // Each position is tried on its own, so every candidate in this loop differs from
                // the word at exactly one character. The order is digit to letter, then diacritic
                // variant, then lookalike letter.
                var c = word[i];

                // Fix digit→letter confusions
                if (DigitToLetter.TryGetValue(c, out char letter))
                {
                    // Try with uppercase letter
                    candidates.Add(word[..i] + letter + word[(i + 1)..]);
                    // Try with lowercase letter
                    candidates.Add(word[..i] + char.ToLower(letter) + word[(i + 1)..]);
                }

                // Try diacritic variants
                if (DiacriticVariants.TryGetValue(c, out char[] variants))
                {
                    // Variants exist only for the exact-case base letters in DiacriticVariants:
                    // 'a' gives 'ă' and 'â', while a letter that already carries a diacritic gets
                    // none.
                    foreach (var variant in variants)
                        candidates.Add(word[..i] + variant + word[(i + 1)..]);
                }

                // Try common character substitutions
                var lowerC = char.ToLower(c);
                // The lookalike lookup uses the lowercase character, and the original case is
                // restored when each substitute is inserted.
                char[] substitutes = lowerC switch
                {
                    'n' => new[] {'m', 'h'},
                    'm' => new[] {'n'},
                    'c' => new[] {'e'},
                    'e' => new[] {'c'},
                    'u' => new[] {'v'},
                    'v' => new[] {'u'},
                    'l' => new[] {'i'},
                    _ => null
                };

                if (substitutes != null)
                {
                    foreach (var sub in substitutes)
                    {
                        // Preserve case
                        var subChar = char.IsUpper(c) ? char.ToUpper(sub) : sub;
                        candidates.Add(word[..i] + subChar + word[(i + 1)..]);
                    }
                }
            }

            // Try merging 'r' and 'n' into 'm' (common OCR error)
            for (int i = 0; i < word.Length - 1; i++)
            {
                // Two characters collapse into one, so this candidate is one character shorter;
                // its case follows the 'r'.
                if (char.ToLower(word[i]) == 'r' && char.ToLower(word[i + 1]) == 'n')
                {
                    var mChar = char.IsUpper(word[i]) ? 'M' : 'm';
                    candidates.Add(word[..i] + mChar + word[(i + 2)..]);
                }
            }

            // Try all combinations for words with multiple diacritics
            candidates.AddRange(GenerateMultiDiacriticCandidates(word));

            // Distinct keeps first occurrences in order, so one-character fixes are still tried
            // before multi-diacritic combinations.
            return candidates.Distinct();
        }

        /// <summary>
        /// Generate candidates with multiple diacritic corrections
        /// </summary>
        private IEnumerable<string> GenerateMultiDiacriticCandidates(string word)
        {
            // The list is seeded with the unchanged word so that each position's variants build on
            // all earlier combinations.
            var candidates = new List<string> { word };
            
            // For each character that can have diacritics
            for (int i = 0; i < word.Length; i++)
            {
                char c = word[i];
                // Each eligible position multiplies the list: an 'a' or 'A' triples it, an i, s or
                // t (either case) doubles it. "Bacau" therefore gives 3×3 = 9 strings, 8 after the
                // original is removed, and long words grow exponentially.
                if (DiacriticVariants.TryGetValue(c, out char[] variants))
                {
                    var newCandidates = new List<string>();
                    
                    foreach (var candidate in candidates)
                    {
                        foreach (var variant in variants)
                        {
                            // Earlier rounds changed only other indices, so position i still holds
                            // the base letter in every candidate, and the length never changes.
                            var newCandidate = candidate[..i] + variant + candidate[(i + 1)..];
                            newCandidates.Add(newCandidate);
                        }
                    }
                    
                    // Adding instead of replacing keeps the combinations in which this position
                    // stays plain.
                    candidates.AddRange(newCandidates);
                }
            }

            // The unchanged word occurs once, at the front, so removing its first occurrence
            // leaves only altered spellings.
            candidates.Remove(word); // Remove original
            return candidates;
        }

        /// <summary>
        /// Preserve the case of the original word in the corrected version
        /// </summary>
        private static string PreserveCase(string original, string corrected)
        {
            // All-uppercase input gives an uppercase result; a leading capital gives a capital
            // followed by lowercase; anything else is lowercased. Any non-letter in the original
            // fails the all-uppercase test, which sends the word to the later rules.
            if (string.IsNullOrEmpty(original) || string.IsNullOrEmpty(corrected))
                return corrected;

            // All uppercase
            if (original.All(char.IsUpper))
                return corrected.ToUpperInvariant();

            // First letter uppercase (title case)
            if (char.IsUpper(original[0]))
            {
                return char.ToUpperInvariant(corrected[0]) + corrected[1..].ToLowerInvariant();
            }

            // All lowercase or mixed - use corrected as-is with lowercase
            return corrected.ToLowerInvariant();
        }

        /// <summary>
        /// Add words to the dictionary
        /// </summary>
        public void AddToDictionary(params string[] words)
        {
            // Null or empty items are skipped and words are stored lowercased. Because the set
            // ignores case, re-adding a word in another case changes nothing.
            foreach (var word in words)
            {
                if (!string.IsNullOrEmpty(word))
                    _dictionary.Add(word.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Add a phrase correction
        /// </summary>
        public void AddPhraseCorrection(string incorrect, string correct)
        {
            // An existing key is overwritten even if it differs only in case. The new entry takes
            // effect from the next CleanupText call, ranked with the others by key length.
            _phraseCorrections[incorrect] = correct;
        }
    }
}
