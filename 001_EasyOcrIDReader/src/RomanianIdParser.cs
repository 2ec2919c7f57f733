/*
 * Extracts Romanian identity-card fields from EasyOCR text entries and splits the home address
 * into its parts. Parse sorts the entries top to bottom and joins them into one string. It then
 * fills series and number, CNP and sex, surname, given name and document type with regexes,
 * falling back to neighbouring entries when a label and its value land in different entries. The
 * joined text goes to ParseAddress, which keeps only the part after the address label and runs a
 * fixed chain of extractors, each removing what it recognised before the next one runs.
 * ParseAddressString runs the same chain on a bare address, and the static keyword tables drive
 * both the patterns and the stop words between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EasyOcr_IDReader
{
    /// <summary>
    /// Holds no instance state; all lookup tables are static and read-only, and each Parse call
    /// builds its own result objects.
    /// </summary>
    public class RomanianIdParser
    {
        /// <summary>
        /// Maps county codes to county names: two letters for most counties and the single letter B
        /// for Bucuresti. ExtractCounty reads the keys for code matches and the values for name
        /// matches. The Series fallback also uses the keys to accept a lone two-letter token.
        /// </summary>
        private static readonly Dictionary<string, string> CountyCodes = new Dictionary<string, string>
        {
            { "AB", "Alba" }, { "AR", "Arad" }, { "AG", "Arges" }, { "BC", "Bacau" }, { "BH", "Bihor" },
            { "BN", "Bistrita-Nasaud" }, { "BR", "Braila" }, { "BT", "Botosani" }, { "BV", "Brasov" },
            { "BZ", "Buzau" }, { "CS", "Caras-Severin" }, { "CL", "Calarasi" }, { "CJ", "Cluj" },
            { "CT", "Constanta" }, { "CV", "Covasna" }, { "DB", "Dambovita" }, { "DJ", "Dolj" },
            { "GL", "Galati" }, { "GR", "Giurgiu" }, { "GJ", "Gorj" }, { "HR", "Harghita" },
            { "HD", "Hunedoara" }, { "IL", "Ialomita" }, { "IS", "Iasi" }, { "IF", "Ilfov" },
            { "MM", "Maramures" }, { "MH", "Mehedinti" }, { "MS", "Mures" }, { "NT", "Neamt" },
            { "OT", "Olt" }, { "PH", "Prahova" }, { "SM", "Satu Mare" }, { "SJ", "Salaj" },
            { "SB", "Sibiu" }, { "SV", "Suceava" }, { "TR", "Teleorman" }, { "TM", "Timis" },
            { "TL", "Tulcea" }, { "VS", "Vaslui" }, { "VL", "Valcea" }, { "VN", "Vrancea" }, { "B", "Bucuresti" }
        };

        /// <summary>
        /// Each entry holds a canonical street-type name and the spellings accepted in text.
        /// ExtractStreetInfo builds one pattern per spelling. Every spelling also joins the
        /// stop-word set that keeps unit and locality names from running into a street label.
        /// </summary>
        private static readonly Dictionary<string, (string FullName, string[] Abbreviations)> StreetTypes = new Dictionary<string, (string FullName, string[] Abbreviations)>
        {
            { "STRADA", ("Strada", new[] { "Str", "Strada", "STR", "St" }) },
            { "STRADELA", ("Stradela", new[] { "Stradela", "STRD", "Strd" }) },
            { "ALEEA", ("Aleea", new[] { "Al", "Aleea", "Alee", "AL" }) },
            { "BULEVARDUL", ("Bulevardul", new[] { "Bd", "Blv", "Bld", "Bdl", "Bulevard", "Bulevardul", "BDUL" }) },
            { "CALEA", ("Calea", new[] { "C", "Calea", "Cale", "CALEA", "Cal" }) },
            { "DRUMUL", ("Drumul", new[] { "Dr", "Drumul", "Drum", "DRUMUL" }) },
            { "FUNDATURA", ("Fundatura", new[] { "Fdt", "Fundatura", "FND", "Fund" }) },
            { "INTRAREA", ("Intrarea", new[] { "Intr", "Intrarea", "Intrare", "INTR" }) },
            { "PRELUNGIREA", ("Prelungirea", new[] { "Prel", "Prelungirea", "Prelungire", "PREL" }) },
            { "PASAJUL", ("Pasajul", new[] { "Pasajul", "PSJ", "Psj", "Pas" }) },
            { "PIATA", ("Piata", new[] { "Piata", "PIATA", "Pt" }) },
            { "SOSEAUA", ("Soseaua", new[] { "Sos", "Soseaua", "Sosea", "SOS", "Șos", "Șoseaua", "ȘOS" }) },
            { "SPLAIUL", ("Splaiul", new[] { "Spl", "Splaiul", "Splai", "SPLAIUL", "Sp" }) },
            { "ZONA", ("Zona", new[] { "Zona", "ZONA" }) }
        };

        /// <summary>
        /// Prefixes that introduce the name stored in ComunaName; ExtractAdministrativeUnits
        /// matches these, and their spellings are also stop words for name capture.
        /// </summary>
        private static readonly Dictionary<string, (string FullName, string[] Abbreviations)> UAT = new Dictionary<string, (string FullName, string[] Abbreviations)>
        {
            { "MUNICIPIU", ("Municipiu", new[] { "Mun", "Municipiu", "MUNICIPIU", "Munic", "M", "Municip" }) },
            { "COMUNA", ("Comuna", new[] { "Com", "Comuna", "COMUNA", "C" }) },
            { "SECTOR", ("Sector", new[] { "Sect", "Sector", "SECTOR", "Sectorul", "Sec" }) }
        };

        /// <summary>
        /// Prefixes that introduce the name stored in City; ExtractLocalitate matches these, and
        /// their spellings are also stop words for name capture.
        /// </summary>
        private static readonly Dictionary<string, (string FullName, string[] Abbreviations)> Localitate = new Dictionary<string, (string FullName, string[] Abbreviations)>
        {
            { "ORAS", ("Oras", new[] { "Or", "Oras", "ORAS", "O" }) },
            { "SAT", ("Sat", new[] { "Sat", "SAT", "S" }) },
            { "CATUN", ("Catun", new[] { "Catun", "Cat", "CATUN", "Ct" }) },
            { "TARG", ("Targ", new[] { "Targ", "T", "TG" }) }
        };

        /// <summary>
        /// Parser for EasyOCR outputs
        /// </summary>
        public IdFieldResult Parse(List<OcrEntry> ocr)
        {
            // Filled by ParseAddress near the end and then copied field by field into the returned
            // result.
            var addressData = new RomanianCarteDeIdentitateData();
            var fields = new IdFieldResult();

            // Sorts by the Y of the first bounding-box point, so entries run top to bottom.
            // OrderBy is stable, so entries with equal Y keep their input order.
            var sortedOcr = ocr.OrderBy(x => x.BBox[0].Y).ToList();
            // The joined text keeps its original case for address parsing; the upper-cased copy
            // below is used only for the identity fields.
            string fullText = string.Join(" ", sortedOcr.Select(e => e.Text));
            
            string upperText = fullText.ToUpper();

            // 1. Serie si Numar
            var mSeria = Regex.Match(upperText, @"\b([A-Z]{2})(\d{6})\b");
            // Fast path: the series letters and the six digits appear as one token, e.g.
            // "KX123456" gives SERIA "KX" and NUMAR "123456".
            if (mSeria.Success)
            {
                fields.SERIA = mSeria.Groups[1].Value;
                fields.NUMAR = mSeria.Groups[2].Value;
            }
            else
            {
                // Fallback for a series written after its own label, e.g. "SERIA KX".
                var mSeriaLabel = Regex.Match(upperText, @"SERI[AE]\s+([A-Z]{2})");
                if (mSeriaLabel.Success)
                    fields.SERIA = mSeriaLabel.Groups[1].Value;

                // Takes the first run of exactly six digits; the lookarounds keep it from being a
                // slice of a longer number such as the 13-digit CNP.
                foreach (Match m in Regex.Matches(upperText, @"(?<!\d)\d{6}(?!\d)"))
                {
                    int start = m.Index;
                    bool digitBefore = start > 0 && char.IsDigit(upperText[start - 1]);
                    bool digitAfter = (start + 6) < upperText.Length && char.IsDigit(upperText[start + 6]);

                    if (!digitBefore && !digitAfter)
                    {
                        fields.NUMAR = m.Value;
                        break;
                    }
                }

                // The series is still unknown, so three increasingly loose searches over the
                // individual OCR entries follow, and each one runs only if the previous one found
                // nothing.
                if (string.IsNullOrEmpty(fields.SERIA))
                {
                    // Common two-letter label words that OCR returns as separate tokens; they are
                    // excluded so a label is never taken as the series.
                    var skipWords = new HashSet<string> { "DE", "RO", "ID", "ROU", "CNP", "NOM", "SEX", "OU", "ET", "AP", "BL", "SC", "NR", "NA" };
                    
                    if (!string.IsNullOrEmpty(fields.NUMAR))
                    {
                        // Finds the first entry containing the number, then checks up to three
                        // entries on each side for a lone two-letter token.
                        for (int i = 0; i < sortedOcr.Count; i++)
                        {
                            string curr = sortedOcr[i].Text.Trim().ToUpper();
                            if (curr == fields.NUMAR || curr.Contains(fields.NUMAR))
                            {
                                for (int j = Math.Max(0, i - 3); j <= Math.Min(sortedOcr.Count - 1, i + 3); j++)
                                {
                                    if (j == i) continue;
                                    string cand = sortedOcr[j].Text.Trim().ToUpper();
                                    if (Regex.IsMatch(cand, @"^[A-Z]{2}$") && !skipWords.Contains(cand))
                                    {
                                        fields.SERIA = cand;
                                        break;
                                    }
                                }
                                if (!string.IsNullOrEmpty(fields.SERIA)) break;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(fields.SERIA))
                    {
                        for (int i = 0; i < sortedOcr.Count; i++)
                        {
                            // Anchors on an entry that looks like the series label, including
                            // misread spellings, and checks its neighbours within three positions
                            // the same way.
                            if (Regex.IsMatch(sortedOcr[i].Text, @"Seri[ae]|Seaia|Caad|SCAIA", RegexOptions.IgnoreCase))
                            {
                                for (int j = Math.Max(0, i - 3); j <= Math.Min(sortedOcr.Count - 1, i + 3); j++)
                                {
                                    if (j == i) continue;
                                    string cand = sortedOcr[j].Text.Trim().ToUpper();
                                    if (Regex.IsMatch(cand, @"^[A-Z]{2}$") && !skipWords.Contains(cand))
                                    {
                                        fields.SERIA = cand;
                                        break;
                                    }
                                }
                                if (!string.IsNullOrEmpty(fields.SERIA)) break;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(fields.SERIA))
                    {
                        // Last resort: the first lone two-letter entry in reading order that is
                        // also a county code.
                        foreach (var ocrEntry in sortedOcr)
                        {
                            string entryText = ocrEntry.Text.Trim().ToUpper();
                            if (Regex.IsMatch(entryText, @"^[A-Z]{2}$") && !skipWords.Contains(entryText) && CountyCodes.ContainsKey(entryText))
                            {
                                fields.SERIA = entryText;
                                break;
                            }
                        }
                    }
                }
            }

            // 2. CNP si Sex
            var mCnp = Regex.Match(upperText, @"\b(\d{13})\b");
            // Takes the first 13-digit word in the text as the CNP, or null when there is none.
            fields.CNP = mCnp.Success ? mCnp.Groups[1].Value : null;

            if (!string.IsNullOrEmpty(fields.CNP) && fields.CNP.Length == 13)
            {
                char s = fields.CNP[0];
                // Only the first CNP digit decides sex. 1, 3, 5 or 7 gives "M"; any other digit
                // gives "F", so "2..." and also an unexpected "0..." both give "F".
                fields.SEX = (s == '1' || s == '3' || s == '5' || s == '7') ? "M" : "F";
            }

            // Label words that a name regex can pick up in place of a real value; matches equal to
            // one of these are discarded.
            var wrongLabels = new HashSet<string>(new[] { "NAME", "NAMEI", "NOM", "N/A", "PRENUME", "PRENOM", "FIRST", "LAST", "NAMEI", "NAMEI NAME" }, StringComparer.OrdinalIgnoreCase);

            // 3. Nume (Unified Anchor Strategy)
            int numeAnchorIdx = -1;
            for (int i = 0; i < sortedOcr.Count; i++)
            {
                // Finds the first entry holding the bilingual surname label; only the first such
                // entry is used.
                if (Regex.IsMatch(sortedOcr[i].Text, @"Nume.*name|Nom.*Last|Last\s*name", RegexOptions.IgnoreCase))
                {
                    numeAnchorIdx = i;
                    break;
                }
            }

            if (numeAnchorIdx >= 0)
            {
                // The repeated group skips stacked labels. For example, "Nume/Nom/Last name ABC"
                // gives "ABC". A bare "Nume/Nom/Last name" backtracks and captures "LAST", which
                // wrongLabels then rejects.
                var m = Regex.Match(sortedOcr[numeAnchorIdx].Text, @"(?:(?:Nume|Nom|Last\s*name)\b[\s\:\/\-]*)+([A-ZĂÂÎȘȚ\-]{2,})", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    var val = m.Groups[1].Value.Trim().ToUpper();
                    if (!wrongLabels.Contains(val) && Regex.IsMatch(val, @"^[A-ZĂÂÎȘȚ\-]+$"))
                    {
                        fields.NUME = val;
                    }
                }

                if (string.IsNullOrEmpty(fields.NUME))
                {
                    // The value often comes as a separate entry, so up to three entries after the
                    // label are tried. The first word is kept only if it is letters and hyphens
                    // and not a label.
                    for (int j = numeAnchorIdx + 1; j <= Math.Min(sortedOcr.Count - 1, numeAnchorIdx + 3); j++)
                    {
                        string cand = sortedOcr[j].Text.Trim().ToUpper();
                        if (string.IsNullOrEmpty(cand)) continue;
                        var candFirstWord = cand.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0];
                        if (!wrongLabels.Contains(candFirstWord) && Regex.IsMatch(candFirstWord, @"^[A-ZĂÂÎȘȚ\-]+$"))
                        {
                            fields.NUME = candFirstWord;
                            break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(fields.NUME))
            {
                // Falls back to the machine-readable line, where the surname follows the document
                // prefix and ends at "<<"; e.g. "IDROUABC<<DEF" gives "ABC".
                var mMrz = Regex.Match(upperText, @"IDROU([A-Z]+)<<");
                if (mMrz.Success)
                {
                    fields.NUME = mMrz.Groups[1].Value;
                }
            }

            // 4. Prenume (Unified Anchor Strategy)
            int prenumeAnchorIdx = -1;
            for (int i = 0; i < sortedOcr.Count; i++)
            {
                // Finds the first entry holding the given-name label; only the first such entry is
                // used.
                if (Regex.IsMatch(sortedOcr[i].Text, @"Prenume.*name|Prenom.*First|First\s*name", RegexOptions.IgnoreCase))
                {
                    prenumeAnchorIdx = i;
                    break;
                }
            }

            if (prenumeAnchorIdx >= 0)
            {
                // Unlike the surname, the captured value may contain spaces, so multi-word given
                // names are kept whole. Only its first word is checked against wrongLabels.
                var m = Regex.Match(sortedOcr[prenumeAnchorIdx].Text, @"(?:(?:Prenume|Prenom|First\s*name)\b[\s\:\/\-]*)+([A-ZĂÂÎȘȚ\-\s]{2,})", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    var val = m.Groups[1].Value.Trim().ToUpper();
                    var valFirst = val.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
                    if (!wrongLabels.Contains(valFirst) && Regex.IsMatch(val, @"^[A-ZĂÂÎșțĂÂÎȘȚ\-\s]+$"))
                    {
                        fields.PRENUME = val;
                    }
                }

                if (string.IsNullOrEmpty(fields.PRENUME))
                {
                    // Same three-entry look-ahead as for the surname, but the whole entry text is
                    // kept when it consists only of letters, hyphens and spaces.
                    for (int j = prenumeAnchorIdx + 1; j <= Math.Min(sortedOcr.Count - 1, prenumeAnchorIdx + 3); j++)
                    {
                        string cand = sortedOcr[j].Text.Trim().ToUpper();
                        if (string.IsNullOrEmpty(cand)) continue;
                        var candFirstWord = cand.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0];
                        if (!wrongLabels.Contains(candFirstWord) && Regex.IsMatch(cand, @"^[A-ZĂÂÎȘȚ\-\s]+$"))
                        {
                            fields.PRENUME = cand;
                            break;
                        }
                    }
                }
            }

            // 5. Tip Document
            if (Regex.IsMatch(upperText, @"CARTE\s*(DE\s*)?IDENTITAT")) fields.TipDocument = "CARTE DE IDENTITATE";
            else if (Regex.IsMatch(upperText, @"BULETIN\s*(DE\s*)?IDENTITATE")) fields.TipDocument = "BULETIN DE IDENTITATE";
            else fields.TipDocument = "N/A";

            // 6. Domiciliu (Address)
            ParseAddress(fullText, addressData);
            
            // Populate address fields from the RomanianCarteDeIdentitateData
            fields.Judet = addressData.County;
            // UAT receives the name found after a UAT prefix, and Localitate receives City, which
            // already falls back to that same name when no locality prefix was found.
            fields.UAT = addressData.ComunaName;
            fields.Localitate = addressData.City;
            fields.StreetType = addressData.StreetTypeAbbr;
            fields.StreetName = addressData.StreetName;
            fields.Number = addressData.Number;
            fields.Bloc = addressData.Bloc;
            fields.Scara = addressData.Scara;
            fields.Etaj = addressData.Etaj;
            fields.Apartment = addressData.Apartment;
            fields.Raw = addressData.rawAddress;

            return fields;
        }

        /// <summary>
        /// Prepends an address label because NormalizeAddress keeps only the text after such a
        /// label; without it, every address field would stay empty. Raw here is the caller's text,
        /// not the normalized one.
        /// </summary>
        public IdFieldResult ParseAddressString(string addressText)
        {
            var result = new RomanianCarteDeIdentitateData();
            ParseAddress("Domiciliu " + addressText, result);
            return new IdFieldResult
            {
                Judet = result.County,
                UAT = result.ComunaName,
                Localitate = result.City,
                StreetType = result.StreetTypeAbbr,
                StreetName = result.StreetName,
                Number = result.Number,
                Bloc = result.Bloc,
                Scara = result.Scara,
                Etaj = result.Etaj,
                Apartment = result.Apartment,
                Raw = addressText
            };
        }

        // ==========================================
        // ADDRESS PARSING LOGIC
        // ==========================================

        private static void ParseAddress(string address, RomanianCarteDeIdentitateData result)
        {
            // Empty or whitespace input leaves every address field unset.
            if (string.IsNullOrWhiteSpace(address)) return;

            // Normalization returns an empty string when no address label is found. The extractors
            // below then match nothing and rawAddress ends up empty.
            address = NormalizeAddress(address);
            result.rawAddress = address;

            // The order matters, because each step receives only what earlier steps left. For
            // example, the county code is removed before the prefix searches, and City can fall
            // back only after ComunaName is set. As a trace, "Jud.CJ Mun Cluj Napoca Str
            // Memorandumului nr 28" gives Cluj as county. "Cluj Napoca" becomes the UAT name and
            // also the city. The street is STR Memorandumului and the number is 28.
            ExtractCounty(address, result, out var remainingText);
            ExtractAdministrativeUnits(remainingText, result, out remainingText);
            ExtractLocalitate(remainingText, result, out remainingText);
            ExtractStreetInfo(remainingText, result, out remainingText);
            ExtractAddressComponents(remainingText, result);
            SetLocalityLine(result);
        }

        private static string NormalizeAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address)) return string.Empty;

            // Replaces every character that is not a word character, whitespace or a Romanian
            // diacritic with a space, so dots and hyphens become spaces; "Mun. Cluj-Napoca"
            // becomes "Mun Cluj Napoca".
            address = Regex.Replace(address, @"[^\w\săâîșțĂÂÎȘȚ]", " ");
            address = Regex.Replace(address, @"\s+", " ").Trim();
            address = address.Replace(':', '.').Trim();
            address = address.Replace(',', '.').Trim();
            address = address.Replace("?tefan", "Ștefan").Replace("Suceava", "Suceava"); // Minimal local corrections

            // Drops the birthplace section up to the next address label or the end, so
            // place-of-birth words are not mixed into the address.
            string birthPattern = @"(?:Loc\s*nastere|Lieu\s*de\s*naissance|Place\s*of\s*birth)\s*.*?(?=(?:Domiciliu|Adresse|Address|$))";
            address = Regex.Replace(address, birthPattern, "", RegexOptions.IgnoreCase);

            // Keeps the lazy span after the first address label, stopping at an issuing or
            // validity label or at the end of the text.
            string addressPattern = @"(?:Domiciliu|Adresse|Address)\s*(.*?)(?=(?:Fist|Eliberat|Issued|Valabilit|Valab|Validity|$))";
            var match = Regex.Match(address, addressPattern, RegexOptions.IgnoreCase);
            if (!match.Success) return string.Empty;

            string domiciliu = match.Groups[1].Value.Trim();
            domiciliu = ReconstructAbbreviations(domiciliu);
            domiciliu = Regex.Replace(domiciliu, @"\s+", " ").Trim();

            return domiciliu;
        }

        private static string ReconstructAbbreviations(string address)
        {
            // The Jud rule glues a county label to a following one- or two-letter code ("Jud CJ"
            // becomes "Jud.CJ"), which ExtractCounty reads as a code. The other rules rewrite
            // whole-word abbreviations to the casing shown, since matching ignores case.
            var replacements = new Dictionary<string, string>
            {
                { @"\bJud\s+([A-Z]{1,2})\b", "Jud.$1" },
                { @"\bStr\b", "Str" }, { @"\bBd\b", "Bd" }, 
                { @"\bAl\b", "Al" }, { @"\bDr\b", "Dr" },
                { @"\bSos\b", "Sos" }, { @"\bIntr\b", "Intr" },
                { @"\bPrel\b", "Prel" }, { @"\bSpl\b", "Spl" },
                { @"\bMun\b", "Mun" }, { @"\bOr\b", "Or" },
                { @"\bCom\b", "Com" }, { @"\bSect\b", "Sect" },
                { @"\bnr\b", "nr" }, { @"\nbl\b", "bl" },
                { @"\bsc\b", "sc" }, { @"\bap\b", "ap" },
                { @"\bet\b", "et" }
            };

            foreach (var rep in replacements)
            {
                address = Regex.Replace(address, rep.Key, rep.Value, RegexOptions.IgnoreCase);
            }

            return address;
        }

        private static void ExtractCounty(string address, RomanianCarteDeIdentitateData result, out string remaining)
        {
            remaining = address;

            // Names are sorted longest first, so a longer name is tried before any shorter
            // alternative in the pattern.
            var sortedNames = CountyCodes.Values
                .Distinct()
                .OrderByDescending(s => s.Length)
                .Select(Regex.Escape)
                .ToArray();
                
            string namesPattern = string.Join("|", sortedNames);

            // Tries a county label followed by either a code or a full name. The code alternative
            // comes first, but a code must end at a word boundary, so "Judet SIBIU" falls through
            // to the name "Sibiu".
            string explicitPattern = $@"\b(?:Județul|Judet|Județ|Jud\.?)\s*(?:(?<code>[A-Z]{{1,2}})|(?<name>{namesPattern}))\b";

            var matchExplicit = Regex.Match(address, explicitPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (matchExplicit.Success)
            {
                string? foundCounty = null;

                // An unknown code leaves foundCounty null, so the method goes on to the standalone
                // search below.
                if (matchExplicit.Groups["code"].Success)
                {
                    string code = matchExplicit.Groups["code"].Value.ToUpper();
                    if (CountyCodes.TryGetValue(code, out var name))
                    {
                        foundCounty = name;
                    }
                }
                else if (matchExplicit.Groups["name"].Success)
                {
                    string matchedName = matchExplicit.Groups["name"].Value.Trim();
                    // Maps the matched name case-insensitively to the table's spelling, e.g.
                    // "SIBIU" gives "Sibiu"; without a table hit it keeps the text as matched.
                    var kvp = CountyCodes.FirstOrDefault(k => string.Equals(k.Value, matchedName, StringComparison.OrdinalIgnoreCase));
                    foundCounty = kvp.Equals(default(KeyValuePair<string, string>)) ? matchedName : kvp.Value;
                }

                if (!string.IsNullOrEmpty(foundCounty))
                {
                    result.County = foundCounty;
                    // Removes every labelled county occurrence from the text before the rest of
                    // the chain runs.
                    remaining = Regex.Replace(address, explicitPattern, " ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    remaining = Regex.Replace(remaining, @"\s+", " ").Trim();
                    return;
                }
            }

            // Without a usable label, the first whole-word county code anywhere in the text is
            // taken, and all whole-word occurrences of that code are removed.
            string codesPattern = string.Join("|", CountyCodes.Keys.Select(Regex.Escape));
            var matchStandalone = Regex.Match(address, $@"\b(?:{codesPattern})\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (matchStandalone.Success)
            {
                string code = matchStandalone.Value.ToUpper();
                if (CountyCodes.TryGetValue(code, out var name))
                {
                    result.County = name;
                    remaining = Regex.Replace(address, $@"\b{Regex.Escape(code)}\b", " ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    remaining = Regex.Replace(remaining, @"\s+", " ").Trim();
                }
            }
        }

        private static void ExtractAdministrativeUnits(string address, RomanianCarteDeIdentitateData result, out string remaining)
        {
            remaining = address;

            // Street, UAT and locality spellings plus the county and number labels form the
            // stop-word set. This set ends a two-word name capture.
            string[] stopWords = { "Jud", "Jud.", "Nr", "Nr." };
            var allKeywords = StreetTypes.Values.Concat(UAT.Values).Concat(Localitate.Values)
                .SelectMany(v => v.Abbreviations)
                .Concat(stopWords)
                .Distinct()
                .ToArray();
            string allKeywordsPattern = string.Join("|", allKeywords.Select(Regex.Escape));

            string[] uatPrefixesOnly = UAT.Values.SelectMany(v => v.Abbreviations).Distinct().ToArray();
            string uatPrefixesOnlyPattern = string.Join("|", uatPrefixesOnly.Select(Regex.Escape));

            // Captures the word after a UAT prefix plus an optional second word unless that word
            // is a keyword, e.g. "Com Ciugud Str X" gives "Ciugud" and "Mun Cluj Napoca" gives
            // "Cluj Napoca".
            string uatPattern = $@"\b(?:{uatPrefixesOnlyPattern})\.?\s+([A-ZĂÂÎȘȚa-zăâîșț][\wăâîșț\-]*(?:\s+(?!\b(?:{allKeywordsPattern})\b)[A-ZĂÂÎȘȚa-zăâîșt][\wăâîșț\-]*)?)";
            var match = Regex.Match(address, uatPattern, RegexOptions.IgnoreCase);

            if (match.Success)
            {
                string uatName = match.Groups[1].Value.Trim();
                result.ComunaName = uatName;
                // Removes the prefix together with the captured name, so the later locality and
                // street searches do not see it again.
                remaining = Regex.Replace(address, $@"\b(?:{uatPrefixesOnlyPattern})\.?\s+{Regex.Escape(uatName)}", " ", RegexOptions.IgnoreCase);
                remaining = Regex.Replace(remaining, @"\s+", " ").Trim();
            }
        }

        private static void ExtractLocalitate(string address, RomanianCarteDeIdentitateData result, out string remaining)
        {
            remaining = address;

            string[] stopWords = { "Jud", "Jud.", "Nr", "Nr." };
            var allKeywords = StreetTypes.Values.Concat(UAT.Values).Concat(Localitate.Values)
                .SelectMany(v => v.Abbreviations)
                .Concat(stopWords)
                .Distinct()
                .ToArray();
            string allKeywordsPattern = string.Join("|", allKeywords.Select(Regex.Escape));

            string[] locPrefixesOnly = Localitate.Values.SelectMany(v => v.Abbreviations).Distinct().ToArray();
            string locPrefixesOnlyPattern = string.Join("|", locPrefixesOnly.Select(Regex.Escape));

            // Same two-word capture as for UAT names, but introduced by locality prefixes.
            string locPattern = $@"\b(?:{locPrefixesOnlyPattern})\.?\s+([A-ZĂÂÎȘȚa-zăâîșț][\wăâîșț\-]*(?:\s+(?!\b(?:{allKeywordsPattern})\b)[A-ZĂÂÎȘȚa-zăâîșț][\wăâîșț\-]*)?)";
            var match = Regex.Match(address, locPattern, RegexOptions.IgnoreCase);

            if (match.Success)
            {
                string locName = match.Groups[1].Value.Trim();
                result.City = locName;
                remaining = Regex.Replace(address, $@"\b(?:{locPrefixesOnlyPattern})\.?\s+{Regex.Escape(locName)}", " ", RegexOptions.IgnoreCase);
                remaining = Regex.Replace(remaining, @"\s+", " ").Trim();
            }

            // When no locality prefix is present, City falls back to the UAT name, so an address
            // with only "Mun X" still gets a city.
            if (result.City == null && result.ComunaName != null)
            {
                result.City = result.ComunaName;
            }
        }

        private static void ExtractStreetInfo(string address, RomanianCarteDeIdentitateData result, out string remaining)
        {
            remaining = address;

            // Tries every spelling of every street type, and the first matching spelling in
            // enumeration order wins. The method returns after the first match, so only one street
            // is taken.
            foreach (var streetType in StreetTypes)
            {
                foreach (var abbreviation in streetType.Value.Abbreviations)
                {
                    // The name is the shortest run of letters, digits and spaces that reaches a
                    // number or building label, a token starting with a digit, or the end. For
                    // example, "Str Memorandumului nr 28" gives "Memorandumului".
                    string streetPattern = $@"(?:^|\s)({Regex.Escape(abbreviation)})\s+([A-Za-zăâîșțĂÂÎȘȚ0-9\s]+?)(?=\s+(?:(?:nr|hr|numar|numarul|N|bl|bloc|sc|scara|ap|apart|apartament)\b|\d)|$)";
                    var match = Regex.Match(address, streetPattern, RegexOptions.IgnoreCase);

                    if (match.Success)
                    {
                        result.StreetType = streetType.Value.FullName;
                        // The stored abbreviation is the matched spelling upper-cased with
                        // diacritics folded, e.g. "Șos" gives "SOS".
                        result.StreetTypeAbbr = NormalizeDiacriticsAbbr(abbreviation.ToUpper());
                        result.StreetName = match.Groups[2].Value.Trim();
                        // Removes the matched label and name text, leaving only the number and
                        // building parts for ExtractAddressComponents.
                        remaining = address.Replace(match.Value, " ");
                        remaining = Regex.Replace(remaining, @"\s+", " ").Trim();
                        return;
                    }
                }
            }
        }

        private static void ExtractAddressComponents(string address, RomanianCarteDeIdentitateData result)
        {
            // A labelled number takes precedence, e.g. "nr 28" gives "28".
            string numberPattern = @"(?:nr|Nr|hr|numarul|numar)\s*([A-Za-z0-9]+)";
            var numberMatch = Regex.Match(address, numberPattern, RegexOptions.IgnoreCase);
            if (numberMatch.Success)
            {
                result.Number = numberMatch.Groups[1].Value;
            }
            else
            {
                // Without a label, takes the first bare number token, allowing a letter or a
                // bis/ter suffix. A token followed by a building, staircase, apartment or floor
                // label is skipped, so "12 bl A3" yields no number.
                string standaloneNumPattern = @"(?<!\w)(\d+[A-Za-z]*(?:bis|ter)?)(?=\s|$)(?!\s*(?:bl|bloc|sc|scara|ap|apart|apartament|et|etaj))";
                var standaloneNumMatch = Regex.Match(address, standaloneNumPattern, RegexOptions.IgnoreCase);
                if (standaloneNumMatch.Success)
                {
                    result.Number = standaloneNumMatch.Groups[1].Value;
                }
            }

            // Block and staircase take the first alphanumeric token after their label, e.g. "bl
            // A3" gives "A3".
            string blocPattern = @"(?:bloc|bl)\s*([A-Za-z0-9]+)";
            var blocMatch = Regex.Match(address, blocPattern, RegexOptions.IgnoreCase);
            if (blocMatch.Success)
            {
                result.Bloc = blocMatch.Groups[1].Value;
            }

            string scaraPattern = @"(?:scara|sc)\s*([A-Za-z0-9]+)";
            var scaraMatch = Regex.Match(address, scaraPattern, RegexOptions.IgnoreCase);
            if (scaraMatch.Success)
            {
                result.Scara = scaraMatch.Groups[1].Value;
            }

            // The floor only accepts digits, so a label followed by letters leaves Etaj unset.
            string etajPattern = @"(?:et|etaj)\s*(\d+)";
            var etajMatch = Regex.Match(address, etajPattern, RegexOptions.IgnoreCase);
            if (etajMatch.Success)
            {
                result.Etaj = etajMatch.Groups[1].Value;
            }

            // The apartment label must be a whole word followed by whitespace and a whole number,
            // e.g. "ap 12" gives "12".
            string apPattern = @"\b(?:p|ap|apart|apartament)\s+(\d+)\b";
            var apMatch = Regex.Match(address, apPattern, RegexOptions.IgnoreCase);
            if (apMatch.Success)
            {
                result.Apartment = apMatch.Groups[1].Value;
            }
        }

        private static void SetLocalityLine(RomanianCarteDeIdentitateData result)
        {
            var parts = new List<string>();

            // Joins the non-empty locality parts with single spaces in the fixed order of the
            // checks; with none, LocalityLine keeps its previous value.
            if (!string.IsNullOrEmpty(result.TypeOfCityMainAbbr)) parts.Add(result.TypeOfCityMainAbbr);
            if (!string.IsNullOrEmpty(result.City)) parts.Add(result.City);
            if (!string.IsNullOrEmpty(result.TypeOfCitySecondaryAbbr)) parts.Add(result.TypeOfCitySecondaryAbbr);
            if (!string.IsNullOrEmpty(result.SecondaryName)) parts.Add(result.SecondaryName);

            if (parts.Any())
            {
                result.LocalityLine = string.Join(" ", parts);
            }
        }

        private static string NormalizeDiacriticsAbbr(string text)
        {
            // Folds both the comma-below and the cedilla forms of S and T, as well as Ă, Â and Î,
            // to plain upper-case letters; any other character is left as is.
            return text
                .Replace('Ș', 'S').Replace('ș', 'S').Replace('Ş', 'S').Replace('ş', 'S')
                .Replace('Ț', 'T').Replace('ț', 'T').Replace('Ţ', 'T').Replace('ţ', 'T')
                .Replace('Ă', 'A').Replace('ă', 'A').Replace('Â', 'A').Replace('â', 'A')
                .Replace('Î', 'I').Replace('î', 'I');
        }
    }
}
