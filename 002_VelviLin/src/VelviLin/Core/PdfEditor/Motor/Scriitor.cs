using VelviLin.Core.PdfEditor.Adnotari;
using PdfiumNativ = A.PdfiumNative;

namespace VelviLin.Core.PdfEditor.Motor;

/// <summary>
/// Un PDF extern, daruit scriitorului prin drag&amp;drop pe o sectiune din
/// miniaturi. Dispose inchide documentul PDFium deschis pentru el.
/// </summary>
public sealed class SursaPdfExterna : IDisposable
{
    public SursaPdfExterna(string cale, byte[] continut, string? parola, DocumentPdfium document)
    {
        Cale = cale;
        Continut = continut;
        Parola = parola;
        Document = document;
    }

    public string Cale { get; }
    public byte[] Continut { get; }
    public string? Parola { get; }
    public DocumentPdfium Document { get; }

    public void Dispose() => Document.Dispose();
}

/// <summary>
/// O pagina din documentul final. <see cref="IndexSursa"/> este index
/// 0-based in document-ul sursei sale (originalul deschis in editor sau
/// documentul extern); paginile albe nu au sursa, ci MarimeAlba.
/// <see cref="Adnotari"/> sunt desenele noi peste pagina.
/// </summary>
public sealed record PaginaDeScris(
    SursaPagina Sursa,
    int IndexSursa,
    SursaPdfExterna? Externa,
    System.Windows.Size MarimeAlba,
    int RotatieGrade,
    IReadOnlyList<Adnotare> Adnotari,
    IReadOnlyList<int> IndiciDeSters)
{
    public PaginaDeScris(SursaPagina sursa, int indexSursa, SursaPdfExterna? externa,
        System.Windows.Size marimeAlba, int rotatieGrade)
        : this(sursa, indexSursa, externa, marimeAlba, rotatieGrade, Array.Empty<Adnotare>(), Array.Empty<int>())
    {
    }
}

/// <summary>
/// Motor de editare PDF pe PDFium.
///
/// Documentul rezultat se construieste dintr-o copie deschisa a originalului:
/// paginile originale folosite prima data raman pe loc, celelalte pagini
/// (reutilizari ale originalului, pagini externe, pagini albe) se adauga la
/// coada, apoi paginile se muta in ordinea ceruta si cele nefolosite se sterg.
/// Continutul original primit nu se modifica.
///
/// Tot ce atinge PDFium se face sub
/// <see cref="CitireActe.Documente.Pdf.PdfiumPartajat.Poarta"/>.
///
/// Toti parametrii de indici sunt 0-based; numerele din mesaje sunt 1-based.
/// </summary>
public static class ScriitorPdf
{
    /// <summary>
    /// Construieste bytes PDF din paginile cerute, in ordinea lor. Pe fiecare
    /// pagina se sterg elementele cerute, se deseneaza adnotarile din
    /// <c>pagini[i].Adnotari</c> si se aplica rotatia.
    /// </summary>
    public static byte[] Construieste(
        byte[] continutBaza, string? parola,
        IReadOnlyList<PaginaDeScris> pagini, bool faraSecuritate = false, bool aplatizeaza = false)
    {
        if (pagini.Count == 0)
            throw new InvalidOperationException("Documentul rezultat nu poate avea zero pagini.");

        // Aspectele adnotarilor se construiesc intr-un PDF separat; dictionarul
        // retine, pentru fiecare adnotare, indexul aspectului ei din acel PDF.
        var indexParalel = new Dictionary<Adnotare, int>(ReferenceEqualityComparer.Instance);
        // When there are no annotations to draw, aspectePdf can be null. docAspecte is then null
        // and IntPtr.Zero is passed in the context.
        byte[]? aspectePdf = AnotatorPdf.PaginiCompuse(
            pagini.SelectMany(p => p.Adnotari), indexParalel);

        lock (CitireActe.Documente.Pdf.PdfiumPartajat.Poarta)
        {
            using var documentBaza = DocumentPdfium.Deschide(continutBaza, parola, cuFormulare: false);
            using var docAspecte = aspectePdf != null
                ? DocumentPdfium.Deschide(aspectePdf, null, cuFormulare: false)
                : null;
            var contextAdnotari = new ContextAdnotari(
                docAspecte?.Maner ?? IntPtr.Zero, indexParalel, aplatizeaza);

            // Documentele externe si a doua copie a originalului se deschid doar daca e nevoie.
            var sursaExtra = new Dictionary<SursaPdfExterna, DocumentPdfium>(ReferenceEqualityComparer.Instance);
            DocumentPdfium? bazaExtra = null;
            try
            {
                // All edits go to the opened copy; the saved bytes come from this same handle.
                var documentNou = documentBaza.Maner;
                var nrBaza = PdfiumNativ.FPDF_GetPageCount(documentNou);
                // pozitia in document a fiecarei pagini din rezultat
                var handleImportat = new int[pagini.Count];
                // o pagina originala ramane pe loc o singura data; fiecare
                // reutilizare a ei se importa dintr-o a doua copie a originalului
                var paginileDinSursa = new HashSet<int>();
                var reutilizate = new HashSet<int>();

                // 1) paginile originale folosite prima data raman pe loc
                for (var i = 0; i < pagini.Count; i++)
                {
                    var pag = pagini[i];
                    if (pag.Sursa != SursaPagina.Baza)
                        continue;
                    if (pag.IndexSursa < 0 || pag.IndexSursa >= nrBaza)
                        throw new InvalidOperationException($"Pagina {pag.IndexSursa + 1} nu exista in documentul sursa.");
                    // HashSet.Add returns false when this original index was already claimed by an
                    // earlier result page. That later occurrence is marked for import in step 2
                    // instead of being left in place.
                    if (!paginileDinSursa.Add(pag.IndexSursa))
                    {
                        reutilizate.Add(i); // pagina deja folosita -> se importa din a doua copie
                        continue;
                    }
                    handleImportat[i] = pag.IndexSursa;
                    AplicaMutari(documentNou, pag.IndexSursa, pag, contextAdnotari);
                }

                // 2) paginile reutilizate, externe si albe se adauga la coada
                for (var i = 0; i < pagini.Count; i++)
                {
                    var pag = pagini[i];
                    if (pag.Sursa == SursaPagina.Baza && !reutilizate.Contains(i))
                        continue;

                    // The current page count is the next free index, so each imported, reused or
                    // blank page is appended at the end.
                    var pozitie = PdfiumNativ.FPDF_GetPageCount(documentNou);
                    if (pag.Sursa == SursaPagina.Baza)
                    {
                        // The second copy of the original is opened lazily, at most once, and only
                        // when some original page appears more than once. It is disposed in the
                        // finally block.
                        bazaExtra ??= DocumentPdfium.Deschide(continutBaza, parola, cuFormulare: false);
                        var imp = new[] { pag.IndexSursa };
                        if (PdfiumNativ.FPDF_ImportPagesByIndex(documentNou, bazaExtra.Maner, imp, (uint)imp.Length, pozitie) == 0)
                            throw new InvalidOperationException($"Pagina {pag.IndexSursa + 1} nu poate fi rastrizata.");
                    }
                    else if (pag.Sursa == SursaPagina.Externa)
                    {
                        var ext = pag.Externa ?? throw new InvalidOperationException(
                            "Pagina externa nu are documentul sursa asociat.");
                        // External sources are cached by reference, so each one is opened only
                        // once however many of its pages are used.
                        if (!sursaExtra.TryGetValue(ext, out var docExt))
                        {
                            docExt = DocumentPdfium.Deschide(ext.Continut, ext.Parola, cuFormulare: false);
                            sursaExtra[ext] = docExt;
                        }

                        var imp = new[] { pag.IndexSursa };
                        if (PdfiumNativ.FPDF_ImportPagesByIndex(
                                documentNou, docExt.Maner, imp, (uint)imp.Length, pozitie) == 0)
                            throw new InvalidOperationException(
                                $"Pagina {pag.IndexSursa + 1} din \"{Path.GetFileName(ext.Cale)}\" nu poate fi importata.");
                    }
                    else // Alba
                    {
                        var paginaAlba = PdfiumNativ.FPDFPage_New(documentNou, pozitie, pag.MarimeAlba.Width, pag.MarimeAlba.Height);
                        if (paginaAlba == IntPtr.Zero) throw new InvalidOperationException("Nu s-a putut crea pagina alba.");
                        PdfiumNativ.FPDF_ClosePage(paginaAlba);
                    }

                    handleImportat[i] = pozitie;
                    AplicaMutari(documentNou, pozitie, pag, contextAdnotari);
                }

                // Ordinea finala a paginilor; paginile ramase dupa cele mutate se sterg
                var finalIndex = PdfiumNativ.FPDF_GetPageCount(documentNou);
                // The move is skipped only when the result already has exactly the needed pages
                // and each one sits at its own index. An example is every original page kept once,
                // in order, with nothing appended.
                if (handleImportat.Length != finalIndex
                    || !handleImportat.Select((h, i) => h == i).All(a => a))
                {
                    // FPDF_MovePages places the listed pages, in the order given by
                    // handleImportat, at the start of the document. Unused original pages are
                    // pushed to the end. For example, with a 5-page original, orig 2, orig 0 and a
                    // blank give handleImportat = [2, 0, 5]. After the move those three are pages
                    // 0..2 and the leftovers are at 3..5.
                    if (PdfiumNativ.FPDF_MovePages(documentNou, handleImportat, (uint)handleImportat.Length, 0) == 0)
                        throw new InvalidOperationException("PDFium nu a putut ordona paginile procesate.");
                    // Deleting runs from the last index down so the indices still to be deleted do
                    // not shift.
                    for (var i = finalIndex - 1; i >= handleImportat.Length; i--)
                        PdfiumNativ.FPDFPage_Delete(documentNou, i);
                }

                // In PDFium save flags, 2 is FPDF_NO_INCREMENTAL and 3 is FPDF_REMOVE_SECURITY. So
                // 3 writes a full, non-incremental file without the security dictionary.
                return documentBaza.Salveaza(faraSecuritate ? 3u : 2u);
            }
            finally
            {
                foreach (var docExt in sursaExtra.Values)
                    docExt.Dispose();
                bazaExtra?.Dispose();
            }
        }
    }

    /// <summary>
    /// Imparte documentul in segmente consecutive de pagini (0-based, inclusive)
    /// a caror marime salvata nu depaseste <paramref name="maxOcteti"/>; un
    /// segment are cel putin o pagina. PDFium nu are un contor direct de octeti,
    /// deci marimea se masoara prin import+salvare, cu cautare exponentiala,
    /// apoi binara.
    /// </summary>
    public static List<(int De, int Pana)> SegmentePeMarime(
        byte[] document, string? parola, long maxOcteti)
    {
        lock (CitireActe.Documente.Pdf.PdfiumPartajat.Poarta)
        {
            using var sursa = DocumentPdfium.Deschide(document, parola, cuFormulare: false);
            var total = sursa.NumarPagini;
            var rezultat = new List<(int, int)>();
            for (var start = 0; start < total;)
            {
                // end starts at start, so a segment always keeps at least one page, even if that
                // single page alone exceeds maxOcteti.
                var end = start;
                var high = -1;
                // Probes grow as start+1, +2, +4, … until a probe is too large or the last page is
                // reached. For example, with start = 0 and a limit first exceeded at page 6, the
                // probes are 1, 2, 4 and then 8 (too large). The binary search then narrows
                // between 4 and 8.
                for (var pas = 1; ; pas *= 2)
                {
                    var probe = Math.Min(total - 1, end + pas);
                    if (probe == end)
                        break; // s-a atins ultima pagina
                    if (MarimeSegment(start, probe, sursa) > maxOcteti)
                    {
                        high = probe;
                        break;
                    }
                    end = probe;
                }

                // high stays -1 when every probe fit, and then end is already the last page. A set
                // high is always greater than end, so it is at least 1.
                if (high > 0)
                {
                    // end = ultima cunoscut buna, high = prima rea
                    while (high - end > 1)
                    {
                        var mid = (end + high) / 2;
                        if (MarimeSegment(start, mid, sursa) <= maxOcteti)
                            end = mid;
                        else
                            high = mid;
                    }
                }

                rezultat.Add((start, end));
                // The next segment begins right after the last page that fit, so the segments
                // cover every page with no gaps.
                start = end + 1;
            }
            return rezultat;
        }
    }

    /// <summary>
    /// Concatenarea documentelor: paginile fiecarui document urmator se
    /// importa, in ordine, la sfarsitul primului.
    /// </summary>
    public static byte[] Uneste(IReadOnlyList<byte[]> documente)
    {
        if (documente.Count == 0)
            throw new InvalidOperationException("Nu exista documente de unit.");
        lock (CitireActe.Documente.Pdf.PdfiumPartajat.Poarta)
        {
            // Every document is opened with no password.
            using var doc = DocumentPdfium.Deschide(documente[0], null, cuFormulare: false);
            foreach (var continut in documente.Skip(1))
            {
                using var sursa = DocumentPdfium.Deschide(continut, null, cuFormulare: false);
                // A null page list with count 0 imports all pages of the source. Inserting at the
                // current count appends them after the pages already merged.
                if (PdfiumNativ.FPDF_ImportPagesByIndex(doc.Maner, sursa.Maner, null, 0, doc.NumarPagini) == 0)
                    throw new InvalidOperationException("Un document nu a putut fi unit.");
            }
            return doc.Salveaza(2u);
        }
    }

    /// <summary>
    /// Documentul nou, doar pe indicii cerute in ordinea lor. Paginile se
    /// importa nativ din documentul sursa.
    /// </summary>
    public static byte[] Extrage(byte[] document, string? parola, IReadOnlyList<int> indici)
    {
        if (indici.Count == 0)
            throw new InvalidOperationException("Trebuie selectata cel putin o pagina pentru separare.");
        lock (CitireActe.Documente.Pdf.PdfiumPartajat.Poarta)
        {
            using var sursa = DocumentPdfium.Deschide(document, parola, cuFormulare: false);
            using var nou = DocumentPdfium.CreeazaGol();
            // Indices are imported in the given order, so repeats or reordering in indici carry
            // over to the new document.
            if (PdfiumNativ.FPDF_ImportPagesByIndex(nou.Maner, sursa.Maner, indici.ToArray(), (uint)indici.Count, 0) == 0)
                throw new InvalidOperationException("Paginile selectate nu au putut fi extrase.");
            return nou.Salveaza(2u);
        }
    }

    /// <summary>
    /// Parti continue, inclusive (0-based), din acelasi document; pastreaza
    /// paginile native.
    /// </summary>
    public static List<byte[]> Imparte(byte[] document, string? parola, IReadOnlyList<(int De, int Pana)> parti)
    {
        lock (CitireActe.Documente.Pdf.PdfiumPartajat.Poarta)
        {
            using var sursa = DocumentPdfium.Deschide(document, parola, cuFormulare: false);
            var rezultat = new List<byte[]>();
            foreach (var (de, pana) in parti)
            {
                using var nou = DocumentPdfium.CreeazaGol();
                // The range is inclusive. For example, (2, 4) gives pages [2, 3, 4].
                var segment = Enumerable.Range(de, pana - de + 1).ToArray();
                if (PdfiumNativ.FPDF_ImportPagesByIndex(nou.Maner, sursa.Maner, segment, (uint)segment.Length, 0) == 0)
                    throw new InvalidOperationException($"Paginile {de + 1}-{pana + 1} nu au putut fi separate.");
                rezultat.Add(nou.Salveaza(2u));
            }
            return rezultat;
        }
    }

    /// <summary>
    /// Scrie continutul atomic. Ajunge la un nume temporar in acelasi director,
    /// apoi il pune la locul destinatiei (Move sau Replace).
    /// </summary>
    public static void ScrieFisier(string cale, byte[] continut)
    {
        var dir = Path.GetDirectoryName(Path.GetFullPath(cale)) ?? ".";
        // The temporary file is in the same directory, so Move and Replace stay on one volume. The
        // Guid keeps names unique, and the leading dot follows the hidden-file naming convention.
        var tmp = Path.Combine(dir, $".{Path.GetFileName(cale)}.{Guid.NewGuid():N}.tmp");
        try
        {
            // CreateNew fails instead of overwriting if the temporary name already exists.
            using (var f = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                f.Write(continut, 0, continut.Length);
                // The bytes are flushed to disk before the swap, so the destination never points
                // at partly written content.
                f.Flush(flushToDisk: true);
            }

            // File.Replace requires an existing destination, so a new file is simply moved into
            // place.
            if (!File.Exists(cale))
            {
                File.Move(tmp, cale);
                return;
            }

            try
            {
                // With a null backup path, the old content is discarded.
                File.Replace(tmp, cale, null);
            }
            // Replace a esuat, dar destinatia nu e blocata: se copiaza peste ea
            catch (IOException) when (!FisierBlocat(cale))
            {
                File.Copy(tmp, cale, overwrite: true);
            }
        }
        finally
        {
            // After a successful Move or Replace the temporary file no longer exists. This cleanup
            // removes it only on the copy path or after a failure.
            if (File.Exists(tmp)) File.Delete(tmp);
        }
    }

    private static bool FisierBlocat(string cale)
    {
        try
        {
            // Opening with FileShare.None fails while another handle holds the file. Any
            // IOException, including a missing file, counts as locked.
            using var s = new FileStream(cale, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            return false;
        }
        catch (IOException)
        {
            return true;
        }
    }

    private static void AplicaMutari(IntPtr documentNou, int index, PaginaDeScris p,
        ContextAdnotari contextAdnotari)
    {
        // Normalizes to quarter turns in 0..3, negatives included. For example, -90 gives (-1 % 4
        // + 4) % 4 = 3, and 450 gives 5 % 4 = 1. Values that are not multiples of 90 are truncated
        // toward zero by the division.
        var rotatie = ((p.RotatieGrade / 90) % 4 + 4) % 4;
        // Pages with nothing to delete, draw or rotate are not loaded at all.
        if (p.Adnotari.Count == 0 && p.IndiciDeSters.Count == 0 && rotatie == 0)
            return;

        var pagina = PdfiumNativ.FPDF_LoadPage(documentNou, index);
        if (pagina == IntPtr.Zero)
            throw new InvalidOperationException($"Pagina {index + 1} nu poate fi mutata in documentul rezultat.");

        try
        {
            // stergerile mai intai, apoi desenele noi: un desen facut deasupra
            // unui element sters ramane vizibil in documentul salvat
            if (p.IndiciDeSters.Count > 0)
                AnotatorPdf.StergeAdnotari(pagina, p.IndiciDeSters);
            if (p.Adnotari.Count > 0)
                AnotatorPdf.ScrieAdnotari(documentNou, pagina, p.Adnotari,
                    contextAdnotari.DocAspecte, contextAdnotari.IndexAspect, contextAdnotari.Aplatizeaza);

            // roteste relativ la valoarea mostenita, iar parametrul FPDFPage_SetRotation (0..3) e multiplu de 90
            if (rotatie != 0)
                PdfiumNativ.FPDFPage_SetRotation(pagina, (PdfiumNativ.FPDFPage_GetRotation(pagina) + rotatie) % 4);
        }
        finally
        {
            PdfiumNativ.FPDF_ClosePage(pagina);
        }
    }

    private static long MarimeSegment(int start, int fin, DocumentPdfium sursa)
    {
        using var mostra = DocumentPdfium.CreeazaGol();
        var segment = Enumerable.Range(start, fin - start + 1).ToArray();
        PdfiumNativ.FPDF_ImportPagesByIndex(mostra.Maner, sursa.Maner, segment, (uint)segment.Length, 0);
        // The size is measured by actually saving a fresh document that holds only this page
        // range.
        return mostra.Salveaza(2u).LongLength;
    }

    private sealed record ContextAdnotari(
        nint DocAspecte,
        IReadOnlyDictionary<Adnotare, int> IndexAspect,
        bool Aplatizeaza);
}
