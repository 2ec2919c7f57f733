using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using n = A.FS_MATRIX;
using o = A.FS_RECTF;
using O = A.FS_SIZEF;
using P = A.FS_POINTF;
using p = A.FS_QUADPOINTSF;
using Q = A.FPDF_IMAGEOBJ_METADATA;
using q = A.FPDF_FILEACCESS;
using r = A.FPDF_FILEWRITE;

namespace A;

/// <summary>
/// P/Invoke declarations for the bundled PDFium build. Every import binds through the resolver
/// registered in the static constructor, so the native file is looked up only in the application
/// folder or beside this assembly.
/// </summary>
internal static class PdfiumNative
{
    private const string Lib = "velvilin_pdfium";

    // FPDF_ANNOT = 0x01 (render annotations) — the standard "render normally"
    // flag. FPDF_PRINTING = 0x800 — tell the widget filler this is a print
    // context, not interactive display.
    public const int FPDF_ANNOT = 0x01;
    public const int FPDF_PRINTING = 0x0800;

    // Flag for FPDFPage_Flatten. FLAT_NORMALDISPLAY=0 (bake visible),
    // FLAT_PRINT=1 (bake print-only including hidden-from-display items).
    public const int FLAT_PRINT = 1;

    public const int FPDF_PAGEOBJ_IMAGE = 3;
    public const int FPDFBitmap_Gray = 1;
    public const int FPDFBitmap_BGR  = 2;
    public const int FPDFBitmap_BGRx = 3;
    public const int FPDFBitmap_BGRA = 4;

    // Action types returned by FPDFAction_GetType.
    public const uint PDFACTION_GOTO = 1;
    public const uint PDFACTION_URI  = 3;

    // Save flags for FPDF_SaveAsCopy.
    public const uint FPDF_INCREMENTAL = 1;
    public const uint FPDF_NO_INCREMENTAL = 2;
    public const uint FPDF_REMOVE_SECURITY = 4;

    // Error codes returned by FPDF_GetLastError.
    public const uint FPDF_ERR_PASSWORD = 4;

    /// <summary>
    /// Byte size reserved for the form-fill info block passed to FPDFDOC_InitFormFillEnvironment.
    /// </summary>
    public const int MarimeFormFillInfo = 1024;

    // Annotation subtypes returned by FPDFAnnot_GetSubtype.
    public const int FPDF_ANNOT_TEXT       = 1;
    public const int FPDF_ANNOT_LINK       = 2;
    public const int FPDF_ANNOT_FREETEXT   = 3;
    public const int FPDF_ANNOT_SQUARE     = 5;
    public const int FPDF_ANNOT_CIRCLE     = 6;
    public const int FPDF_ANNOT_HIGHLIGHT  = 9;
    public const int FPDF_ANNOT_UNDERLINE  = 10;
    public const int FPDF_ANNOT_SQUIGGLY   = 11;
    public const int FPDF_ANNOT_STRIKEOUT  = 12;
    public const int FPDF_ANNOT_STAMP      = 13;
    public const int FPDF_ANNOT_INK        = 15;
    public const int FPDF_ANNOT_POPUP      = 16;
    public const int FPDF_ANNOT_WIDGET     = 20;

    // Annotation flag bits (FPDFAnnot_GetFlags / FPDFAnnot_SetFlags).
    public const int FPDF_ANNOT_FLAG_HIDDEN   = 0x02;
    public const int FPDF_ANNOT_FLAG_PRINT    = 0x04;
    public const int FPDF_ANNOT_FLAG_NOZOOM   = 0x08;
    public const int FPDF_ANNOT_FLAG_NOROTATE = 0x10;

    // FPDFAnnot_SetColor type enum.
    public const int FPDFANNOT_COLORTYPE_Color         = 0;
    public const int FPDFANNOT_COLORTYPE_InteriorColor = 1;

    // Page-object subtypes and fill modes.
    public const int FPDF_PAGEOBJ_FORM = 5;
    public const int FPDF_FILLMODE_NONE    = 0;
    public const int FPDF_FILLMODE_WINDING = 2;
    public const int FPDF_LINECAP_ROUND    = 1;
    public const int FPDF_LINEJOIN_ROUND   = 1;

    [DllImport(Lib)]
    public static extern nint FPDF_LoadMemDocument64(nint p0, UIntPtr p1, byte[] p2);

    [DllImport(Lib)]
    public static extern nint FPDF_CreateNewDocument();

    [DllImport(Lib)]
    public static extern uint FPDF_GetLastError();

    [DllImport(Lib)]
    public static extern void FPDF_CloseDocument(nint p0);

    [DllImport(Lib)]
    public static extern int FPDF_GetPageCount(nint p0);

    /// <summary>
    /// Reads page size without loading the page. Returns zero when the index is out of range.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDF_GetPageSizeByIndexF(nint p0, int p1, out O p2);

    [DllImport(Lib)]
    public static extern int FPDF_GetSignatureCount(nint p0);

    [DllImport(Lib)]
    public static extern int FPDF_GetSecurityHandlerRevision(nint p0);

    [DllImport(Lib)]
    public static extern uint FPDF_GetMetaText(nint p0, byte[] p1, byte[] buffer, uint p3);

    [DllImport(Lib)]
    public static extern int FPDF_GetFileVersion(nint p0, out int p1);

    [DllImport(Lib)]
    public static extern nint FPDF_LoadPage(nint p0, int p1);

    [DllImport(Lib)]
    public static extern void FPDF_ClosePage(nint p0);

    [DllImport(Lib)]
    public static extern float FPDF_GetPageWidthF(nint p0);

    [DllImport(Lib)]
    public static extern float FPDF_GetPageHeightF(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFPage_GetRotation(nint p0);

    [DllImport(Lib)]
    public static extern void FPDFPage_SetRotation(nint p0, int p1);

    /// <summary>
    /// The first six integers describe the same viewport used when rendering, so the mapping must
    /// match the render call's arguments.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDF_DeviceToPage(nint p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7, out double p8, out double p9);

    [DllImport(Lib)]
    public static extern int FPDF_PageToDevice(nint p0, int p1, int p2, int p3, int p4, int p5, double p6, double p7, out int p8, out int p9);

    [DllImport(Lib)]
    public static extern nint FPDFBitmap_Create(int p0, int p1, int p2);

    [DllImport(Lib)]
    public static extern int FPDFBitmap_FillRect(nint p0, int p1, int p2, int p3, int p4, uint p5);

    [DllImport(Lib)]
    public static extern int FPDFBitmap_GetStride(nint p0);

    [DllImport(Lib)]
    public static extern nint FPDFBitmap_GetBuffer(nint p0);

    [DllImport(Lib)]
    public static extern void FPDFBitmap_Destroy(nint p0);

    [DllImport(Lib)]
    public static extern void FPDF_RenderPageBitmap(nint p0, nint p1, int p2, int p3, int p4, int p5, int p6, int p7);

    [DllImport(Lib)]
    public static extern nint FPDFDOC_InitFormFillEnvironment(nint p0, nint p1);

    [DllImport(Lib)]
    public static extern void FPDFDOC_ExitFormFillEnvironment(nint p0);

    [DllImport(Lib)]
    public static extern void FORM_OnAfterLoadPage(nint p0, nint p1);

    [DllImport(Lib)]
    public static extern void FORM_OnBeforeClosePage(nint p0, nint p1);

    [DllImport(Lib)]
    public static extern void FPDF_FFLDraw(nint p0, nint p1, nint p2, int p3, int p4, int p5, int p6, int p7, int p8);

    /// <summary>
    /// The struct is passed by ref, and PDFium calls back through it while saving. Its delegate
    /// fields must stay reachable for the whole call, or the callback can hit a collected delegate.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDF_SaveAsCopy(nint p0, ref r p1, uint p2);

    /// <summary>
    /// Moves the listed pages so they start at the destination index. The index array must hold no
    /// duplicates and no out-of-range entries, or the call returns zero and the order is left
    /// unchanged.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDF_MovePages(nint p0, int[] p1, uint p2, int p3);

    /// <summary>
    /// The page array may be null to import every page. The last argument is the insertion index in
    /// the destination document.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDF_ImportPagesByIndex(nint p0, nint p1, int[] p2, uint p3, int p4);

    [DllImport(Lib)]
    public static extern void FPDFPage_Delete(nint p0, int p1);

    /// <summary>
    /// Width and height are in points, for example 595 by 842 for an A4 sheet. The page is inserted
    /// at the given index.
    /// </summary>
    [DllImport(Lib)]
    public static extern nint FPDFPage_New(nint p0, int p1, double p2, double p3);

    [DllImport(Lib)]
    public static extern nint FPDF_NewXObjectFromPage(nint p0, nint p1, int p2);

    [DllImport(Lib)]
    public static extern void FPDF_CloseXObject(nint p0);

    [DllImport(Lib)]
    public static extern nint FPDF_NewFormObjectFromXObject(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_SetMatrix(nint p0, ref n p1);

    [DllImport(Lib)]
    public static extern int FPDFPage_InsertObject(nint p0, nint p1);

    [DllImport(Lib)]
    public static extern void FPDFPageObj_Destroy(nint p0);

    /// <summary>
    /// Objects inserted or changed on a page are not written to the saved file until this runs.
    /// Call it after editing and before FPDF_SaveAsCopy.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDFPage_GenerateContent(nint p0);

    // FPDFPage_Flatten bakes a page's annotations into the page's content
    // stream and removes them from the annotation layer.
    [DllImport(Lib)]
    public static extern int FPDFPage_Flatten(nint p0, int p1);

    // Page bounds queries. `mediabox` is the physical sheet; `cropbox` is
    // the intended print/display area inside the mediabox. Both are in
    // PDFium user space (bottom-left origin).
    [DllImport(Lib)]
    public static extern int FPDFPage_GetMediaBox(nint p0, out float p1, out float p2, out float p3, out float p4);

    [DllImport(Lib)]
    public static extern int FPDFPage_GetCropBox(nint p0, out float p1, out float p2, out float p3, out float p4);

    [DllImport(Lib)]
    public static extern void FPDFPage_SetMediaBox(nint p0, float p1, float p2, float p3, float p4);

    [DllImport(Lib)]
    public static extern void FPDFPage_SetCropBox(nint p0, float p1, float p2, float p3, float p4);

    /// <summary>
    /// Both matrix and clip rectangle are in page user space. The content is rewritten in place, so
    /// annotation rectangles are not moved with it.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDFPage_TransFormWithClip(nint p0, ref n p1, ref o p2);

    [DllImport(Lib)]
    public static extern int FPDFPage_GetAnnotCount(nint p0);

    [DllImport(Lib)]
    public static extern nint FPDFPage_GetAnnot(nint p0, int p1);

    [DllImport(Lib)]
    public static extern void FPDFPage_CloseAnnot(nint p0);

    /// <summary>
    /// Rectangles follow PDFium user space, which uses a bottom-left origin, so y grows upwards,
    /// unlike screen pixels.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDFAnnot_GetRect(nint p0, out o p1);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_SetRect(nint p0, ref o p1);

    [DllImport(Lib)]
    public static extern nint FPDFPage_CreateAnnot(nint p0, int p1);

    [DllImport(Lib)]
    public static extern int FPDFPage_RemoveAnnot(nint p0, int p1);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_GetSubtype(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_SetColor(nint p0, int p1, uint p2, uint p3, uint p4, uint p5);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_GetColor(nint p0, int p1, out uint p2, out uint p3, out uint p4, out uint p5);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_SetBorder(nint p0, float p1, float p2, float p3);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_GetBorder(nint p0, out float p1, out float p2, out float p3);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_GetFlags(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_SetFlags(nint p0, int p1);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_HasKey(nint p0, byte[] p1);

    /// <summary>
    /// The key is a null-terminated byte string. The value is marshalled as UTF-16, matching the
    /// wide-string parameter.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDFAnnot_SetStringValue(nint p0, byte[] p1, [MarshalAs(UnmanagedType.LPWStr)] string p2);

    /// <summary>
    /// Length queries follow the usual PDFium pattern: call once with a null buffer to get the byte
    /// count including the terminator, then call again with a buffer of that size. The same pattern
    /// applies to the other getters below that take a buffer and a length.
    /// </summary>
    [DllImport(Lib)]
    public static extern uint FPDFAnnot_GetStringValue(nint p0, byte[] p1, byte[] buffer, uint p3);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_SetAP(nint p0, int p1, [MarshalAs(UnmanagedType.LPWStr)] string p2);

    [DllImport(Lib)]
    public static extern uint FPDFAnnot_GetAP(nint p0, int p1, byte[] p2, uint p3);

    /// <summary>
    /// Returns the index of the new stroke, or -1 on failure. The point count must equal the array
    /// length.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDFAnnot_AddInkStroke(nint p0, P[] p1, nuint p2);

    [DllImport(Lib)]
    public static extern uint FPDFAnnot_GetInkListCount(nint p0);

    [DllImport(Lib)]
    public static extern uint FPDFAnnot_GetInkListPath(nint p0, uint p1, P[] p2, uint p3);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_AppendAttachmentPoints(nint p0, ref p p1);

    [DllImport(Lib)]
    public static extern nuint FPDFAnnot_CountAttachmentPoints(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_GetAttachmentPoints(nint p0, nuint p1, out p p2);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_AppendObject(nint p0, nint p1);

    [DllImport(Lib)]
    public static extern int FPDFAnnot_GetObjectCount(nint p0);

    [DllImport(Lib)]
    public static extern nint FPDFAnnot_GetObject(nint p0, int p1);

    [DllImport(Lib)]
    public static extern int FPDFFormObj_CountObjects(nint p0);

    [DllImport(Lib)]
    public static extern nint FPDFFormObj_GetObject(nint p0, uint p1);

    [DllImport(Lib)]
    public static extern nint FPDFPageObj_NewImageObj(nint p0);

    /// <summary>
    /// The page array may be null. When pages are given, their cached image copies are refreshed as
    /// well.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDFImageObj_SetBitmap(nint[] p0, int p1, nint p2, nint p3);

    [DllImport(Lib)]
    public static extern nint FPDFImageObj_GetRenderedBitmap(nint p0, nint p1, nint p2);

    /// <summary>
    /// Passing a zero buffer makes PDFium allocate the pixels. Otherwise the caller's buffer must
    /// outlive the bitmap, with a stride of at least width times bytes per pixel.
    /// </summary>
    [DllImport(Lib)]
    public static extern nint FPDFBitmap_CreateEx(int p0, int p1, int p2, nint p3, int p4);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_GetBounds(nint p0, out float p1, out float p2, out float p3, out float p4);

    // Path building — FPDFPath_MoveTo / LineTo / BezierTo append segments to
    // a path object.
    [DllImport(Lib)]
    public static extern nint FPDFPageObj_CreateNewPath(float p0, float p1);

    [DllImport(Lib)]
    public static extern int FPDFPath_MoveTo(nint p0, float p1, float p2);

    [DllImport(Lib)]
    public static extern int FPDFPath_LineTo(nint p0, float p1, float p2);

    [DllImport(Lib)]
    public static extern int FPDFPath_BezierTo(nint p0, float p1, float p2, float p3, float p4, float p5, float p6);

    [DllImport(Lib)]
    public static extern int FPDFPath_Close(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFPath_SetDrawMode(nint p0, int p1, int p2);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_SetStrokeColor(nint p0, uint p1, uint p2, uint p3, uint p4);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_SetFillColor(nint p0, uint p1, uint p2, uint p3, uint p4);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_SetStrokeWidth(nint p0, float p1);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_SetLineJoin(nint p0, int p1);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_SetLineCap(nint p0, int p1);

    [DllImport(Lib)]
    public static extern void FPDFPageObj_SetBlendMode(nint p0, byte[] p1);

    [DllImport(Lib)]
    public static extern int FPDFPage_CountObjects(nint p0);

    [DllImport(Lib)]
    public static extern nint FPDFPage_GetObject(nint p0, int p1);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_GetType(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_GetMatrix(nint p0, out n p1);

    [DllImport(Lib)]
    public static extern int FPDFPageObj_HasTransparency(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFImageObj_GetImagePixelSize(nint p0, out uint p1, out uint p2);

    [DllImport(Lib)]
    public static extern int FPDFImageObj_GetImageFilterCount(nint p0);

    [DllImport(Lib)]
    public static extern uint FPDFImageObj_GetImageFilter(nint p0, int p1, byte[] p2, uint p3);

    [DllImport(Lib)]
    public static extern uint FPDFImageObj_GetImageDataRaw(nint p0, byte[] p1, uint p2);

    [DllImport(Lib)]
    public static extern int FPDFImageObj_GetImageMetadata(nint p0, nint p1, out Q p2);

    [DllImport(Lib)]
    public static extern nint FPDFImageObj_GetBitmap(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFImageObj_LoadJpegFileInline(nint[] p0, int p1, nint p2, ref q p3);

    [DllImport(Lib)]
    public static extern int FPDFBitmap_GetWidth(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFBitmap_GetHeight(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFBitmap_GetFormat(nint p0);

    [DllImport(Lib)]
    public static extern int FPDF_RenderPage(nint p0, nint p1, int p2, int p3, int p4, int p5, int p6, int p7);

    [DllImport(Lib)]
    public static extern nint FPDFText_LoadPage(nint p0);

    [DllImport(Lib)]
    public static extern void FPDFText_ClosePage(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFText_CountChars(nint p0);

    [DllImport(Lib)]
    public static extern uint FPDFText_GetUnicode(nint p0, int p1);

    [DllImport(Lib)]
    public static extern int FPDFText_GetLooseCharBox(nint p0, int p1, out o p2);

    [DllImport(Lib)]
    public static extern int FPDFText_CountRects(nint p0, int p1, int p2);

    [DllImport(Lib)]
    public static extern int FPDFText_GetRect(nint p0, int p1, out double p2, out double p3, out double p4, out double p5);

    /// <summary>
    /// The position starts at zero and is advanced by each call. The loop ends when the call
    /// returns zero.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDFLink_Enumerate(nint p0, ref int p1, out nint p2);

    [DllImport(Lib)]
    public static extern int FPDFLink_GetAnnotRect(nint p0, out o p1);

    [DllImport(Lib)]
    public static extern nint FPDFLink_GetDest(nint p0, nint p1);

    [DllImport(Lib)]
    public static extern nint FPDFLink_GetAction(nint link);

    [DllImport(Lib)]
    public static extern uint FPDFAction_GetType(nint action);

    [DllImport(Lib)]
    public static extern nint FPDFAction_GetDest(nint doc, nint action);

    [DllImport(Lib)]
    public static extern uint FPDFAction_GetURIPath(nint doc, nint action, byte[] buffer, uint bufferlen);

    [DllImport(Lib)]
    public static extern int FPDFDest_GetDestPageIndex(nint doc, nint dest);

    [DllImport(Lib)]
    public static extern nint FPDFLink_LoadWebLinks(nint p0);

    [DllImport(Lib)]
    public static extern int FPDFLink_CountWebLinks(nint p0);

    /// <summary>
    /// Counts UTF-16 units, terminator included. A null buffer returns the size needed.
    /// </summary>
    [DllImport(Lib)]
    public static extern int FPDFLink_GetURL(nint p0, int p1, ushort[] p2, int p3);

    [DllImport(Lib)]
    public static extern int FPDFLink_CountRects(nint p0, int p1);

    [DllImport(Lib)]
    public static extern int FPDFLink_GetRect(nint p0, int p1, int p2, out double p3, out double p4, out double p5, out double p6);

    [DllImport(Lib)]
    public static extern void FPDFLink_CloseWebLinks(nint p0);

    [DllImport(Lib)]
    public static extern nint FPDFBookmark_GetFirstChild(nint p0, nint p1);

    [DllImport(Lib)]
    public static extern nint FPDFBookmark_GetNextSibling(nint p0, nint p1);

    [DllImport(Lib)]
    public static extern uint FPDFBookmark_GetTitle(nint p0, byte[] p1, uint p2);

    [DllImport(Lib)]
    public static extern nint FPDFBookmark_GetDest(nint p0, nint p1);

    [DllImport(Lib)]
    public static extern nint FPDFBookmark_GetAction(nint p0);

    /// <summary>
    /// The resolver must be registered before the first native call binds. A static constructor
    /// guarantees this, because any access to a static member of this class runs it first.
    /// </summary>
    static PdfiumNative()
    {
        NativeLibrary.SetDllImportResolver(typeof(PdfiumNative).Assembly, ResolveNativeLibrary);
    }

    /// <summary>
    /// Runs for every DllImport in this assembly. Returning zero for any other library name hands
    /// that lookup back to the runtime's default search, so only the PDFium binding is redirected
    /// here.
    /// </summary>
    private static nint ResolveNativeLibrary(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
        // The import name, and the file shipped beside the application, as the CitireActe resolver does.
        if (libraryName != Lib)
        {
            return IntPtr.Zero;
        }
        // The application base directory is tried first, then the folder of the assembly that
        // requested the import. The two paths can be the same folder, and a duplicate probe is
        // harmless.
        string[] candidates = new string[2]
        {
            Path.Combine(AppContext.BaseDirectory, Lib + ".dll"),
            Path.Combine(Path.GetDirectoryName(assembly.Location) ?? baa.cal.v(), Lib + ".dll")
        };
        // TryLoad returning false for an existing file, such as a wrong-architecture binary, falls
        // through to the next candidate rather than throwing.
        foreach (string candidate in candidates)
        {
            if (File.Exists(candidate) && NativeLibrary.TryLoad(candidate, out var handle))
            {
                return handle;
            }
        }
        // Reached only when neither candidate loaded. Throwing here stops the runtime from quietly
        // loading some other copy from the system search path.
        throw new DllNotFoundException(baa.cal.afP());
    }
}
