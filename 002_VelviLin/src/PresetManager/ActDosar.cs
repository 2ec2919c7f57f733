/*
 * Reads and writes a one-line text record of a case act with eight fields. Citeste first strips
 * the share with one of two regexes. The persons then run up to the first '.' outside a name, and
 * the land and building references run up to the next '.'. The rest holds the date after the last
 * '/' and authority, act type and number split at the last two commas. Names enclosed in straight
 * or typographic double quotes, ⟦⟧ or {} are skipped when searching for separators. That only
 * applies when every enclosure in the text is closed; otherwise plain IndexOf is used.
 */
namespace PresetManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    public sealed class ActDosar
    {
        public ActDosar() { }
        private const char Ghilimele = '"';

        /// <summary>
        /// Field order matches the order in which Scrie writes and Citeste reads them.
        /// </summary>
        public enum Camp
        {
            Cota, Persoane, RefTeren, RefCladiri, Autoritate, TipAct, NrAct, DataAct,
        }

        /// <summary>
        /// Caracterele care nu se pot scrie într-un câmp al ACT-ului.
        /// </summary>
        public static string CaractereInterzise(Camp camp) => camp switch
        {
            Camp.Cota => baa.cal.GQ(),
            Camp.Persoane => baa.cal.Gq(),
            Camp.RefTeren => baa.cal.GR(),
            Camp.RefCladiri => baa.cal.Gr(),
            Camp.Autoritate => baa.cal.Gq(),
            Camp.TipAct => baa.cal.GS(),
            Camp.NrAct => baa.cal.Gs(),
            Camp.DataAct => baa.cal.GT(),
            _ => baa.cal.Gq(),
        };

        /// <summary>
        /// The persons text is rejected if it has a ';' anywhere, even inside a name, or a '.'
        /// outside a name, since such a '.' would end the persons field when read back.
        /// </summary>
        public static bool PersoaneleSePotScrie(string persoane) => !persoane.Contains(';') && IndexInAfaraNumelor(persoane, '.') < 0;

        public string Scrie()
        {
            // An empty or blank share is written as the default from baa.cal.Gt() rather than left
            // empty.
            string cota = string.IsNullOrWhiteSpace(Cota) ? baa.cal.Gt() : Cota;
            return baa.cal.en() + cota + baa.cal.GU() + Persoane + baa.cal.az() + RefTeren + baa.cal.Gu() + RefCladiri + baa.cal.az() + Autoritate + baa.cal.Gu() + TipAct + baa.cal.Gu() + NrAct + baa.cal.GV() + DataAct;
        }

        public static ActDosar Citeste(string text)
        {
            var act = new ActDosar();
            if (string.IsNullOrWhiteSpace(text))
            {
                return act;
            }

            string rest = text.Trim();

            // The parenthesized form is tried first; in either form group 1 is the share and group
            // 2 the remaining text. If neither matches, Cota stays empty and the whole text is
            // parsed from the persons on.
            Match match = CotaInParanteze.Match(rest);
            if (!match.Success)
            {
                match = CotaFaraParanteze.Match(rest);
            }

            if (match.Success)
            {
                act.Cota = match.Groups[1].Value;
                rest = match.Groups[2].Value;
            }

            // Example with the share already removed: "A, B.T1,C2.Aut,Tip,7/x" gives Persoane "A,
            // B", RefTeren "T1", RefCladiri "C2", DataAct "x", Autoritate "Aut", TipAct "Tip" and
            // NrAct "7".
            int sfarsitPersoane = SfarsitPersoane(rest);
            if (sfarsitPersoane < 0) // doar numele, fără identificare
            {
                act.Persoane = rest;
                return act;
            }

            act.Persoane = rest[..sfarsitPersoane];
            rest = rest[(sfarsitPersoane + 1) ..];

            // This search is plain IndexOf, not name-aware, so a '.' inside the references cuts
            // them short.
            int punct = rest.IndexOf('.');
            (act.RefTeren, act.RefCladiri) = ImparteReferinte(punct < 0 ? rest : rest[..punct]);
            if (punct < 0) // doar referințele, fără date legale
            {
                return act;
            }

            rest = rest[(punct + 1) ..];
            // The last '/' is used, so slashes earlier in the authority, type or number stay in
            // those fields.
            int bara = rest.LastIndexOf('/');
            if (bara >= 0)
            {
                act.DataAct = rest[(bara + 1) ..];
                rest = rest[..bara];
            }

            (act.Autoritate, act.TipAct, act.NrAct) = ImparteInfo(rest);

            return act;
        }

        public static int SfarsitPersoane(string setActe) => IndexInAfaraNumelor(setActe, '.');

        /// <summary>
        /// With unbalanced enclosures this splits on every comma; otherwise a comma inside a name
        /// does not split. For example, "\"X, Y\",Z" gives "\"X, Y\"" and "Z". Pieces are not
        /// trimmed.
        /// </summary>
        public static string[] ImpartePersoane(string persoane)
        {
            if (!NumeleSuntInchise(persoane))
            {
                return persoane.Split(',');
            }

            var bucati = new List<string>();
            int inceput = 0;
            int virgula;
            while ((virgula = IndexInAfaraNumelor(persoane, ',', inceput)) >= 0)
            {
                bucati.Add(persoane[inceput .. virgula]);
                inceput = virgula + 1;
            }

            bucati.Add(persoane[inceput ..]);
            return bucati.ToArray();
        }

        /// <summary>
        /// Peels whitespace-separated tokens starting with '-' off the end of one person's text. A
        /// token equal to baa.cal.Gv() (ignoring case) marks death, and all-digit tokens give the
        /// code. For example, "Pop Ion -123 -456" yields text "Pop Ion" and code "456", with a
        /// problem noted for "123". Peeling stops at the first token that is not a mark.
        /// </summary>
        public static PersoanaScrisa CitesteSemne(string bucata)
        {
            string text = (bucata ?? string.Empty).Trim();
            string cnp = null;
            bool mentiuneDeces = false;
            string problema = null;

            while (true)
            {
                // Tab and non-breaking space also count as separators.
                int inceput = text.LastIndexOfAny(new[] { ' ', '\t', '\u00A0' });
                // Whitespace inside an enclosed name ends the scan, so marks are only read after
                // the name.
                if (inceput < 0 || EInNume(text, inceput))
                {
                    break;
                }

                string semn = text[(inceput + 1) ..];
                if (semn.Length < 2 || semn[0] != '-')
                {
                    break;
                }

                string valoare = semn[1..];
                if (valoare.Equals(baa.cal.Gv(), StringComparison.OrdinalIgnoreCase))
                {
                    mentiuneDeces = true;
                }
                else if (valoare.All((c) => char.IsAsciiDigit(c)))
                {
                    // Tokens are read right to left, so the rightmost code is kept; only the first
                    // conflicting code or unknown token is recorded as the problem.
                    if (cnp != null && cnp != valoare && problema == null)
                    {
                        problema = baa.cal.GW() + valoare + baa.cal.dg() + cnp + baa.cal.aq();
                    }

                    cnp ??= valoare;
                }
                else if (problema == null)
                {
                    problema = baa.cal.Gw() + semn + baa.cal.GX();
                }

                // TrimEnd drops repeated whitespace so the next search finds the previous token.
                text = text[..inceput].TrimEnd();
            }

            return new PersoanaScrisa(text, cnp, mentiuneDeces, problema);
        }

        public string Cota { get; set; } = string.Empty;

        public string Persoane { get; set; } = string.Empty;

        public string RefTeren { get; set; } = string.Empty;

        public string RefCladiri { get; set; } = string.Empty;

        public string Autoritate { get; set; } = string.Empty;

        public string TipAct { get; set; } = string.Empty;

        public string NrAct { get; set; } = string.Empty;

        public string DataAct { get; set; } = string.Empty;
        /// <summary>
        /// The patterns come from baa.cal and are built once; Singleline lets '.' in them also
        /// match line breaks.
        /// </summary>
        private static readonly Regex CotaInParanteze = new(baa.cal.Gx(), RegexOptions.Singleline);
        private static readonly Regex CotaFaraParanteze = new(baa.cal.GY(), RegexOptions.Singleline);

        public readonly record struct PersoanaScrisa(string Text, string Cnp, bool Decedata, string Problema)
        {
            /// <summary>
            /// A recorded problem alone does not count as a mark.
            /// </summary>
            public bool AreSemne => Cnp != null || Decedata;
        }

        public static (string Teren, string Cladiri) ImparteReferinte(string referinte)
        {
            // Only the first comma splits, so "T1,C2,C3" gives land "T1" and buildings "C2,C3".
            int primaVirgula = referinte.IndexOf(',');
            return primaVirgula < 0 ? (referinte, string.Empty) : (referinte[..primaVirgula], referinte[(primaVirgula + 1) ..]);
        }

        public static (string Autoritate, string TipAct, string NrAct) ImparteInfo(string info)
        {
            // Splitting works from the right: "A,B,C,D" gives authority "A,B", type "C" and number
            // "D"; "A,B" gives "A", "B" and an empty number.
            int ultimaVirgula = info.LastIndexOf(',');
            if (ultimaVirgula < 0)
            {
                return (info, string.Empty, string.Empty);
            }

            // When the last comma is at index 0 there is nothing before it to search, so ",X"
            // gives an empty authority and type "X".
            int penultimaVirgula = ultimaVirgula == 0 ? -1 : info.LastIndexOf(',', ultimaVirgula - 1);
            return penultimaVirgula < 0
                ? (info[..ultimaVirgula], info[(ultimaVirgula + 1) ..], string.Empty)
                : (info[..penultimaVirgula], info[(penultimaVirgula + 1) .. ultimaVirgula], info[(ultimaVirgula + 1) ..]);
        }

        /// <summary>
        /// This counts every comma, so it can exceed the three parts that ImparteInfo returns.
        /// </summary>
        public static int CampuriInfo(string info) => info.Count((c) => c == ',') + 1;

        public static int IndexInAfaraNumelor(string text, char separator, int start = 0)
        {
            if (!NumeleSuntInchise(text))
            {
                return text.IndexOf(separator, start);
            }

            char închidere = '\0';
            // The scan always starts at index 0 so the enclosure state is correct at start;
            // separators before start or inside names are skipped.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (închidere != '\0')
                {
                    if (Inchide(c, închidere))
                    {
                        închidere = '\0';
                    }
                }
                else if (Inchidere(c) is { } î)
                {
                    închidere = î;
                }
                else if (c == separator && i >= start)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Dacă poziția se află într-un nume [...]
        /// </summary>
        public static bool EInNume(string text, int pozitie)
        {
            // Only characters before pozitie are scanned. An opening character at pozitie
            // therefore does not count, while a closing character at pozitie still counts as
            // inside the name.
            char închidere = '\0';
            for (int i = 0; i < Math.Min(pozitie, text.Length); i++)
            {
                char c = text[i];
                if (închidere != '\0')
                {
                    if (Inchide(c, închidere))
                    {
                        închidere = '\0';
                    }
                }
                else if (Inchidere(c) is { } î)
                {
                    închidere = î;
                }
            }

            return închidere != '\0';
        }

        /// <summary>
        /// Returns true when no enclosure is still open at the end, including text with no
        /// enclosures at all.
        /// </summary>
        public static bool NumeleSuntInchise(string text)
        {
            char închidere = '\0';
            foreach (char c in text)
            {
                if (închidere != '\0')
                {
                    if (Inchide(c, închidere))
                    {
                        închidere = '\0';
                    }
                }
                else if (Inchidere(c) is { } î)
                {
                    închidere = î;
                }
            }

            return închidere == '\0';
        }

        /// <summary>
        /// Any straight or typographic double quote opens a quote that any of them can close; '⟧'
        /// and '}' on their own open nothing.
        /// </summary>
        private static char? Inchidere(char caracter) => caracter switch
        {
            '\x22' or '\u201c' or '\u201d' or '\u201e' => '\x22',
            '⟦' => '⟧',
            '{' => '}',
            _ => null,
        };

        private static bool Inchide(char caracter, char inchidere) => inchidere == '\x22' ? caracter is '\x22' or '\u201c' or '\u201d' or '\u201e' : caracter == inchidere;
    }
}
