using System.Globalization;
using System.IO;
using System.Text;

namespace VelviLin.Core.PdfEditor.Semnare
{
    /// <summary>Tablou PDF (<c>[...]</c>) — elementele sunt în <see cref="Elemente"/>.</summary>
    public sealed class ObTablou : ObPdf
    {
        /// <summary>
        /// Elements keep their read order; serialisation writes them in that order, separated by
        /// single spaces.
        /// </summary>
        public List<ObPdf> Elemente { get; } = new();
        public ObTablou() { }

        /// <summary>Tablou nou cu elementele indicate.</summary>
        public ObTablou(IEnumerable<ObPdf> elemente) => Elemente.AddRange(elemente);
    }

    /// <summary>Dicționar PDF (<c>&lt;&lt;</c> cheie-valoare <c>&gt;&gt;</c>). Păstrează ordinea intrărilor — vezi
    /// contractul <see cref="ObPdf"/>.</summary>
    public sealed class ObDictionar : ObPdf
    {
        /// <summary>
        /// A list rather than a map so that entry order survives a read-write round trip; duplicate
        /// keys can exist here when added directly to the list.
        /// </summary>
        public List<KeyValuePair<string, ObPdf>> Intrari { get; } = new();

        /// <summary>Acces prin cheie; <c>null</c> dacă lipsește. Pentru o
        /// cheie repetată se aduce prima ocurență — pentru setare, se înlocuiește prima ocurență existentă.
        /// Setarea cu valoare <c>null</c> elimină cheia.</summary>
        public ObPdf? this[string cheie]
        {
            get
            {
                foreach ((string c, ObPdf v) in Intrari) if (c == cheie) return v;
                return null;
            }
            set
            {
                // Only the first occurrence is replaced or removed, so a repeated key leaves its
                // later copies in the list.
                int existenta = Intrari.FindIndex(x => x.Key == cheie);
                if (value is null)
                {
                    if (existenta >= 0) Intrari.RemoveAt(existenta);
                }
                else if (existenta >= 0) Intrari[existenta] = new KeyValuePair<string, ObPdf>(cheie, value);
                else Intrari.Add(new KeyValuePair<string, ObPdf>(cheie, value));
            }
        }

        /// <summary>Valoarea-nume (fără "/") pentru o cheie; <c>null</c> dacă lipsește ori nu e nume.</summary>
        public string? Nume(string cheie) => this[cheie] is ObNume n ? n.Valoare : null;

        /// <summary>Copie a listei de intrări — vezi contractul <see cref="ObPdf"/>.</summary>
        public ObDictionar Copie()
        {
            var d = new ObDictionar();
            // Shallow copy: the entries are re-added, but the value objects are shared with the
            // source dictionary.
            d.Intrari.AddRange(Intrari);
            return d;
        }
    }

    /// <summary>Flux PDF (<c>dict stream … endstream</c>) — dicționarul + octeții bruți, neinterpretați.</summary>
    public sealed class ObFlux : ObPdf
    {
        public ObFlux(ObDictionar dictionar, byte[] date) { Dictionar = dictionar; Date = date; }
        public ObDictionar Dictionar { get; }
        public byte[] Date { get; }
    }

    /// <summary>Cititor al obiectelor PDF dintr-un șir de octeți (tot documentul) — cu poziție curentă,
    /// pentru a citi secvențial obiecte indirecte ("N g obj …").
    /// Tokenizare pe octeți, conform standardului: comentariile (<c>%</c> până la final de rând) sunt
    /// spațiu; <c>true</c>/<c>false</c>/<c>null</c> sunt cuvinte-cheie (nu nume); numerele sunt
    /// recunoscute strict. Citire defensivă: <see cref="FormatException"/> la PDF malformat.</summary>
    public sealed class CititorObiecte
    {
        private readonly byte[] _octeti;

        /// <summary>Rezolvă lungimea unui flux atunci când <c>/Length</c> e o referință — callerul
        /// poate rezolva prin xref; <c>null</c> = necunoscut.</summary>
        private readonly Func<ObRef, long?>? _lungime;

        /// <summary>Poziția curentă (index în <see cref="_octeti"/>).</summary>
        public int Pozitie { get; set; }

        public CititorObiecte(byte[] octeti, int pozitie = 0, Func<ObRef, long?>? lungime = null)
        {
            _octeti = octeti;
            Pozitie = pozitie;
            _lungime = lungime;
        }

        /// <summary>Spațiu alb PDF (oct. ASCII 0, 9, 10, 12, 13, 32).</summary>
        public static bool EsteSpatiu(byte b) => b is 0 or 9 or 10 or 12 or 13 or 32;

        /// <summary>Delimitator PDF.</summary>
        public static bool EsteDelimitator(byte b) => b is (byte)'(' or (byte)')' or (byte)'<' or (byte)'>'
            or (byte)'[' or (byte)']' or (byte)'{' or (byte)'}' or (byte)'/' or (byte)'%';

        /// <summary>Sfârșitul datelor.</summary>
        public bool LaSfarsit => Pozitie >= _octeti.Length;

        /// <summary>Sare peste spații și comentarii (% … final de rând).</summary>
        public void SaltaSpatii()
        {
            // A comment runs to CR or LF but the line ending itself is left for the next pass,
            // where it is skipped as whitespace.
            while (Pozitie < _octeti.Length)
            {
                byte b = _octeti[Pozitie];
                if (EsteSpatiu(b)) Pozitie++;
                else if (b == (byte)'%')
                {
                    while (Pozitie < _octeti.Length && _octeti[Pozitie] != (byte)'\n' && _octeti[Pozitie] != (byte)'\r') Pozitie++;
                }
                else return;
            }
        }

        /// <summary>Cuvânt-operator (token contiguu, oarecare caractere non-spațiu, non-delimitator)
        /// la poziția curentă, după sărirea spațiilor; NU consumă, dacă <paramref name="consuma"/> e fals.</summary>
        public string Cuvant(bool consuma = true)
        {
            SaltaSpatii();
            int start = Pozitie;
            int p = Pozitie;
            while (p < _octeti.Length && !EsteSpatiu(_octeti[p]) && !EsteDelimitator(_octeti[p])) p++;
            if (consuma) Pozitie = p;
            return Encoding.Latin1.GetString(_octeti, start, p - start);
        }

        /// <summary>Dacă textul indicat urmează (după spații) — fără consumare.</summary>
        public bool Urmeaza(string text)
        {
            SaltaSpatii();
            if (Pozitie + text.Length > _octeti.Length) return false;
            // Compares bytes against UTF-16 chars directly, so the text is expected to be ASCII.
            for (int i = 0; i < text.Length; i++) if (_octeti[Pozitie + i] != text[i]) return false;
            return true;
        }

        /// <summary>Citește o structură de obiect indirect: "N g obj …".</summary>
        public (int numar, int generatie, ObPdf obiect) CitesteObiectIndirect()
        {
            // NumberStyles.None rejects signs, so a negative object or generation number yields
            // the header error.
            if (!int.TryParse(Cuvant(), NumberStyles.None, CultureInfo.InvariantCulture, out int numar)
                || !int.TryParse(Cuvant(), NumberStyles.None, CultureInfo.InvariantCulture, out int gen)
                || Cuvant() != "obj")
                throw new FormatException("Antet de obiect invalid");
            return (numar, gen, Citeste());
        }

        /// <summary>Citește un obiect cu sărire de spații / comentarii.</summary>
        public ObPdf Citeste()
        {
            SaltaSpatii();
            if (LaSfarsit) throw new FormatException("Sfârșit neașteptat al datelor");
            byte b = _octeti[Pozitie];

            switch ((char)b)
            {
                case '/':
                {
                    // The name is stored without its slash; the writer adds it back. Escapes such
                    // as #xx are kept as written.
                    ++Pozitie;
                    int inceput = Pozitie;
                    while (Pozitie < _octeti.Length && !EsteSpatiu(_octeti[Pozitie]) && !EsteDelimitator(_octeti[Pozitie])) ++Pozitie;
                    return new ObNume(Encoding.Latin1.GetString(_octeti, inceput, Pozitie - inceput));
                }
                case '(':
                {
                    ++Pozitie;
                    int inceput = Pozitie;
                    int adanc = 1;
                    while (Pozitie < _octeti.Length)
                    {
                        byte c = _octeti[Pozitie];
                        if (c == '\\')
                        {
                            // Skipping two bytes keeps an escaped parenthesis out of the depth
                            // count; the position may then run past the end, which the clamp below
                            // absorbs.
                            Pozitie += 2; // escape — sare octetul scăpat, oricare ar fi el
                            continue;
                        }
                        if (c == '(') ++adanc;
                        else if (c == ')') { if (--adanc == 0) break; }
                        ++Pozitie;
                    }
                    // The bytes between the outer parentheses are kept raw, escapes included, so
                    // writing them back reproduces the source exactly.
                    byte[] val = _octeti[inceput..Math.Min(Pozitie, _octeti.Length)];
                    ++Pozitie; // ')'
                    return new ObSir(val, false);
                }
                // Checked before the plain '<' case so that "<<" opens a dictionary rather than a
                // hex string.
                case '<' when Pozitie + 1 < _octeti.Length && _octeti[Pozitie + 1] == '<':
                    return CitesteDictOrStream();
                case '<':
                {
                    ++Pozitie;
                    int inceput = Pozitie;
                    while (Pozitie < _octeti.Length && _octeti[Pozitie] != '>') ++Pozitie;
                    byte[] val = _octeti[inceput..Pozitie];
                    ++Pozitie; // '>'
                    return new ObSir(val, true);
                }
                case '[':
                {
                    ++Pozitie;
                    var tablou = new ObTablou();
                    while (true)
                    {
                        SaltaSpatii();
                        if (LaSfarsit) throw new FormatException("Tablou neterminat");
                        if (_octeti[Pozitie] == ']') { ++Pozitie; return tablou; }
                        tablou.Elemente.Add(Citeste());
                        // SaltaSpatii() mai sus gestionează spațiile dintre elemente.
                    }
                }
                default:
                {
                    // Numere (pozitiv/negativ cu semn, cu/fără zecimală).
                    if (b is (byte)'+' or (byte)'-' or (byte)'.' or >= (byte)'0' and <= (byte)'9')
                        return CitesteNumarSauRef();
                    // Cuvinte-cheie: true/false/null.
                    string cuv = Cuvant();
                    // Any other bare word is an error here, so operators can only be read through
                    // Cuvant.
                    return cuv switch
                    {
                        "true" => new ObBool(true),
                        "false" => new ObBool(false),
                        "null" => ObNul.Instanta,
                        _ => throw new FormatException($"Token necunoscut: '{cuv}'"),
                    };
                }
            }
        }

        private ObPdf CitesteNumarSauRef()
        {
            // Consumă numărul (cu semn + zecimală optională).
            string nTok = Cuvant();
            // NumberStyles.None rejects signs and decimal points, so "-3" or "1.5" is kept as text
            // and never treated as the start of a reference.
            if (!int.TryParse(nTok, NumberStyles.None, CultureInfo.InvariantCulture, out int intreg))
                return new ObNumar(nTok); // zecimal
            // Verifică dacă urmează un număr apoi "R" → referință: <int> <int> R.
            int undeSunt = Pozitie;
            // Two tokens of lookahead: "12 0 R" becomes a reference, while "12 0 5" is rolled back
            // so only 12 is returned.
            if (int.TryParse(Cuvant(), NumberStyles.None, CultureInfo.InvariantCulture, out int n2) && Cuvant() == "R")
                return new ObRef(intreg, n2);
            // Nu era referință: restabilește cursorul și raportează doar numărul.
            Pozitie = undeSunt;
            return new ObNumar(nTok);
        }

        /// <summary>"&lt;&lt;": dict, eventual urmat de "stream … endstream". Datele fluxului se consumă
        /// pe baza /Length (cu fallback la căutarea "endstream").</summary>
        private ObPdf CitesteDictOrStream()
        {
            Pozitie += 2; // '<<'
            var dict = new ObDictionar();
            while (true)
            {
                SaltaSpatii();
                if (LaSfarsit) throw new FormatException("Dicționar neterminat");
                if (_octeti[Pozitie] == '>' && Pozitie + 1 < _octeti.Length && _octeti[Pozitie + 1] == '>') { Pozitie += 2; break; }
                var cheie = Citeste() as ObNume ?? throw new FormatException("Dicționar: cheie invalidă");
                var valoare = Citeste();
                // Keys are stored with their leading slash stripped, and a repeated key overwrites
                // the earlier value.
                dict[cheie.Valoare] = valoare;
            }
            // "stream" trebuie să urmeze IMEDIAT (doar spații/linie: vezi §7.3.8.1)
            int dupa = Pozitie;
            // Peeks without consuming, so a dictionary not followed by "stream" leaves the cursor
            // right after ">>".
            if (Cuvant(consuma: false) != "stream")
            {
                Pozitie = dupa;
                return dict;
            }
            Cuvant(); // consumă "stream"
            // CRLF sau LF obligatoriu după 'stream' (PDF §7.3.8.1)
            if (Pozitie < _octeti.Length && _octeti[Pozitie] == (byte)'\r') Pozitie++;
            // Takes CRLF, LF or a lone CR; any other byte is counted as stream data.
            if (Pozitie < _octeti.Length && _octeti[Pozitie] == (byte)'\n') Pozitie++;
            int start = Pozitie;
            // /Length: int direct, sau referință rezolvată prin _lungime.
            long? lungime = dict["Length"] switch
            {
                ObNumar n => n.Intreg,
                ObRef r => _lungime?.Invoke(r),
                _ => null,
            };
            int finSfarsit;
            // /Length is trusted only if it stays in bounds and "endstream" really follows;
            // otherwise a wrong length would cut the data in the wrong place.
            if (lungime is { } lg && lg >= 0 && start + lg <= _octeti.Length && EsteLocEndstream(start + (int)lg))
            {
                finSfarsit = start + (int)lg;
            }
            else
            {
                // Fallback: caută "endstream".
                int gasit = Cauta(_octeti, "endstream", start);
                if (gasit < 0) throw new FormatException("Flux neterminat");
                finSfarsit = gasit;
                // Tolerează EOL înainte de endstream (PDF §7.3.8.1: CR/LF înainte).
                while (finSfarsit > start && (_octeti[finSfarsit - 1] == '\n' || _octeti[finSfarsit - 1] == '\r')) finSfarsit--;
            }
            Pozitie = finSfarsit;
            Cuvant(); // 'endstream'
            return new ObFlux(dict, _octeti[start..finSfarsit]);
        }

        // Verifică dacă lângă poziția d (presupusă sfârșit stream) vine "endstream" — tolerând
        // doar spațiu alb la distanță.
        private bool EsteLocEndstream(int d)
        {
            int n = d;
            while (n < _octeti.Length && EsteSpatiu(_octeti[n])) n++;
            // 9 is the length of "endstream".
            return n + 9 <= _octeti.Length && Encoding.Latin1.GetString(_octeti, n, 9) == "endstream";
        }

        /// <summary>Primul indice unde apare textul ASCII <paramref name="text"/> (codat Latin-1) în secvența
        /// <paramref name="o"/>, de la <paramref name="start"/>; <c>-1</c> dacă nu apare.</summary>
        public static int Cauta(byte[] o, string text, int start, int sfarsit = -1)
        {
            byte[] tinta = Encoding.Latin1.GetBytes(text);
            int sfarsitEfectiv = sfarsit < 0 ? o.Length : Math.Min(sfarsit, o.Length);
            // Math.Max keeps the span length non-negative when start lies past the end limit.
            int rel = o.AsSpan(start, Math.Max(0, sfarsitEfectiv - start)).IndexOf(tinta);
            return rel < 0 ? -1 : start + rel;
        }
    }

    /// <summary>Serializarea obiectelor PDF: <see cref="Scrie"/> / <see cref="Octeti"/>.
    /// Inversul analizatorului.</summary>
    public static class ScriitorObiecte
    {
        public static void Scrie(Stream iesire, ObPdf obiect)
        {
            switch (obiect)
            {
                case ObNume n:
                    Text(iesire, "/" + n.Valoare);
                    break;
                case ObNumar n:
                    Text(iesire, n.Text);
                    break;
                case ObSir s:
                    // String bytes are written raw between their delimiters, matching what the
                    // reader stored.
                    iesire.WriteByte(s.Hex ? (byte)'<' : (byte)'(');
                    iesire.Write(s.Brut);
                    iesire.WriteByte(s.Hex ? (byte)'>' : (byte)')');
                    break;
                case ObBool b:
                    Text(iesire, b.Valoare ? "true" : "false");
                    break;
                case ObNul:
                    Text(iesire, "null");
                    break;
                case ObRef r:
                    Text(iesire, $"{r.Numar} {r.Generatie} R");
                    break;
                case ObTablou t:
                    Text(iesire, "[");
                    for (int i = 0; i < t.Elemente.Count; i++)
                    {
                        if (i > 0) Text(iesire, " ");
                        Scrie(iesire, t.Elemente[i]);
                    }
                    Text(iesire, "]");
                    break;
                case ObDictionar d:
                    Text(iesire, "<<");
                    foreach ((string cheie, ObPdf val) in d.Intrari)
                    {
                        // Keys lack the slash in storage, so it is written back here.
                        Text(iesire, $"/{cheie} ");
                        Scrie(iesire, val);
                        Text(iesire, "\n");
                    }
                    Text(iesire, ">>");
                    break;
                case ObFlux f:
                    // dicționar cu /Length = numărul octeților, apoi octeții bruți + endstream.
                    var dupa = f.Dictionar.Copie();
                    dupa["Length"] = ObNumar.Din(f.Date.Length);
                    Scrie(iesire, dupa);
                    // LF after "stream" is the form the reader accepts before the data.
                    Text(iesire, " stream\n");
                    iesire.Write(f.Date);
                    Text(iesire, "\nendstream");
                    break;
                default:
                    throw new ArgumentException("Tip de obiect PDF nerecunoscut");
            }
        }

        /// <summary>Octeții obiectului (forma serializată).</summary>
        public static byte[] Octeti(ObPdf obiect)
        {
            using var e = new MemoryStream();
            Scrie(e, obiect);
            return e.ToArray();
        }

        /// <summary>Scrie un fragment codat în Latin-1.</summary>
        public static void Text(Stream iesire, string text)
            => iesire.Write(Encoding.Latin1.GetBytes(text));
    }
}
