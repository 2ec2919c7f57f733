/*
 * Parses a PDF held as a byte array into a map from object numbers to xref entries, then reads
 * objects lazily on request and caches them. Citeste(byte[]) first walks the chain of xref
 * sections that starts after the last baa.cal.aep() marker. If that walk throws, or the trailer's
 * root reference does not resolve to a dictionary, it rebuilds the map by scanning the whole file
 * for object headers. Obiect reads an object either directly from the file or from an object
 * stream; each object stream is decoded once through Decodeaza and its header is indexed in
 * _fluxuri. Pagini and CampuriSemnatura build on this: they walk the page tree and the form field
 * tree, and match each signature widget to a page index.
 */
namespace VelviLin.Core.PdfEditor.Semnare
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.IO.Compression;

    /// <summary>
    /// Citirea structurii unui fișier PDF: tabelul de referințe încrucișate (xref clasic sau flux, cu /XRefStm și /Prev),
    /// fiecare obiect, fluxurile comprimate (Flate + filtru PNG de predicție), paginile și câmpurile de semnătură.
    /// </summary>
    /// <remarks>
    /// Dacă xref lipsește sau e alterat, tabela se reconstruiește prin scanarea întregului document.
    /// </remarks>
    public sealed class StructuraPdf
    {
        /// <summary>
        /// ReconstruiesteXref parses groups 1 and 2 of each match as the object number and
        /// generation, and uses the match index as the object's offset.
        /// </summary>
        private static readonly Regex AntetObiect = new(baa.cal.aFd(), RegexOptions.Compiled);

        private readonly byte[] _octeti;
        /// <summary>
        /// In Sectiune, the first entry written for a number is kept, so the newest section read
        /// wins. In ReconstruiesteXref, later matches overwrite earlier ones.
        /// </summary>
        private readonly Dictionary<int, IntrareXref> _xref = [];
        /// <summary>
        /// Holds only non-null results. ReconstruiesteXref clears it, because objects already
        /// cached may have been read from wrong offsets.
        /// </summary>
        private readonly Dictionary<int, ObPdf> _cache = [];
        /// <summary>
        /// Keyed by the object stream's number. Coloane holds the object numbers from the stream
        /// header, and Decalaje holds their offsets relative to Primul.
        /// </summary>
        private readonly Dictionary<int, (byte[] Date, int[] Coloane, int[] Decalaje, int Primul)> _fluxuri = [];

        public byte[] Octeti { get { return _octeti; } }
        public ObDictionar Trailer { get; private set; } = new();
        public long UltimulXref { get; private set; }
        public bool XrefFlux { get; private set; }
        /// <summary>
        /// The larger of the trailer's size value and one past the highest object number in _xref.
        /// </summary>
        public int Marime { get; private set; }

        /// <summary>True dacă documentul are dicționarul /Encrypt în trailer.</summary>
        public bool EsteCriptat { get { return Trailer[baa.cal.aeo()] != null; } }

        private StructuraPdf(byte[] d) { _octeti = d; }

        /// <summary>
        /// Citește structura unui document: mai întâi pe calea cu xref, iar dacă eșuează sau trailer-ul
        /// nu are descriptor de bază, reconstruiește tabela prin scanarea întregului document.
        /// </summary>
        public static StructuraPdf Citeste(byte[] octeti)
        {
            StructuraPdf s = new(octeti);
            // Only these four exception types trigger the rebuild; any other exception propagates
            // to the caller.
            try { s.Citeste(); }
            catch (Exception e) when (e is FormatException or InvalidDataException or IndexOutOfRangeException or ArgumentException)
            {
                s.ReconstruiesteXref();
            }
            // A read that succeeded is still rebuilt when the root entry is not a reference or
            // does not resolve to a dictionary, for example when the xref offsets point at the
            // wrong bytes.
            if (s.Trailer[baa.cal.hy()] is not ObRef || s.Obiect(((ObRef)s.Trailer[baa.cal.hy()]).Numar) is not ObDictionar)
            {
                s.ReconstruiesteXref();
            }
            // The rebuild may have synthesized the root reference by scanning for a catalog; if it
            // still found none, the document cannot be used.
            if (s.Trailer[baa.cal.hy()] is not ObRef)
            {
                throw new FormatException(baa.cal.aeP());
            }
            return s;
        }

        /// <summary>Referința obiectului de bază, obligatorie pentru orce document rezonabil.</summary>
        public ObRef RadacinaRef { get { return (ObRef)Trailer[baa.cal.hy()]; } }

        /// <summary>Dicționarul catalog al documentului.</summary>
        public ObDictionar Catalog
        {
            // Dictionar also accepts a stream, so a root that resolves to a stream yields that
            // stream's dictionary instead of throwing.
            get { return Dictionar(RadacinaRef) ?? throw new FormatException(baa.cal.aFb()); }
        }

        // ------------------------------------------------------------------ structură

        /// <summary>Calea normală: xref clasic sau flux xref, urmând /XRefStm și ramura /Prev.</summary>
        private void Citeste()
        {
            // The first search covers only the last 2048 bytes. If nothing is found there, ultim
            // is -1 and the loop's first search starts at offset 8, so the scan effectively covers
            // the whole file. Either way, the loop keeps searching forward until it reaches the
            // last occurrence.
            int poz = CititorObiecte.Cauta(_octeti, baa.cal.aep(), Math.Max(0, _octeti.Length - 2048));
            int ultim = poz;
            while ((poz = CititorObiecte.Cauta(_octeti, baa.cal.aep(), ultim + 9)) >= 0)
            {
                ultim = poz;
            }
            if (ultim < 0)
            {
                throw new FormatException(baa.cal.aeQ());
            }
            CititorObiecte ct = new(_octeti, ultim + 9);
            // long.Parse throws FormatException on a non-numeric token, and the static Citeste
            // catches that and rebuilds the map.
            UltimulXref = long.Parse(ct.Cuvant(), CultureInfo.InvariantCulture);
            // Offsets already visited, or outside the file, end the walk instead of throwing, so a
            // cyclic chain of previous sections cannot loop forever.
            HashSet<long> vazute = [];
            long? poz3 = UltimulXref;
            bool primul = true;
            while (poz3.HasValue)
            {
                long sectiune = poz3.Value;
                if (sectiune < 0 || sectiune >= _octeti.Length || !vazute.Add(sectiune))
                {
                    break;
                }
                (ObDictionar tr, bool flux) = this.Sectiune((int)sectiune);
                // Only the newest section supplies Trailer and XrefFlux; older sections only add
                // entries that are not yet in _xref.
                if (primul)
                {
                    Trailer = tr;
                    XrefFlux = flux;
                    primul = false;
                }
                // The stream offset is added to vazute so that a later chain link pointing at the
                // same offset is not read twice. The trailer returned for that stream is
                // discarded.
                if (tr[baa.cal.aeq()] is ObNumar sub && vazute.Add(sub.Intreg))
                {
                    // Fluxul xref suplimentar (/XRefStm) al fișierelor hibride se citește imediat după secțiunea clasică.
                    this.Sectiune((int)sub.Intreg);
                }
                // A missing or non-numeric entry gives null, which ends the loop.
                poz3 = (tr[baa.cal.aeR()] as ObNumar)?.Intreg;
            }
            // Example: a trailer size of 10 with object 14 in _xref gives Marime = max(10, 15) =
            // 15.
            Marime = Math.Max(
                (int)((Trailer[baa.cal.aer()] as ObNumar)?.Intreg ?? 0),
                _xref.Count == 0 ? 0 : _xref.Keys.Max() + 1);
        }

        /// <summary>Citește o secțiune xref: clasică (tabel + trailer) sau flux. Întoarce trailerul și tipul.</summary>
        private (ObDictionar Trailer, bool Flux) Sectiune(int poz)
        {
            CititorObiecte ct = new(_octeti, poz);
            // This branch handles a classic table; any other content at poz is parsed below as an
            // xref stream object.
            if (ct.Urmeaza(baa.cal.aeS()))
            {
                ct.Cuvant();
                while (true)
                {
                    // When the next token equals baa.cal.aes(), the token is consumed and the
                    // object after it must be a dictionary; that dictionary ends the section.
                    if (ct.Cuvant(false) == baa.cal.aes())
                    {
                        ct.Cuvant();
                        return (ct.Citeste() as ObDictionar ?? throw new FormatException(baa.cal.aeT()), false);
                    }
                    // Each subsection header gives the first object number and a count; n rows of
                    // offset, generation and flag follow. Example: a header of "3 2" followed by
                    // two rows covers objects 3 and 4.
                    int primul = int.Parse(ct.Cuvant(), CultureInfo.InvariantCulture);
                    int n = int.Parse(ct.Cuvant(), CultureInfo.InvariantCulture);
                    for (int i = 0; i < n; i++)
                    {
                        long dz = long.Parse(ct.Cuvant(), CultureInfo.InvariantCulture);
                        int gen = int.Parse(ct.Cuvant(), CultureInfo.InvariantCulture);
                        string fl = ct.Cuvant();
                        int o = primul + i;
                        if (!_xref.ContainsKey(o))
                        {
                            // A flag equal to baa.cal.aet() gives a type 1 entry with the offset.
                            // Any other flag gives a free entry that keeps only the generation.
                            _xref[o] = fl == baa.cal.aet() ? new IntrareXref(1, dz, gen) : new IntrareXref(0, 0, gen);
                        }
                    }
                }
            }
            // The offset must hold a stream whose type name equals baa.cal.aeU(); anything else
            // raises FormatException, which the static Citeste treats as a reason to rebuild.
            ObFlux f = ct.CitesteObiectIndirect().Item3 as ObFlux;
            if (f == null || f.Dictionar.Nume(baa.cal.aEr()) != baa.cal.aeU())
            {
                throw new FormatException(baa.cal.aeu());
            }
            ObDictionar tr = f.Dictionar;
            int[] w = ((ObTablou)tr[baa.cal.aeV()]).Elemente.Select(e => (int)((ObNumar)e).Intreg).ToArray();
            byte[] date = Decodeaza(f);
            // The index array lists pairs of first object number and count. Without it, the stream
            // covers objects 0 to size-1.
            int[] ind = tr[baa.cal.aev()] is ObTablou ai
                ? ai.Elemente.Select(e => (int)((ObNumar)e).Intreg).ToArray()
                : [0, (int)((ObNumar)tr[baa.cal.aer()]).Intreg];
            int dim = w.Sum();
            int poz2 = 0;
            for (int k = 0; k + 1 < ind.Length; k += 2)
            {
                // A row is read only while a full row of dim bytes remains, so truncated data
                // yields fewer entries instead of reading past the end.
                for (int j = 0; j < ind[k + 1] && poz2 + dim <= date.Length; j++)
                {
                    int o = ind[k] + j;
                    if (!_xref.ContainsKey(o))
                    {
                        // If the first field has width 0, the type defaults to 1. Example: widths
                        // [1 2 1] and row 01 00 1A 00 give type 1, offset 26, generation 0. For
                        // type 2, the stream number goes into Pozitie and the third field goes
                        // into Generatie.
                        int tip = (int)BigEndian(0, 1);
                        _xref[o] = tip switch
                        {
                            1 => new IntrareXref(1, BigEndian(1, 0), (int)BigEndian(2, 0)),
                            2 => new IntrareXref(2, BigEndian(1, 0), (int)BigEndian(2, 0)),
                            _ => new IntrareXref(0, 0, (int)BigEndian(2, 0)),
                        };
                    }
                    // poz2 advances for every row, including rows skipped because the object
                    // already has an entry, so later rows stay aligned.
                    poz2 += dim;
                }
            }
            return (tr, true);

            // Câmpul indicat al rândului curent, big-endian; un câmp de lățime 0 ia valoarea implicită.
            long BigEndian(int camp, long valImplicita)
            {
                if (w[camp] == 0)
                {
                    return valImplicita;
                }
                long v = 0;
                // The field starts after the widths of all earlier fields. For widths [1 2 1],
                // field 2 starts at poz2 + 3.
                int start = poz2 + w.Take(camp).Sum();
                for (int i = 0; i < w[camp]; i++)
                {
                    v = v << 8 | date[start + i];
                }
                return v;
            }
        }

        /// <summary>Reconstruire completă din toate antetele obiectelor; ultima apariție a fiecărui obiect câștigă.</summary>
        private void ReconstruiesteXref()
        {
            // Both maps are cleared so that nothing found by the failed walk survives, since its
            // offsets may be wrong.
            _xref.Clear();
            _cache.Clear();
            // Latin1 maps each byte to exactly one char, so regex match indexes equal byte offsets
            // in _octeti.
            string linii = Encoding.Latin1.GetString(_octeti);
            foreach (Match m in AntetObiect.Matches(linii))
            {
                // Matches arrive in file order, so an object defined several times ends up at its
                // last offset.
                _xref[int.Parse(m.Groups[1].Value)] = new IntrareXref(1, m.Index, int.Parse(m.Groups[2].Value));
            }
            Trailer = new ObDictionar();
            // Only the last occurrence is parsed. If it cannot be parsed, Trailer stays an empty
            // dictionary and the root is searched for below.
            int tr = linii.LastIndexOf(baa.cal.aes(), StringComparison.Ordinal);
            if (tr >= 0)
            {
                try
                {
                    CititorObiecte ct = new(_octeti, tr + 7);
                    if (ct.Citeste() is ObDictionar trailer)
                    {
                        Trailer = trailer;
                    }
                }
                catch (FormatException)
                {
                    // trailer tăiat — se va căuta radăcina direct
                }
            }
            // Obiect here reads from the rebuilt map. The first object, by ascending number, whose
            // type name equals baa.cal.aeW() becomes the root, with its generation taken from the
            // scan.
            if (Trailer[baa.cal.hy()] is not ObRef)
            {
                foreach (int n in _xref.Keys.OrderBy(k => k))
                {
                    if (Obiect(n) is ObDictionar d && d.Nume(baa.cal.aEr()) == baa.cal.aeW())
                    {
                        Trailer[baa.cal.hy()] = new ObRef(n, _xref[n].Generatie);
                        break;
                    }
                }
            }
            Marime = _xref.Count == 0 ? 0 : _xref.Keys.Max() + 1;
            // UltimulXref changes only if a number can be parsed after the last marker; otherwise
            // it keeps its previous value.
            int x = linii.LastIndexOf(baa.cal.aep(), StringComparison.Ordinal);
            if (x >= 0 && long.TryParse(new CititorObiecte(_octeti, x + 9).Cuvant(), out long p))
            {
                UltimulXref = p;
            }
            // Every rebuilt entry is type 1, so the rebuilt table is never treated as stream
            // based.
            XrefFlux = false;
        }

        /// <summary>Generația unui obiect aflat direct în fișier, după xref; 0 pentru celelalte.</summary>
        public int Generatie(int numar)
        {
            // Type 2 entries store a field from the stream row in Generatie, so 0 is returned for
            // them instead. Unknown and free objects also give 0.
            return _xref.TryGetValue(numar, out IntrareXref b) && b.Tip == 1 ? b.Generatie : 0;
        }

        // ------------------------------------------------------------------ obiecte

        /// <summary>
        /// Obiectul cu numărul indicat. Dacă citirea de la poziția din xref eșuează, obiectul
        /// este căutat prin scanarea directă a documentului.
        /// </summary>
        public ObPdf Obiect(int numar)
        {
            if (_cache.TryGetValue(numar, out ObPdf o))
            {
                return o;
            }
            // Unknown numbers return null and are not cached.
            if (!_xref.TryGetValue(numar, out IntrareXref b))
            {
                return null;
            }
            ObPdf ob = null;
            try
            {
                // Type 0 entries leave ob null.
                if (b.Tip == 1)
                {
                    ob = this.Fisier((int)b.Pozitie, numar);
                }
                else if (b.Tip == 2)
                {
                    ob = this.InFlux((int)b.Pozitie, numar);
                }
            }
            catch (Exception e) when (e is FormatException or InvalidDataException or IndexOutOfRangeException or ArgumentException)
            {
                ob = null;
            }
            // The fallback scan applies only to objects stored directly in the file. A failure
            // inside an object stream simply returns null.
            if (ob == null && b.Tip == 1)
            {
                ob = this.Scanat(numar);
            }
            // Null results are not cached, so a later call tries the read again.
            if (ob != null)
            {
                _cache[numar] = ob;
            }
            return ob;
        }

        private ObPdf Fisier(int poz, int numar)
        {
            if (poz < 0 || poz >= _octeti.Length)
            {
                return null;
            }
            // Lungime is passed so that a stream length given as a reference can be resolved; it
            // calls back into Obiect.
            CititorObiecte ct = new(_octeti, poz, this.Lungime);
            (int nr, _, ObPdf ob) = ct.CitesteObiectIndirect();
            // If the header at the offset names a different object number, the offset is treated
            // as wrong, and null lets Obiect fall back to Scanat.
            return nr == numar ? ob : null;
        }

        /// <summary>Ultima versiune a antetului indicat, căutată prin tot fișierul — când poziția din xref nu e validă.</summary>
        private ObPdf Scanat(int numar)
        {
            // The pattern is built from the object number between two fixed fragments. It matches
            // inside stream data too, which is why matches are tried from the last one back.
            string model = baa.cal.aew() + numar + baa.cal.aeX();
            MatchCollection ocurente = new Regex(model).Matches(Encoding.Latin1.GetString(_octeti));
            for (int i = ocurente.Count - 1; i >= 0; i--)
            {
                try
                {
                    // A match whose header names another number returns null here and ends the
                    // search; only a FormatException moves on to the earlier match.
                    return this.Fisier(ocurente[i].Index, numar);
                }
                catch (FormatException)
                {
                    // antet neavenit — fluxurile binare pot contine text incidental
                }
            }
            return null;
        }

        private long? Lungime(ObRef r)
        {
            // A length that is not a number gives null.
            return Obiect(r.Numar) is ObNumar n ? n.Intreg : null;
        }

        /// <summary>Obiect indicat dintr-un flux de obiecte comprimat.</summary>
        private ObPdf InFlux(int fluxNr, int numar)
        {
            // The first request for a stream decodes it and parses its header of n pairs (object
            // number, relative offset). Later requests reuse the cached result.
            if (!_fluxuri.TryGetValue(fluxNr, out (byte[] Date, int[] Coloane, int[] Decalaje, int Primul) fl))
            {
                if (Obiect(fluxNr) is not ObFlux of)
                {
                    return null;
                }
                byte[] date = Decodeaza(of);
                int n = (int)((ObNumar)of.Dictionar[baa.cal.mD()]).Intreg;
                int prim = (int)((ObNumar)of.Dictionar[baa.cal.aex()]).Intreg;
                // A negative count, or a count larger than the decoded byte count, rejects the
                // stream.
                if (n < 0 || n > date.Length)
                {
                    return null;
                }
                CititorObiecte ct = new(date, 0);
                int[] nr = new int[n];
                int[] dc = new int[n];
                for (int i = 0; i < n; i++)
                {
                    nr[i] = int.Parse(ct.Cuvant(), CultureInfo.InvariantCulture);
                    dc[i] = int.Parse(ct.Cuvant(), CultureInfo.InvariantCulture);
                }
                fl = (date, nr, dc, prim);
                _fluxuri[fluxNr] = fl;
            }
            int idx = Array.IndexOf(fl.Coloane, numar);
            // The object is found by number, not by index. Example: Primul 40 with a stored offset
            // of 12 starts reading at byte 52.
            return idx < 0 ? null : new CititorObiecte(fl.Date, fl.Primul + fl.Decalaje[idx], this.Lungime).Citeste();
        }

        // ------------------------------------------------------------------ valori

        /// <summary>Rezolvă o referință (cel mult 32 de niveluri) la valoarea efectivă.</summary>
        public ObPdf Rezolva(ObPdf o)
        {
            // A reference cycle stops after 32 steps and returns the last ObRef, so callers
            // expecting a dictionary get none. A missing object gives null.
            for (int i = 0; i < 32 && o is ObRef r; i++)
            {
                o = Obiect(r.Numar);
            }
            return o;
        }

        /// <summary>Dicționarul eventual al valorii indicate (rezolvată), sau null.</summary>
        public ObDictionar Dictionar(ObPdf o)
        {
            ObPdf d = Rezolva(o);
            return d is ObDictionar dd ? dd : (d as ObFlux)?.Dictionar;
        }

        /// <summary>
        /// Datele decodate efectiv ale unui flux — FlateDecode, cu predicție PNG (None/Sub/Up/Average/Paeth)
        /// când /Predictor este cel puțin 10. Alte filtre produc InvalidDataException.
        /// </summary>
        public static byte[] Decodeaza(ObFlux flux)
        {
            // The filter may be a single name or a one-element array. No filter, or an empty
            // array, returns the raw data; a longer array throws.
            string f = flux.Dictionar[baa.cal.aei()] switch
            {
                ObNume n => n.Valoare,
                ObTablou t when t.Elemente.Count == 1 && t.Elemente[0] is ObNume nn => nn.Valoare,
                ObTablou t when t.Elemente.Count == 0 => null,
                null => null,
                _ => throw new InvalidDataException(baa.cal.aeY()),
            };
            byte[] date = flux.Date;
            if (f == null)
            {
                return date;
            }
            // The two accepted names, baa.cal.aeJ() and baa.cal.aey(), are both decoded with zlib.
            if (f != baa.cal.aeJ() && f != baa.cal.aey())
            {
                // filtre neacceptate (DCT, CCITT, JBIG2...)
                throw new InvalidDataException(baa.cal.aeZ() + f + baa.cal.aez());
            }
            using (MemoryStream brut = new(date))
            using (ZLibStream zls = new(brut, CompressionMode.Decompress))
            using (MemoryStream iesire = new())
            {
                try
                {
                    // If the stream is truncated, the part already inflated is kept. If nothing
                    // was inflated, the exception propagates.
                    zls.CopyTo(iesire);
                }
                catch (InvalidDataException) when (iesire.Length > 0)
                {
                    // flux trunchiat — se folosește partea deja decodată
                }
                date = iesire.ToArray();
            }
            // The parameters may be a dictionary or an array whose first element is the
            // dictionary.
            ObDictionar dp = (flux.Dictionar[baa.cal.aFA()] as ObDictionar) ?? (flux.Dictionar[baa.cal.aFA()] is ObTablou tp && tp.Elemente.Count > 0 ? tp.Elemente[0] as ObDictionar : null);
            // A missing predictor defaults to 1; any value below 10 returns the inflated data
            // unchanged.
            if ((int)((dp?[baa.cal.aFa()] as ObNumar)?.Intreg ?? 1) < 10)
            {
                return date;
            }
            // The value read here, defaulting to 1, is used as the row width in bytes.
            int dim = (int)((dp?[baa.cal.aFB()] as ObNumar)?.Intreg ?? 1);
            return Depredictie(date, dim);
        }

        /// <summary>Inversarea predicției PNG pe rânduri de câte <paramref name="dim"/> octeți (algoritmii None/Sub/Up/Average/Paeth).</summary>
        private static byte[] Depredictie(byte[] date, int dim)
        {
            int lat = dim + 1;
            // Each row is one algorithm byte followed by dim data bytes, and a trailing partial
            // row is dropped. Example: dim 4 and 11 bytes give 2 rows and 8 output bytes.
            byte[] rez = new byte[date.Length / lat * dim];
            byte[] p = new byte[dim];
            for (int r = 0; r < date.Length / lat; r++)
            {
                byte alg = date[r * lat];
                byte[] linie = new byte[dim];
                for (int i = 0; i < dim; i++)
                {
                    int x = date[r * lat + 1 + i];
                    // The left and upper-left neighbours are 0 at the start of a row. The row
                    // above is all zeros for the first row. The left neighbour is the previous
                    // byte, so one byte per pixel is assumed.
                    int st = i > 0 ? linie[i - 1] : 0;
                    int su = p[i];
                    int sus = i > 0 ? p[i - 1] : 0;
                    // Algorithm bytes outside 1 to 4 copy the data unchanged.
                    linie[i] = alg switch
                    {
                        1 => (byte)(x + st),
                        2 => (byte)(x + su),
                        3 => (byte)(x + ((st + su) / 2)),
                        4 => (byte)(x + Paeth(st, su, sus)),
                        _ => (byte)x,
                    };
                }
                Array.Copy(linie, 0, rez, r * dim, dim);
                // The decoded row becomes the row above for the next iteration.
                p = linie;
            }
            return rez;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            // Example: a=10, b=20, c=15 gives p=15, pa=5, pb=5, pc=0, so c is returned.
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        // ------------------------------------------------------------------ formulare și pagini

        /// <summary>Toate câmpurile de semnătură, prin parcurgerea /AcroForm /Fields.</summary>
        public List<CampSemnatura> CampuriSemnatura()
        {
            List<CampSemnatura> rezultat = [];
            // A missing form or a missing field array gives an empty list.
            ObDictionar af = this.Dictionar(this.Catalog[baa.cal.aeF()]);
            if (af is null)
            {
                return rezultat;
            }
            ObTablou campuri = this.Rezolva(af[baa.cal.aeK()]) as ObTablou;
            if (campuri is null)
            {
                return rezultat;
            }
            List<(ObRef Pagina, ObDictionar Dict)> pagini = this.Pagini();
            // One set is shared across all top-level fields, so a field reachable twice is
            // reported once.
            HashSet<int> vazute = [];
            foreach (ObPdf el in campuri.Elemente)
            {
                this.Camp(el, baa.cal.v(), null, 0, pagini, vazute, rezultat);
            }
            return rezultat;
        }

        private void Camp(ObPdf element, string prefix, string mostenitTip, int adanc, List<(ObRef Pagina, ObDictionar Dict)> pagini, HashSet<int> vazute, List<CampSemnatura> rezultat)
        {
            // Only references are followed, so direct dictionaries are skipped. Depth is capped at
            // 32.
            if (element is not ObRef r || adanc > 32 || !vazute.Add(r.Numar))
            {
                return;
            }
            ObDictionar d = this.Dictionar(r);
            if (d == null)
            {
                return;
            }
            // A missing partial name becomes baa.cal.v().
            string nume = (Rezolva(d[baa.cal.lJ()]) as ObSir)?.Text ?? baa.cal.v();
            // Names join with baa.cal.az(). An empty prefix gives the name alone, and an empty
            // name gives the prefix alone.
            string complet = string.IsNullOrEmpty(prefix) ? nume : (string.IsNullOrEmpty(nume) ? prefix : prefix + baa.cal.az() + nume);
            // A type missing here is inherited from the nearest ancestor that had one.
            string tip = d.Nume(baa.cal.aEt()) ?? mostenitTip;
            // Copiii cu nume propriu (/T) sunt câmpuri în sine; altfel copiii sunt widgeturile câmpului curent.
            ObTablou copii = this.Rezolva(d[baa.cal.aFE()]) as ObTablou;
            // If any child has its own name, all children are recursed into as fields, and this
            // node is not reported itself.
            if (copii is not null && copii.Elemente.Any(copil => this.Dictionar(copil)?[baa.cal.lJ()] != null))
            {
                foreach (ObPdf c in copii.Elemente)
                {
                    this.Camp(c, complet, tip, adanc + 1, pagini, vazute, rezultat);
                }
                return;
            }
            // Only fields whose type equals baa.cal.aEU() are reported.
            if (tip != baa.cal.aEU())
            {
                return;
            }
            ObRef widgetRef = r;
            ObDictionar camp = d;
            // When the children are widgets, the first child supplies the rectangle and the page.
            // The field keeps its own number r.
            if (this.Rezolva(d[baa.cal.aFE()]) is ObTablou kidsWidget && kidsWidget.Elemente.FirstOrDefault() is ObRef kidNested)
            {
                ObDictionar kidDict = this.Dictionar(kidNested);
                if (kidDict is not null)
                {
                    widgetRef = kidNested;
                    camp = kidDict;
                }
            }
            ObTablou ptabel = this.Rezolva(camp[baa.cal.aEu()]) as ObTablou;
            // A rectangle without exactly 4 elements gives Rect.Empty.
            Rect dr = ptabel is not null && ptabel.Elemente.Count == 4 ? this.DinTablou(ptabel) : Rect.Empty;
            int? pn = null;
            if (camp[baa.cal.pm()] is ObRef pr)
            {
                // The page index is zero-based and comes from the list built by Pagini, matched by
                // object number.
                int i = pagini.FindIndex(p => p.Pagina.Numar == pr.Numar);
                if (i >= 0)
                {
                    pn = i;
                }
            }
            if (pn == null)
            {
                // Widgetul poate fi listat doar din /Annots al paginii (fără /P propriu).
                for (int i = 0; i < pagini.Count && pn == null; i++)
                {
                    if (this.Rezolva(pagini[i].Dict[baa.cal.aee()]) is ObTablou ann && ann.Elemente.Any(el => el is ObRef ar && ar.Numar == widgetRef.Numar))
                    {
                        pn = i;
                    }
                }
            }
            // Records the field number, the full name, the page index or null, the rectangle, the
            // entry under baa.cal.aEV() only when it is a reference, and the widget number.
            rezultat.Add(new CampSemnatura(r.Numar, complet, pn, dr, d[baa.cal.aEV()] as ObRef, widgetRef.Numar));
        }

        /// <summary>Paginile documentului, în ordine, cu dicționarele lor.</summary>
        public List<(ObRef Pagina, ObDictionar Dict)> Pagini()
        {
            List<(ObRef, ObDictionar)> pagini = [];
            HashSet<int> vazute = [];
            // The catalog entry under baa.cal.aFC() is the tree's root.
            this.Arbore(this.Catalog[baa.cal.aFC()], 0, vazute, pagini);
            return pagini;
        }

        private void Arbore(ObPdf nod, int adanc, HashSet<int> vazute, List<(ObRef, ObDictionar)> pagini)
        {
            // Depth is capped at 64, and vazute stops cycles and nodes listed twice.
            if (nod is not ObRef r || adanc > 64 || !vazute.Add(r.Numar))
            {
                return;
            }
            ObDictionar d = this.Dictionar(r);
            if (d == null)
            {
                return;
            }
            // A node is an inner node if its type equals baa.cal.aFC() or it has a children entry;
            // any other dictionary counts as a page.
            if (d.Nume(baa.cal.aEr()) == baa.cal.aFC() || d[baa.cal.aFE()] != null)
            {
                if (this.Rezolva(d[baa.cal.aFE()]) is ObTablou kids)
                {
                    foreach (ObPdf c in kids.Elemente)
                    {
                        this.Arbore(c, adanc + 1, vazute, pagini);
                    }
                }
            }
            else
            {
                // Leaves are added depth first, in the order the tree lists them.
                pagini.Add((r, d));
            }
        }

        /// <summary>Valoarea moștenită a unei chei de pagină (/Resources, /MediaBox, /Rotate) urcând /Parent.</summary>
        public ObPdf Mostenit(ObDictionar pagina, string cheie)
        {
            ObDictionar d = pagina;
            // Climbs through the entry under baa.cal.aFc() for at most 64 levels; the first
            // dictionary that has the key supplies the resolved value.
            for (int i = 0; i < 64 && d != null; d = this.Dictionar(d[baa.cal.aFc()]), i++)
            {
                ObPdf v = d[cheie];
                if (v != null)
                {
                    return this.Rezolva(v);
                }
            }
            return null;
        }

        /// <summary>Rotația paginii normalizată la 0/90/180/270.</summary>
        public int Rotatie(ObDictionar pagina)
        {
            // Example: -90 gives (-90 % 360 + 360) % 360 = 270, and 450 gives 90.
            return (int)((((Mostenit(pagina, baa.cal.aFD())) as ObNumar)?.Intreg ?? 0) % 360 + 360) % 360;
        }

        /// <summary>Dreptunghiul dintr-un tablou [x1 y1 x2 y2], în ordinea minim-maxim (coordinate PDF).</summary>
        public Rect DinTablou(ObTablou t)
        {
            double[] v = [this.Numar(t, 0), this.Numar(t, 1), this.Numar(t, 2), this.Numar(t, 3)];
            // Example: [100 50 20 80] gives x 20, y 50, width 80, height 30.
            return new Rect(Math.Min(v[0], v[2]), Math.Min(v[1], v[3]), Math.Abs(v[2] - v[0]), Math.Abs(v[3] - v[1]));
        }

        private double Numar(ObTablou t, int i)
        {
            // References are resolved, and non-numeric elements count as 0.
            return (Rezolva(t.Elemente[i]) as ObNumar)?.Valoare ?? 0;
        }

        // ------------------------------------------------------------------ xref

        /// <summary>Înregistrarea de xref: 0 = liber, 1 = în fișier (Pozitie = offset), 2 = într-un flux de obiecte (Pozitie = numărul fluxului).</summary>
        private readonly record struct IntrareXref(int Tip, long Pozitie, int Generatie);
    }
}
