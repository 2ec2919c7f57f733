/*
 * Binds the module's calls to a private native PDFium library, which is loaded through a resolver
 * that the static constructor registers for this assembly. The resolver checks the application
 * directory first and then the folder next to the module's own assembly. Every other member is an
 * extern declaration or a numeric constant that callers pass to or compare with those functions. A
 * single lock object and a once-per-process initialisation flag are shared by all callers, and
 * PdfiumPartajat re-exposes both publicly. PDFium expects FPDF_InitLibrary to run before any
 * document or page function.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace VelviLin.CitireActe.Documente.Pdf;

/// <summary>Apelările native PDFium ale modulului. DLL-ul (`velvilin_pdfium.dll`) e privat modulului; cheile
/// `FPDF_DOCUMENT` / `FPDF_PAGE` sunt valabile doar în el.</summary>
internal static class PdfiumNativ
{
    /// <summary>
    /// This must equal the name compared in Rezolva; the resolver handles only this library name.
    /// </summary>
    private const string Lib = "velvilin_pdfium";

    /// <summary>Poarta pe care se serializează apelările către DLL-ul propriu — PDFium nu suportă apeluri
    /// concurente.</summary>
    public static readonly object Poarta = new();

    /// <summary>
    /// An explicit static constructor runs before the first static member of this class is used.
    /// This includes the first extern call, so the resolver is always in place before any native
    /// function is bound.
    /// </summary>
    static PdfiumNativ()
    {
        // .NET allows only one resolver per assembly, so a second registration for this assembly
        // would throw.
        NativeLibrary.SetDllImportResolver(typeof(PdfiumNativ).Assembly, Rezolva);
    }

    /// <summary>Traduce `velvilin_pdfium` în calea DLL-ului instalat — întâi în directorul aplicației, apoi lângă
    /// .dll-ul modulului.</summary>
    private static IntPtr Rezolva(string nume, Assembly assembly, DllImportSearchPath? cale)
    {
        // Returning zero hands any other library name back to the default search.
        if (nume != Lib) return IntPtr.Zero;
        // Candidates are tried in order. A missing file or a failed load moves on to the next one,
        // and the first handle that loads successfully wins.
        foreach (var cand in new[]
        {
            Path.Combine(AppContext.BaseDirectory, "velvilin_pdfium.dll"),
            Path.Combine(Path.GetDirectoryName(assembly.Location) ?? "", "velvilin_pdfium.dll"),
        })
            if (File.Exists(cand) && NativeLibrary.TryLoad(cand, out var h))
                return h;
        // Throwing here stops any fallback to the default search for this library.
        throw new DllNotFoundException("velvilin_pdfium.dll lipsește din instalare (PDFium privat al modulului " +
                                       "de citire a actelor).");
    }
    private static bool _initializat;

    /// <summary>`FPDF_InitLibrary` o singură dată pe proces.</summary>
    public static void AsiguraInitializarea()
    {
        // The flag is set only after FPDF_InitLibrary returns. If loading or initialisation
        // throws, the flag stays false and the next call tries again.
        if (_initializat) return;
        FPDF_InitLibrary();
        _initializat = true;
    }

    [DllImport(Lib)] public static extern void FPDF_InitLibrary();
    /// <summary>
    /// This returns a zero handle on failure; FPDF_GetLastError then gives the code to compare with
    /// ErrFormat, ErrPassword or ErrSecurity. Pass null as the password for unprotected files.
    /// </summary>
    [DllImport(Lib)] public static extern IntPtr FPDF_LoadMemDocument64(IntPtr data, nuint size, string? password);
    [DllImport(Lib)] public static extern uint FPDF_GetLastError();
    [DllImport(Lib)] public static extern void FPDF_CloseDocument(IntPtr document);
    [DllImport(Lib)] public static extern int FPDF_GetPageCount(IntPtr document);
    [DllImport(Lib)] public static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
    [DllImport(Lib)] public static extern void FPDF_ClosePage(IntPtr page);
    [DllImport(Lib)] public static extern float FPDF_GetPageWidthF(IntPtr page);
    [DllImport(Lib)] public static extern float FPDF_GetPageHeightF(IntPtr page);
    [DllImport(Lib)] public static extern int FPDFPage_GetRotation(IntPtr page);
    /// <summary>
    /// The return value is nonzero only when the page defines the box; otherwise the out values are
    /// not meaningful.
    /// </summary>
    [DllImport(Lib)] public static extern int FPDFPage_GetCropBox(IntPtr page, out float left, out float bottom,
        out float right, out float top);
    [DllImport(Lib)] public static extern int FPDFPage_GetMediaBox(IntPtr page, out float left, out float bottom,
        out float right, out float top);
    [DllImport(Lib)] public static extern int FPDFPage_CountObjects(IntPtr page);
    [DllImport(Lib)] public static extern IntPtr FPDFPage_GetObject(IntPtr page, int index);
    [DllImport(Lib)] public static extern int FPDFPageObj_GetType(IntPtr obj);
    [DllImport(Lib)] public static extern int FPDFPageObj_GetMatrix(IntPtr obj, out FsMatrix matrix);
    [DllImport(Lib)] public static extern int FPDFImageObj_GetImagePixelSize(IntPtr obj, out uint width,
        out uint height);
    [DllImport(Lib)] public static extern IntPtr FPDFImageObj_GetBitmap(IntPtr obj);
    [DllImport(Lib)] public static extern int FPDFImageObj_GetImageFilterCount(IntPtr obj);
    /// <summary>
    /// Call it with a null buffer and a length of zero to get the byte length needed, then call
    /// again with a buffer of that size.
    /// </summary>
    [DllImport(Lib)] public static extern uint FPDFImageObj_GetImageFilter(IntPtr obj, int index, byte[]? buffer,
        uint length);
    [DllImport(Lib)] public static extern int FPDFImageObj_GetImageMetadata(IntPtr obj, IntPtr page,
        out FpdfImageObjMetadata metadata);
    [DllImport(Lib)] public static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);
    [DllImport(Lib)] public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width,
        int height, uint color);
    /// <summary>
    /// The flags are a bit set; RenderAnnotate asks PDFium to draw annotations too.
    /// </summary>
    [DllImport(Lib)] public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX,
        int startY, int sizeX, int sizeY, int rotate, int flags);
    [DllImport(Lib)] public static extern int FPDFBitmap_GetFormat(IntPtr bitmap);
    [DllImport(Lib)] public static extern int FPDFBitmap_GetWidth(IntPtr bitmap);
    [DllImport(Lib)] public static extern int FPDFBitmap_GetHeight(IntPtr bitmap);
    [DllImport(Lib)] public static extern int FPDFBitmap_GetStride(IntPtr bitmap);
    [DllImport(Lib)] public static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
    [DllImport(Lib)] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);
    [DllImport(Lib)] public static extern IntPtr FPDFText_LoadPage(IntPtr page);
    [DllImport(Lib)] public static extern int FPDFText_CountChars(IntPtr textPage);
    [DllImport(Lib)] public static extern void FPDFText_ClosePage(IntPtr textPage);

    // Constante PDFium (fpdfview.h / fpdf_edit.h).
    public const int FPDF_PAGEOBJ_TEXT = 1;
    public const int FPDF_PAGEOBJ_IMAGE = 3;
    public const int FPDF_ANNOT = 1;
    public const int FPDFBitmap_Gray = 1;
    public const int FPDFBitmap_BGR = 2;
    public const int FPDFBitmap_BGRx = 3;
    public const int FPDFBitmap_BGRA = 4;

    // Numele folosite de DocumentPdf (FPDF_ERR_*, FPDF_PAGEOBJ_IMAGE, FPDF_ANNOT, FPDFBitmap_*).
    public const uint ErrFormat = 3, ErrPassword = 4, ErrSecurity = 5;
    public const int ObjImage = FPDF_PAGEOBJ_IMAGE, RenderAnnotate = FPDF_ANNOT;
    public const int BitmapGray = FPDFBitmap_Gray, BitmapBgr = FPDFBitmap_BGR, BitmapBgrx = FPDFBitmap_BGRx, BitmapBgrAlfa = FPDFBitmap_BGRA;
}

/// <summary>Expune public poarta și inițializarea PDFium (PdfiumNativ e internal).</summary>
public static class PdfiumPartajat
{
    /// <summary>
    /// This is the same object instance as the internal gate, so external locks and module locks
    /// exclude each other.
    /// </summary>
    public static object Poarta => PdfiumNativ.Poarta;
    public static void AsiguraInitializarea() => PdfiumNativ.AsiguraInitializarea();
}
