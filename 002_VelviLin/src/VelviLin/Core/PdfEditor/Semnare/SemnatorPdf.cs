/*
 * Prepares a PDF for external signing as an incremental update, then places the externally
 * produced CMS into the reserved gap. Pregateste reads the original and reuses an unfilled
 * signature field or creates a new one. It can render a visible appearance and writes a signature
 * dictionary whose hex string is pre-filled with zeros. Ansamblu appends every new or rewritten
 * object, plus a fresh xref section and trailer, after the original bytes. The placeholder range
 * text is then overwritten in place with the real offsets around the gap. Finalizeaza needs that
 * same DocumentDeSemnat and only hex-encodes the CMS into the gap, so the byte ranges outside it
 * stay as they were.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;

using baa;

namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>Pregătirea + finalizarea semnării, pe <see cref="DocumentDeSemnat"/>.
/// Semnarea externă: aplicația nu semnează; document cu spațiu rezervat → semnătura → aplică.</summary>
public static class SemnatorPdf
{
    private const string MarcajIntervale = "[0 ********** ********** **********]";

    #region Pregătire

    public static DocumentDeSemnat Pregateste(byte[] original, CerereSemnare cerere)
    {
        var str = StructuraPdf.Citeste(original);
        if (str.EsteCriptat)
            throw new InvalidOperationException(cal.aEp());

        var ansamblu = new Ansamblu(str);
        var pagini = str.Pagini();
        // The signature dictionary's number is reserved before anything else, so the field or
        // widget built below can point to it before its bytes exist.
        int xrefSectiune = ansamblu.Rezerva();

        // --- Rezolvă câmpul și pagina. ---
        CampSemnatura? camp = null;
        int paginaNr;
        // An existing field must be found among the document's signature fields and must not
        // already have a value; otherwise preparation stops with an exception.
        if (cerere.CampExistent is { } nrExistent)
        {
            camp = str.CampuriSemnatura().FirstOrDefault(c => c.Obiect == nrExistent)
                   ?? throw new InvalidOperationException(cal.aEQ());
            if (camp.Valoare is not null)
                throw new InvalidOperationException(cal.aEq());
        }
        // A chosen existing field decides the page, and cerere.Pagina is ignored; the index is
        // zero-based and must fall inside the page list.
        paginaNr = camp?.Pagina ?? cerere.Pagina;
        if (paginaNr < 0 || paginaNr >= pagini.Count)
            throw new InvalidOperationException(cal.aER());
        var (paginaRef, paginaDict) = pagini[paginaNr];
        var dreptunghi = camp?.Dreptunghi ?? cerere.Dreptunghi;
        // Only a rectangle larger than one unit in both width and height counts as visible;
        // anything smaller gets no appearance.
        bool aratata = !dreptunghi.IsEmpty && dreptunghi.Width > 1 && dreptunghi.Height > 1;
        int rotatie = str.Rotatie(paginaDict);

        ObRef? formaAspect = null;
        if (aratata && cerere.Aspect is not null)
            formaAspect = AdaugaFormaAspect(ansamblu, cerere.Aspect, dreptunghi, rotatie);

        if (camp is null)
        {
            // --- Câmp nou: widget+camp într-un obiect, atașat paginii și formularului. ---
            var numarCamp = new ObRef(ansamblu.Rezerva(), 0);
            // Field and widget are merged into one dictionary; an invisible field gets an all-zero
            // rectangle while still pointing to its page and to the signature dictionary.
            var campNou = new ObDictionar
            {
                [cal.aEr()] = new ObNume(cal.aES()),
                [cal.aEs()] = new ObNume(cal.aET()),
                [cal.aEt()] = new ObNume(cal.aEU()),
                [cal.lJ()] = ObSir.DinText(IdentitateCamp(str)),
                [cal.pM()] = ObNumar.Din(132),
                [cal.aEu()] = aratata ? Dreptunghi(dreptunghi) : new ObTablou(Enumerable.Repeat<ObPdf>(ObNumar.Din(0), 4)),
                [cal.pm()] = paginaRef,
                [cal.aEV()] = new ObRef(xrefSectiune, 0),
            };
            if (formaAspect is not null)
            {
                campNou[cal.aEv()] = new ObDictionar { [cal.mD()] = formaAspect };
                // The rotation entry is written only for a new field that has an appearance; an
                // existing field keeps whatever its widget already has.
                if (rotatie != 0)
                    campNou[cal.aEW()] = new ObDictionar { [cal.aEF()] = ObNumar.Din(rotatie) };
            }
            ansamblu.Adauga(numarCamp.Numar, campNou);

            AdaugaAtasPagina(str, ansamblu, paginaRef, paginaDict, numarCamp);
            AdaugaLaFields(str, ansamblu, numarCamp);
        }
        else
        {
            // --- Câmpul existent: legătura spre dicționarul de semnătură, aspectul pe widget. ---
            var campRef = new ObRef(camp.Obiect, str.Generatie(camp.Obiect));
            var campDict = (str.Dictionar(campRef) ?? throw new InvalidOperationException(cal.aEw())).Copie();
            campDict[cal.aEV()] = new ObRef(xrefSectiune, 0);
            // When the field is also its own widget, the appearance goes onto that one dictionary;
            // otherwise the field dictionary is rewritten and the separate widget object is
            // rewritten with the appearance.
            if (camp.ObiectWidget == camp.Obiect)
            {
                if (formaAspect is not null)
                    campDict[cal.aEv()] = new ObDictionar { [cal.mD()] = formaAspect };
                ansamblu.Adauga(campRef.Numar, campDict, campRef.Generatie);
            }
            else
            {
                ansamblu.Adauga(campRef.Numar, campDict, campRef.Generatie);
                var widgetRef = new ObRef(camp.ObiectWidget, str.Generatie(camp.ObiectWidget));
                var widgetDict = str.Dictionar(widgetRef)!.Copie();
                if (formaAspect is not null)
                    widgetDict[cal.aEv()] = new ObDictionar { [cal.mD()] = formaAspect };
                ansamblu.Adauga(widgetRef.Numar, widgetDict, widgetRef.Generatie);
            }
            // Passing null means no field is appended to the form's list, because this field is
            // already in the tree; only the form flags may be updated.
            AdaugaLaFields(str, ansamblu, null);
        }

        // --- Dicționarul de semnătură, cu spațiu gol pentru /Contents. ---
        ansamblu.Adauga(xrefSectiune, CorpDictSemnatura(cerere));
        // The signature dictionary goes in through the byte overload of Adauga, so the zero-filled
        // hex run keeps its exact length when written.
        var octeti = ansamblu.Construieste();

        // --- Localizează spațiul rezervat și scrie /ByteRange. ---
        int pozitieHW = ansamblu.Pozitie(xrefSectiune);
        // Both searches start from the signature dictionary's offset. hSir points at the hex
        // string's opening delimiter, and sfarsit is one past its closing '>', which spans 2 +
        // 2*Spatiu bytes.
        int hCheie = CititorObiecte.Cauta(octeti, cal.aEX(), pozitieHW, -1);
        int hSir = CititorObiecte.Cauta(octeti, cal.aEx(), pozitieHW, -1) + cal.aEY().Length;
        int sfarsit = hSir + 2 + 2 * cerere.Spatiu;
        // The check that the byte before sfarsit is '>' confirms the computed end really closes
        // the reserved hex string.
        if (hCheie < 0 || hSir < pozitieHW || octeti[sfarsit - 1] != '>')
            throw new InvalidOperationException(cal.aEy());

        // Each number is left-aligned and padded to 10 characters, so the text has the same length
        // as the placeholder it replaces and no offset moves. Example: hSir 1500, sfarsit 18886,
        // total 20000 gives ranges 0..1500 and 18886..20000 (1114 bytes).
        string marcaj = $"{cal.aEZ()}{hSir,-10}{cal.V()}{sfarsit,-10}{cal.V()}{octeti.Length - sfarsit,-10}{cal.KF()}";
        if (marcaj.Length != cal.aEX().Length)
            throw new InvalidOperationException(cal.aEz());
        Encoding.ASCII.GetBytes(marcaj).CopyTo(octeti, hCheie);

        return new DocumentDeSemnat(octeti, hSir, sfarsit);
    }

    #endregion

    #region Finalizare

    /// <summary>Finalizarea semnării: primește CMS-ul semnat extern și îl copiază în spațiul rezervat; nicio modificare suplimentară a fișierului.</summary>
    public static byte[] Finalizeaza(DocumentDeSemnat document, byte[] cms)
    {
        // The gap holds two hex digits per byte between '<' and '>'. With Spatiu 8192 it is 16386
        // bytes wide, giving a capacity of (16386 - 2) / 2 = 8192 CMS bytes.
        int capacitate = (document.Sfarsit - document.Inceput - 2) / 2;
        if (cms.Length > capacitate)
            throw new SpatiuInsuficientException(cms.Length);
        // The result is a separate array, so the prepared document stays usable for another try.
        var rezultat = (byte[])document.Octeti.Clone();
        // Writing starts after the opening '<'. A CMS shorter than the capacity leaves trailing
        // '0' digits inside the string, and the total length never changes.
        Encoding.ASCII.GetBytes(Convert.ToHexString(cms)).CopyTo(rezultat, document.Inceput + 1);
        return rezultat;
    }

    #endregion

    #region Construcție

    private static byte[] CorpDictSemnatura(CerereSemnare cerere)
    {
        using var ms = new MemoryStream();
        Text(cal.aeA(), ms);
        Text(cal.aea(), ms);
        // The reserved hex string is 2 * Spatiu zero characters, one pair per byte the CMS may
        // take later.
        Text(cal.aEx() + new string('0', 2 * cerere.Spatiu) + cal.aeB(), ms);
        Text(cal.aeb(), ms);
        ScriitorObiecte.Scrie(ms, ObSir.DinText(Adnotari.AnotatorPdf.DataPdf(cerere.Data)));
        // Name, reason and location are written only when they are not null or whitespace.
        if (!string.IsNullOrWhiteSpace(cerere.Nume))
        {
            Text(cal.aeC(), ms);
            ScriitorObiecte.Scrie(ms, ObSir.DinText(cerere.Nume));
        }
        if (!string.IsNullOrWhiteSpace(cerere.Motiv))
        {
            Text(cal.aec(), ms);
            ScriitorObiecte.Scrie(ms, ObSir.DinText(cerere.Motiv));
        }
        if (!string.IsNullOrWhiteSpace(cerere.Locatie))
        {
            Text(cal.aeD(), ms);
            ScriitorObiecte.Scrie(ms, ObSir.DinText(cerere.Locatie));
        }
        Text(cal.aed(), ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Returns the first free name, counting from 1, with ordinal comparison; for example, if names
    /// ending in 1 and 2 are taken, the one ending in 3 is returned.
    /// </summary>
    private static string IdentitateCamp(StructuraPdf str)
    {
        var folosite = str.CampuriSemnatura().Select(c => c.Nume).ToHashSet(StringComparer.Ordinal);
        for (int i = 1; ; i++)
        {
            string nume = $"{cal.aeE()}{i}";
            if (!folosite.Contains(nume))
                return nume;
        }
    }

    /// <summary>
    /// Uses the corners X, Y, Right, Bottom; Rect(10, 20, 100, 40) becomes [10 20 110 60].
    /// </summary>
    private static ObTablou Dreptunghi(Rect r) => new(
    [
        ObNumar.Din(r.X),
        ObNumar.Din(r.Y),
        ObNumar.Din(r.Right),
        ObNumar.Din(r.Bottom),
    ]);

    /// <summary>
    /// There are three cases for the page's annotation entry. A reference to an array rewrites only
    /// that array object. An inline array rewrites the page. Any other value, including a missing
    /// one or a reference that does not resolve to an array, is replaced by a one-element array.
    /// </summary>
    private static void AdaugaAtasPagina(StructuraPdf str, Ansamblu ansamblu, ObRef paginaRef, ObDictionar paginaDict, ObRef campNou)
    {
        var atas = paginaDict[cal.aee()];
        if (atas is ObRef ra)
        {
            if (str.Rezolva(ra) is ObTablou ta)
            {
                // Tablou indirect: se rescrie doar tabloul, nu și pagina.
                ansamblu.Adauga(ra.Numar, new ObTablou(ta.Elemente.Append(campNou)), str.Generatie(ra.Numar));
                return;
            }
        }
        else if (atas is ObTablou tablou)
        {
            var copie = paginaDict.Copie();
            copie[cal.aee()] = new ObTablou(tablou.Elemente.Append(campNou));
            ansamblu.Adauga(paginaRef.Numar, copie, paginaRef.Generatie);
            return;
        }
        var copie2 = paginaDict.Copie();
        copie2[cal.aee()] = new ObTablou([campNou]);
        ansamblu.Adauga(paginaRef.Numar, copie2, paginaRef.Generatie);
    }

    /// <summary>
    /// The form dictionary is handled in one of three ways. When it is held by reference, that
    /// object is rewritten. When it is inline in the catalog, the catalog is rewritten. Otherwise a
    /// new object is created, and the catalog is rewritten to reference it.
    /// </summary>
    private static void AdaugaLaFields(StructuraPdf str, Ansamblu ansamblu, ObRef? campNou)
    {
        var catalog = str.Catalog;
        ObRef rad = str.RadacinaRef;
        if (catalog[cal.aeF()] is ObRef ra)
        {
            if (str.Dictionar(ra) is { } da)
            {
                // For an existing field whose flags are already 3, nothing would change, so no
                // object is rewritten.
                if (campNou is null && da[cal.aef()] is ObNumar sfv && sfv.Intreg == 3)
                    return;
                ansamblu.Adauga(ra.Numar, FormularUpdatat(da, str, ansamblu, campNou), str.Generatie(ra.Numar));
                return;
            }
        }
        else if (catalog[cal.aeF()] is ObDictionar dh)
        {
            if (campNou is null && dh[cal.aef()] is ObNumar sfv && sfv.Intreg == 3)
                return;
            var copie = catalog.Copie();
            copie[cal.aeF()] = FormularUpdatat(dh, str, ansamblu, campNou);
            ansamblu.Adauga(rad.Numar, copie, rad.Generatie);
            return;
        }
        // This is also reached when the catalog reference does not resolve to a dictionary; a new
        // form object then takes its place.
        var refAcroForm = new ObRef(ansamblu.Rezerva(), 0);
        ansamblu.Adauga(refAcroForm.Numar, FormularUpdatat(new ObDictionar(), str, ansamblu, campNou));
        var copie2 = catalog.Copie();
        copie2[cal.aeF()] = refAcroForm;
        ansamblu.Adauga(rad.Numar, copie2, rad.Generatie);
    }

    /// <summary>/AcroForm cu flag-urile de semnătură și, pentru un câmp nou, lista de câmpuri actualizată.</summary>
    private static ObDictionar FormularUpdatat(ObDictionar da, StructuraPdf str, Ansamblu ansamblu, ObRef? campNou)
    {
        var acro = da.Copie();
        // The signature flags are set to 3 whatever value they had before.
        acro[cal.aef()] = ObNumar.Din(3);
        if (campNou is null)
            return acro;                                        // câmpul exista deja în arbore
        switch (acro[cal.aeK()])
        {
            // A field list held by reference is rewritten as its own object, and the form keeps
            // the same reference to it.
            case ObRef ra when str.Rezolva(ra) is ObTablou ta:
                ansamblu.Adauga(ra.Numar, new ObTablou(ta.Elemente.Append(campNou)), str.Generatie(ra.Numar));
                break;
            case ObTablou tb:
                acro[cal.aeK()] = new ObTablou(tb.Elemente.Append(campNou));
                break;
            default:
                acro[cal.aeK()] = new ObTablou([campNou]);
                break;
        }
        return acro;
    }

    /// <summary>XObject Form cu aspectul vizibil: conținutul primei pagini din PDF-ul produs de
    /// <paramref name="aspect"/>, cu resursele copiate; rotația paginii se compensează prin matrice.</summary>
    private static ObRef AdaugaFormaAspect(Ansamblu ansamblu, Func<Size, byte[]> aspect, Rect dreptunghi, int rotatie)
    {
        // For 90 or 270 degrees, width and height are swapped before rendering; a 200x50 rectangle
        // is rendered at 50x200.
        var dim = rotatie % 180 == 0 ? dreptunghi.Size : new Size(dreptunghi.Height, dreptunghi.Width);
        var csPagina = StructuraPdf.Citeste(aspect(dim));
        // Only the first page of the rendered PDF is used. Its content streams are decoded and
        // joined with newlines so that operators from adjacent streams stay apart.
        var dictPagina = csPagina.Pagini().First().Item2;
        var fluxuri = csPagina.Rezolva(dictPagina[cal.aeG()]) switch
        {
            ObFlux f => new List<ObFlux> { f },
            ObTablou t => t.Elemente.Select(e => csPagina.Rezolva(e)).OfType<ObFlux>().ToList(),
            _ => new List<ObFlux>(),
        };
        using var ms = new MemoryStream();
        foreach (var f in fluxuri)
        {
            ms.Write(StructuraPdf.Decodeaza(f));
            ms.WriteByte((byte)'\n');
        }

        // Obiectele sursei se copiază o singură dată.
        var copiate = new Dictionary<int, ObRef>();
        // Recursive deep copy into the new document: each referenced source object gets a new
        // number once, inline arrays and dictionaries are rebuilt, and stream data is kept as it
        // is.
        ObPdf Copiaza(ObPdf valoare) => valoare switch
        {
            ObRef rf => copiate.TryGetValue(rf.Numar, out var existent) ? existent : Duce(rf),
            ObTablou tb => new ObTablou(tb.Elemente.Select(Copiaza)),
            ObDictionar dc => CopiazaDictionar(dc),
            ObFlux fl => new ObFlux((ObDictionar)Copiaza(fl.Dictionar), fl.Date),
            _ => valoare,
        };
        ObDictionar CopiazaDictionar(ObDictionar dc)
        {
            var copie = new ObDictionar();
            foreach (var (cheie, val) in dc.Intrari)
                if (cheie != cal.aFc())
                    copie[cheie] = Copiaza(val);
            return copie;
        }
        ObRef Duce(ObRef rf)
        {
            var nou = new ObRef(ansamblu.Rezerva(), 0);
            // The mapping is stored before the recursive copy, so a reference cycle back to this
            // object resolves to the new number instead of recursing forever.
            copiate[rf.Numar] = nou;                                 // înainte de Copiaza: ciclurile se opresc
            // A source number that cannot be resolved becomes a null object.
            ansamblu.Adauga(nou.Numar, Copiaza(csPagina.Obiect(rf.Numar) ?? ObNul.Instanta));
            return nou;
        }

        // Resources may be inherited from parent nodes. Without any, the form gets an empty
        // resource dictionary.
        var resurse = csPagina.Mostenit(dictPagina, cal.aeg()) is ObDictionar r0 ? (ObDictionar)Copiaza(r0) : new ObDictionar();
        var xobj = new ObDictionar
        {
            [cal.aEr()] = new ObNume(cal.aeH()),
            [cal.aEs()] = new ObNume(cal.aeh()),
            [cal.aeI()] = Dreptunghi(new Rect(0, 0, dim.Width, dim.Height)),
            [cal.aeg()] = resurse,
            [cal.aei()] = new ObNume(cal.aeJ()),
        };
        double w = dim.Width, h = dim.Height;
        // These matrices map the form's w×h box onto an h×w region for 90 and 270 degrees, and
        // onto the same box for 180. At 90, (x, y) becomes (h - y, x), so the origin moves to (h,
        // 0).
        double[]? matrice = rotatie switch
        {
            90 => [0, 1, -1, 0, h, 0],
            180 => [-1, 0, 0, -1, w, h],
            270 => [0, -1, 1, 0, 0, w],
            _ => null,
        };
        if (matrice is not null)
            xobj[cal.aej()] = new ObTablou(matrice.Select(x => (ObPdf)ObNumar.Din(x)));
        var refXobj = new ObRef(ansamblu.Rezerva(), 0);
        // The appearance stream is stored zlib-compressed by Deflate, with generation 0 as a new
        // object.
        ansamblu.Adauga(refXobj.Numar, new ObFlux(xobj, Deflate(ms.ToArray())), 0);
        return refXobj;
    }

    private static byte[] Deflate(byte[] date)
    {
        using var ms = new MemoryStream();
        // leaveOpen keeps the memory stream readable. Disposing the zlib stream first flushes the
        // compressed tail before ToArray.
        using (var zs = new ZLibStream(ms, CompressionLevel.Optimal, leaveOpen: true))
            zs.Write(date);
        return ms.ToArray();
    }

    private static void Text(string text, Stream s) => ScriitorObiecte.Text(s, text);

    #endregion

    #region Ansamblu

    /// <summary>Ansamblu de update incremental: obiectele noi sau rescrise se adaugă după octeții originali,
    /// urmate de xref (tabel în text sau flux, cu segmente contigue) și de trailer legat de secțiunea precedentă.</summary>
    private sealed class Ansamblu
    {
        private readonly StructuraPdf str;
        /// <summary>
        /// Objects are keyed by number and sorted, so they are written in ascending order. Each is
        /// stored already serialized, and adding the same number again replaces the earlier bytes.
        /// </summary>
        private readonly SortedDictionary<int, (int Generatie, byte[] Date)> _obiecte = [];
        /// <summary>
        /// Filled by Construieste: the byte offset of each written object and, for xref streams, of
        /// the xref object itself.
        /// </summary>
        private readonly Dictionary<int, int> _pozitii = [];
        private int _urmator;

        public Ansamblu(StructuraPdf str)
        {
            this.str = str;
            // New numbers start at the original size, one past the highest object number the
            // original xref declares.
            _urmator = str.Marime;
        }

        /// <summary>Rezervă numărul următorului obiect nou.</summary>
        public int Rezerva() => _urmator++;

        public void Adauga(int numar, ObPdf valoare, int generatie = 0) =>
            _obiecte[numar] = (generatie, ScriitorObiecte.Octeti(valoare));

        /// <summary>Octeți deja scriși — tehnica „spațiu gol" pentru /Contents.</summary>
        public void Adauga(int numar, byte[] octeti) => _obiecte[numar] = (0, octeti);

        /// <summary>Offsetul obiectului după <see cref="Construieste"/> — necesar pentru ByteRange.</summary>
        public int Pozitie(int numar) => _pozitii[numar];

        public byte[] Construieste()
        {
            using var f = new MemoryStream();
            f.Write(str.Octeti);
            // A newline is added when the original does not end with one, so the first appended
            // object starts on its own line.
            if (str.Octeti.Length != 0 && str.Octeti[^1] != '\n' && str.Octeti[^1] != '\r')
                f.WriteByte((byte)'\n');
            foreach (var (numar, (generatie, date)) in _obiecte)
            {
                _pozitii[numar] = (int)f.Position;
                Text($"{numar}{cal.V()}{generatie}{cal.BAG()}", f);
                f.Write(date);
                Text(cal.BAg(), f);
            }
            var trailer = new ObDictionar();
            // Three entries are carried over from the original trailer. The previous-section entry
            // is then pointed at the original's last xref offset, linking this update to it.
            foreach (string cheie in new[] { cal.hy(), cal.EF(), cal.e() })
                if (str.Trailer[cheie] is { } val)
                    trailer[cheie] = val;
            trailer[cal.aeR()] = ObNumar.Din(str.UltimulXref);
            long xrefPozitie = f.Position;
            if (str.XrefFlux)
            {
                // The xref stream takes the next number and is recorded among the offsets, so it
                // lists itself. The size is set after that increment.
                int xref = _urmator++;
                _pozitii[xref] = (int)xrefPozitie;
                var ordonate = _pozitii.OrderBy(k => k.Key).ToList();
                trailer[cal.aEr()] = new ObNume(cal.aeU());
                trailer[cal.aer()] = ObNumar.Din(_urmator);
                trailer[cal.aeV()] = new ObTablou([ObNumar.Din(1), ObNumar.Din(4), ObNumar.Din(2)]);
                trailer[cal.aev()] = new ObTablou(Segmente(ordonate.Select(k => k.Key)).SelectMany(g => new ObPdf[] { ObNumar.Din(g.Inceput), ObNumar.Din(g.Lung) }));
                // Each entry is 7 bytes, matching the widths 1, 4 and 2: type 1, a 4-byte offset
                // and a 2-byte generation, all big-endian.
                var date = new byte[ordonate.Count * 7];
                for (int i = 0; i < ordonate.Count; i++)
                {
                    int generatie = _obiecte.TryGetValue(ordonate[i].Key, out var o) ? o.Generatie : 0;
                    date[i * 7] = 1;
                    ScrieBigEndian(ordonate[i].Value, date, i * 7 + 1, 4);
                    ScrieBigEndian(generatie, date, i * 7 + 5, 2);
                }
                Text($"{xref}{cal.BAH()}", f);
                ScriitorObiecte.Scrie(f, new ObFlux(trailer, date));
                Text(cal.BAg(), f);
            }
            else
            {
                // The text table lists only the new or rewritten objects, grouped into contiguous
                // subsections.
                var ordonate = _pozitii.OrderBy(k => k.Key).ToList();
                Text(cal.BAh(), f);
                foreach (var (inceput, lung) in Segmente(ordonate.Select(k => k.Key)))
                {
                    Text($"{inceput}{cal.V()}{lung}{cal.je()}", f);
                    for (int n = inceput; n < inceput + lung; n++)
                        Text($"{_pozitii[n].ToString(cal.BAI())}{cal.V()}{_obiecte[n].Generatie.ToString(cal.BAi())}{cal.BAJ()}", f);
                }
                trailer[cal.aer()] = ObNumar.Din(_urmator);
                Text(cal.BAj(), f);
                ScriitorObiecte.Scrie(f, trailer);
                Text(cal.je(), f);
            }
            // The final offset points at the start of this section's xref, either the stream
            // object or the table.
            Text($"{cal.BAK()}{xrefPozitie}{cal.BAk()}", f);
            return f.ToArray();
        }

        /// <summary>Segmentele contigue pentru /Index și pentru subsecțiunile tabelului.</summary>
        private static IEnumerable<(int Inceput, int Lung)> Segmente(IEnumerable<int> numere)
        {
            int inceput = -1, lung = 0;
            foreach (int n in numere)
                if (inceput >= 0 && n == inceput + lung)
                    lung++;
                else
                {
                    if (inceput >= 0)
                        yield return (inceput, lung);
                    (inceput, lung) = (n, 1);
                }
            if (inceput >= 0)
                yield return (inceput, lung);
        }

        /// <summary>
        /// Writes the lowest byte last; 0x012345 with a length of 4 becomes 00 01 23 45.
        /// </summary>
        private static void ScrieBigEndian(long valoare, byte[] date, int offset, int lung)
        {
            for (int i = lung - 1; i >= 0; i--)
            {
                date[offset + i] = (byte)(valoare & 0xFF);
                valoare >>= 8;
            }
        }
    }

    #endregion
}
