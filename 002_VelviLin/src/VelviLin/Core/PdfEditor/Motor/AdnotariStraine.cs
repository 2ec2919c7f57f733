/*
 * Reads a PDF page's annotations through the PDFium interop under the shared
 * `PdfiumPartajat.Poarta` lock, in two ways. `PreiaAdnotari` keeps only annotations carrying the
 * application's key, rebuilds each one from the JSON and strings stored on it (`CitesteAdnotare`,
 * plus `ImaginePagina` for image-bearing types), and can set the hidden flag on each annotation it
 * takes. `Straine` lists the other visible annotations with a label, author, text and readable
 * date, for display only. `SeteazaAscunsa` toggles the same hidden bit for one annotation by its
 * page index, the index that `Straine` and `PreiaAdnotari` report. Every method loads and closes
 * its own page and annotation handles, so no native handle outlives a call.
 */
using A;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Text;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.CitireActe.Documente.Pdf;
using FS_RECTF_ = A.FS_RECTF;
using FPDF_MATRIX_ = A.FS_MATRIX;

namespace VelviLin.Core.PdfEditor.Motor;

/// <summary>
/// Adnotările pe care le-a făcut aplicația și care trăiesc în document,
/// citite de pe pagină — cu indicii lor.
/// </summary>
public sealed record AdnotariPreluate(List<Adnotare> Adnotari, List<int> Indici)
{
    /// <summary>
    /// Expression-bodied, so each access builds a new record with fresh lists; callers may add to
    /// the result without affecting any other caller.
    /// </summary>
    public static AdnotariPreluate Goale => new([], []);
}

/// <summary>
/// Citirea adnotărilor unei pagini: ale aplicației, refăcute din datele
/// purtate de ele, și ale altora, doar pentru afișare.
/// </summary>
internal static class AdnotariStraine
{
    /// <summary>
    /// Annotation flag bit that the class sets, tests and clears as "hidden"; `PreiaAdnotari`,
    /// `Straine` and `SeteazaAscunsa` all use this same bit.
    /// </summary>
    private const int FlagAscunsa = 2;

    /// <summary>
    /// Page-object type codes compared against `FPDFPageObj_GetType` in `CautaImagine`: image
    /// objects are returned, form objects are searched recursively.
    /// </summary>
    private const int ObiectImagine = 3;
    private const int ObiectForma = 5;

    /// <summary>
    /// Values compared with `FPDFAnnot_GetSubtype`; the gaps (18, 19, 21–27) fall to the default
    /// label in `EtichetaSubiect`.
    /// </summary>
    private const int SubtipNecunoscut = 0;
    private const int SubtipText = 1;
    private const int SubtipLink = 2;
    private const int SubtipTextLiber = 3;
    private const int SubtipLinie = 4;
    private const int SubtipPatrat = 5;
    private const int SubtipCerc = 6;
    private const int SubtipPoligon = 7;
    private const int SubtipPolilinie = 8;
    private const int SubtipEvidentiere = 9;
    private const int SubtipSubliniere = 10;
    private const int SubtipOndulat = 11;
    private const int SubtipTaiere = 12;
    private const int SubtipStampila = 13;
    private const int SubtipInsertie = 14;
    private const int SubtipDesen = 15;
    private const int SubtipPopup = 16;
    private const int SubtipAtasament = 17;
    private const int SubtipWidget = 20;
    private const int SubtipRedactare = 28;

    /// <summary>
    /// Encoded once; it is built from the same key that `PreiaAdnotari` tests with `HasKey` and
    /// that `CitesteAdnotare` reads as JSON.
    /// </summary>
    private static readonly byte[] Semn = Encoding.ASCII.GetBytes(baa.cal.aFY());

    /// <summary>
    /// A plain byte search across the whole array, so the marker is found anywhere in the file
    /// bytes, not only inside an annotation dictionary.
    /// </summary>
    public static bool ContineSemn(byte[] octeti) => octeti.AsSpan().IndexOf(Semn) >= 0;

    /// <summary>Dreptunghiul în PDF: din orice parte spre opusul său.</summary>
    public static Rect Dreptunghi(FS_RECTF_ r) => new(
        Math.Min(r.Left, r.Right),
        Math.Min(r.Top, r.Bottom),
        Math.Abs(r.Right - r.Left),
        Math.Abs(r.Top - r.Bottom));

    /// <summary>
    /// The value comes back as UTF-16LE with a two-byte terminator. The first call, with a null
    /// buffer, only reports the size. Example: a value "ab" reports n = 6, and the last line
    /// decodes the first 4 bytes.
    /// </summary>
    private static string ValoareSir(nint adnotare, string cheie)
    {
        byte[] latin = AnotatorPdf.CheieAscii(cheie);
        // Două apeluri: dimensiunea cuprinde terminatorul pe doi octeţi.
        uint n = PdfiumNative.FPDFAnnot_GetStringValue(adnotare, latin, null, 0);
        // A length of 2 or less means the key is missing or holds only the terminator.
        if (n <= 2)
            return baa.cal.v();

        byte[] buffer = new byte[(int)n];
        PdfiumNative.FPDFAnnot_GetStringValue(adnotare, latin, buffer, n);
        return Encoding.Unicode.GetString(buffer, 0, (int)n - 2);
    }

    /// <summary>
    /// Adnotările aplicației de pe pagină, cu indicii lor; la cerere,
    /// cele găsite sunt ascunse în document.
    /// </summary>
    public static AdnotariPreluate PreiaAdnotari(DocumentPdfium document, int indexPagina, bool scoateDinTipar)
    {
        // A fresh empty result, so an unloadable page yields empty lists rather than null.
        AdnotariPreluate rezultat = AdnotariPreluate.Goale;

        // PDFium is not thread-safe, and rendering elsewhere uses the same gate, so the whole page
        // walk stays inside the lock.
        lock (PdfiumPartajat.Poarta)
        {
            nint manerDocument = document.Maner;
            nint pagina = PdfiumNative.FPDF_LoadPage(manerDocument, indexPagina);
            if (pagina == IntPtr.Zero)
                return rezultat;

            try
            {
                int n = PdfiumNative.FPDFPage_GetAnnotCount(pagina);
                for (int i = 0; i < n; i++)
                {
                    nint adnotare = PdfiumNative.FPDFPage_GetAnnot(pagina, i);
                    if (adnotare == IntPtr.Zero)
                        continue;

                    try
                    {
                        // Only annotations with the application's key are read; all others are
                        // left to `Straine`.
                        if (PdfiumNative.FPDFAnnot_HasKey(adnotare, AnotatorPdf.CheieAscii(baa.cal.aFY())) == 0) // nu-i a noastră
                            continue;

                        // Annotations whose data cannot be rebuilt are skipped, and their indices
                        // are not recorded.
                        if (CitesteAdnotare(manerDocument, pagina, adnotare) is not { } citita)
                            continue;

                        // `Adnotari` and `Indici` are filled in step, so position k in both refers
                        // to the same annotation.
                        rezultat.Adnotari.Add(citita);
                        rezultat.Indici.Add(i);

                        // This writes to the loaded document, so a later save or render sees these
                        // annotations as hidden.
                        if (scoateDinTipar)
                            PdfiumNative.FPDFAnnot_SetFlags(adnotare, PdfiumNative.FPDFAnnot_GetFlags(adnotare) | FlagAscunsa);
                    }
                    finally
                    {
                        // Runs on every path, including the `continue` branches, so no annotation
                        // handle leaks.
                        PdfiumNative.FPDFPage_CloseAnnot(adnotare);
                    }
                }
            }
            finally
            {
                PdfiumNative.FPDF_ClosePage(pagina);
            }
        }

        return rezultat;
    }

    private static Adnotare? CitesteAdnotare(nint document, nint pagina, nint adnotare)
    {
        string json = ValoareSir(adnotare, baa.cal.aFY());

        // A false return from `GetRect` gives `Rect.Empty` rather than failing, leaving `DinJson`
        // to decide.
        Adnotare? citita = VelviLin.Core.PdfEditor.Adnotari.Adnotare.DinJson(json, ValoareSir(adnotare, baa.cal.aFy()),
                                      PdfiumNative.FPDFAnnot_GetRect(adnotare, out FS_RECTF_ r) != 0 ? Dreptunghi(r) : Rect.Empty);
        if (citita is null)
            return null;

        citita.Autor = ValoareSir(adnotare, baa.cal.lJ());

        // The date is set only when the PDF date string parses; otherwise `Modificata` keeps
        // whatever `DinJson` gave it.
        if (ProprietatiPdf.DataPdf(ValoareSir(adnotare, baa.cal.aFn())) is { } data)
            citita.Modificata = data.LocalDateTime;

        if (citita.Tip is TipAdnotare.Notita)
            citita.Text = ValoareSir(adnotare, baa.cal.aeG());

        // These two types are useless without their picture, so an annotation with no recoverable
        // image is dropped entirely.
        if (citita.Tip is TipAdnotare.ANAF_Proces or TipAdnotare.ANAF_Antet)
        {
            citita.Imagine = ImaginePagina(document, pagina, adnotare);
            if (citita.Imagine is null)
                return null;
        }

        // Relies on the enum order, since every value up to `Continuare` qualifies; reordering
        // `TipAdnotare` changes which annotations get recomputed.
        if (citita.Tip <= TipAdnotare.Continuare || citita.EsteMarcaj)
            citita.RecalculeazaDreptunghiul();

        return citita;
    }

    /// <summary>
    /// Imaginea purtată de adnotare: octeţii ei aşa cum sunt în fişier, când
    /// se pot lua direct, altfel randată şi scrisă ca PNG.
    /// </summary>
    private static byte[]? ImaginePagina(nint document, nint pagina, nint adnotare)
    {
        nint imagine = IntPtr.Zero;
        // Stops at the first image found among the annotation's top-level objects or inside their
        // forms.
        int n = PdfiumNative.FPDFAnnot_GetObjectCount(adnotare);
        for (int k = 0; k < n && imagine == IntPtr.Zero; k++)
            imagine = CautaImagine(PdfiumNative.FPDFAnnot_GetObject(adnotare, k), 0);

        if (imagine == IntPtr.Zero)
            return null;

        {
            // The stored bytes are returned unchanged only when there is exactly one filter, it
            // matches the expected name, and the object has no transparency. Any other image is
            // rendered instead.
            if (PdfiumNative.FPDFImageObj_GetImageFilterCount(imagine) == 1 &&
                 FiltruImagine(imagine) == baa.cal.aFZ() &&
                 PdfiumNative.FPDFPageObj_HasTransparency(imagine) == 0)
            {
                // The same size-then-fill pattern; a zero size falls through to rendering.
                uint octeti = PdfiumNative.FPDFImageObj_GetImageDataRaw(imagine, null, 0);
                if (octeti > 0)
                {
                    byte[] copie = new byte[(int)octeti];
                    PdfiumNative.FPDFImageObj_GetImageDataRaw(imagine, copie, octeti);
                    return copie;
                }
            }
        }

        // Without a valid pixel size there is nothing to scale to, so the method returns null.
        if (PdfiumNative.FPDFImageObj_GetImagePixelSize(imagine, out uint w, out uint h) == 0 || w == 0 || h == 0)
            return null;

        // Randarea la mărimea în pixeli a imaginii, apoi matricea de dinainte se pune la loc.
        PdfiumNative.FPDFPageObj_GetMatrix(imagine, out FPDF_MATRIX_ vechi);
        // A matrix with only A = w and D = h, for example 640 and 480, makes the object span
        // 640×480 units, so the rendered bitmap matches the image's own pixel grid.
        FPDF_MATRIX_ scalare = new FPDF_MATRIX_ { A = w, D = h };
        PdfiumNative.FPDFPageObj_SetMatrix(imagine, ref scalare);

        nint cadru = PdfiumNative.FPDFImageObj_GetRenderedBitmap(document, pagina, imagine);
        // The old matrix is restored before the null check, so the object is left unchanged even
        // when rendering fails.
        PdfiumNative.FPDFPageObj_SetMatrix(imagine, ref vechi);
        if (cadru == IntPtr.Zero)
            return null;
        try
        {
            // `Png` copies the pixels out before the `finally` destroys the bitmap.
            return Png(cadru);
        }
        finally
        {
            PdfiumNative.FPDFBitmap_Destroy(cadru);
        }
    }

    /// <summary>
    /// Primul obiect imagine, căutat şi în formele imbricate, cel mult pe patru niveluri.
    /// </summary>
    private static nint CautaImagine(nint obiect, int adanc)
    {
        // Depths 0 through 4 are examined and deeper objects are ignored. This also bounds
        // recursion on self-nesting forms.
        if (obiect == IntPtr.Zero || adanc > 4)
            return IntPtr.Zero;

        int tip = PdfiumNative.FPDFPageObj_GetType(obiect);
        if (tip == ObiectImagine)
            return obiect;

        if (tip != ObiectForma)
            return IntPtr.Zero;

        // Depth-first search: the first image in object order wins, even if it sits deeper than a
        // later sibling.
        int n = PdfiumNative.FPDFFormObj_CountObjects(obiect);
        for (int i = 0; i < n; i++)
        {
            nint rezultat = CautaImagine(PdfiumNative.FPDFFormObj_GetObject(obiect, (uint)i), adanc + 1);
            if (rezultat != IntPtr.Zero)
                return rezultat;
        }
        return IntPtr.Zero;
    }

    private static string FiltruImagine(nint imagine)
    {
        // ASCII with a one-byte terminator, so a size of 1 or less means no name.
        uint n = PdfiumNative.FPDFImageObj_GetImageFilter(imagine, 0, null, 0);
        if (n <= 1)
            return baa.cal.v();

        byte[] buffer = new byte[(int)n];
        PdfiumNative.FPDFImageObj_GetImageFilter(imagine, 0, buffer, n);
        return Encoding.ASCII.GetString(buffer, 0, (int)n - 1);
    }

    private static byte[]? Png(nint cadru)
    {
        // The stride can exceed w × bytes-per-pixel, so the buffer is sized as stride × height and
        // passed as the stride.
        int w = PdfiumNative.FPDFBitmap_GetWidth(cadru), h = PdfiumNative.FPDFBitmap_GetHeight(cadru), pas = PdfiumNative.FPDFBitmap_GetStride(cadru);
        int bpp = PdfiumNative.FPDFBitmap_GetFormat(cadru);
        if (w <= 0 || h <= 0)
            return null;

        byte[] pixeli = new byte[pas * h];
        System.Runtime.InteropServices.Marshal.Copy(PdfiumNative.FPDFBitmap_GetBuffer(cadru), pixeli, 0, pixeli.Length);

        // Maps PDFium's bitmap format codes (1 gray, 2 BGR, 3 BGRx, 4 BGRA). Unknown codes are
        // treated as BGRA.
        PixelFormat format = bpp switch
        {
            4 => PixelFormats.Bgra32,
            3 => PixelFormats.Bgr32,
            2 => PixelFormats.Bgr24,
            1 => PixelFormats.Gray8,
            _ => PixelFormats.Bgra32,
        };

        // The 96 DPI setting only affects WPF metadata; the PNG keeps w×h pixels.
        BitmapSource sursa = BitmapSource.Create(w, h, 96, 96, format, null, pixeli, pas);

        PngBitmapEncoder encoder = new();
        encoder.Frames.Add(BitmapFrame.Create(sursa));

        using MemoryStream flux = new MemoryStream();
        encoder.Save(flux);
        return flux.ToArray();
    }

    /// <summary>
    /// Any subtype not listed, including the excluded ones, gets the default label.
    /// </summary>
    private static string EtichetaSubiect(int subtip) => subtip switch
    {
        SubtipText => baa.cal.aFz(),
        SubtipTextLiber => baa.cal.afA(),
        SubtipLinie => baa.cal.afa(),
        SubtipPatrat => baa.cal.afB(),
        SubtipCerc => baa.cal.afb(),
        SubtipPoligon => baa.cal.afC(),
        SubtipPolilinie => baa.cal.afc(),
        SubtipEvidentiere => baa.cal.afD(),
        SubtipSubliniere => baa.cal.afd(),
        SubtipOndulat => baa.cal.afE(),
        SubtipTaiere => baa.cal.afe(),
        SubtipStampila => baa.cal.afF(),
        SubtipInsertie => baa.cal.aff(),
        SubtipDesen => baa.cal.afG(),
        SubtipAtasament => baa.cal.afg(),
        SubtipRedactare => baa.cal.afH(),
        _  => baa.cal.afh(),
    };

    /// <summary>
    /// Adnotările vizibile ale paginii, fără legături, ferestre popup și câmpuri de formular.
    /// </summary>
    public static List<AdnotareStraina> Straine(DocumentPdfium document, int indexPagina)
    {
        List<AdnotareStraina> rezultat = [];

        lock (PdfiumPartajat.Poarta)
        {
            nint pagina = PdfiumNative.FPDF_LoadPage(document.Maner, indexPagina);
            if (pagina == IntPtr.Zero)
                return rezultat;

            try
            {
                int n = PdfiumNative.FPDFPage_GetAnnotCount(pagina);
                for (int i = 0; i < n; i++)
                {
                    nint adnotare = PdfiumNative.FPDFPage_GetAnnot(pagina, i);
                    if (adnotare == IntPtr.Zero)
                        continue;

                    try
                    {
                        int subtip = PdfiumNative.FPDFAnnot_GetSubtype(adnotare);
                        // Links, popups and form widgets are never listed. Subtype 0 means PDFium
                        // could not read the subtype.
                        if (subtip is SubtipNecunoscut or SubtipLink or SubtipPopup or SubtipWidget)
                            continue;

                        // Hidden annotations are skipped, including those that `PreiaAdnotari` hid
                        // with `scoateDinTipar`.
                        if ((PdfiumNative.FPDFAnnot_GetFlags(adnotare) & FlagAscunsa) != 0)
                            continue;

                        Rect dreptunghi = PdfiumNative.FPDFAnnot_GetRect(adnotare, out FS_RECTF_ r) != 0 ? Dreptunghi(r) : Rect.Empty;
                        string data = ValoareSir(adnotare, baa.cal.aFn());

                        // `i` is the annotation's position on the page, and it stays valid for
                        // `SeteazaAscunsa` only while the page's annotations are unchanged.
                        rezultat.Add(new AdnotareStraina(
                            i,
                            EtichetaSubiect(subtip),
                            ValoareSir(adnotare, baa.cal.lJ()),
                            ValoareSir(adnotare, baa.cal.aeG()),
                            dreptunghi,
                            data.Length > 0 ? ProprietatiPdf.DataLizibila(data) : baa.cal.v()));
                    }
                    finally
                    {
                        PdfiumNative.FPDFPage_CloseAnnot(adnotare);
                    }
                }
            }
            finally
            {
                PdfiumNative.FPDF_ClosePage(pagina);
            }
        }

        return rezultat;
    }

    /// <summary>Ascunde sau arată o adnotare a paginii.</summary>
    public static void SeteazaAscunsa(DocumentPdfium document, int indexPagina, int indexAdnotare, bool ascunsa)
    {
        // Sets or clears only the hidden bit and keeps the other flags. Example: flags 6 cleared
        // become 4; flags 4 set become 6.
        lock (PdfiumPartajat.Poarta)
        {
            nint pagina = PdfiumNative.FPDF_LoadPage(document.Maner, indexPagina);
            if (pagina == IntPtr.Zero)
                return;

            try
            {
                nint adnotare = PdfiumNative.FPDFPage_GetAnnot(pagina, indexAdnotare);
                // Returning here still closes the page through the `finally`.
                if (adnotare == IntPtr.Zero)
                    return;

                int flaguri = PdfiumNative.FPDFAnnot_GetFlags(adnotare);
                PdfiumNative.FPDFAnnot_SetFlags(adnotare, ascunsa ? flaguri | FlagAscunsa : flaguri & ~FlagAscunsa);
                PdfiumNative.FPDFPage_CloseAnnot(adnotare);
            }
            finally
            {
                PdfiumNative.FPDF_ClosePage(pagina);
            }
        }
    }
}
