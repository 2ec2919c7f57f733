// Stand-in for PdfiumViewer's PdfDocument: loads a PDF from a stream and renders pages to System.Drawing
// bitmaps through the PDFium library the application ships as velvilin_pdfium.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    public sealed class PdfDocument : IDisposable
    {
        /// <summary>
        /// Native calls go to the library named velvilin_pdfium, not to the pdfium.dll that
        /// PdfiumViewer loads, so that library must sit where the runtime finds native libraries.
        /// </summary>
        private const string Lib = "velvilin_pdfium";
        private const int FPDF_ANNOT = 0x01;
        private const int FPDF_PRINTING = 0x800;

        // PDFium is not thread-safe: every native call of this class goes through this lock.
        private static readonly object Poarta = new object();
        private static bool _initializat;

        private IntPtr _date;
        private IntPtr _document;

        public int PageCount { get; }

        private PdfDocument(IntPtr date, IntPtr document, int pagini)
        {
            _date = date;
            _document = document;
            PageCount = pagini;
        }

        public static PdfDocument Load(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            byte[] octeti;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                octeti = ms.ToArray();
            }

            lock (Poarta)
            {
                if (!_initializat)
                {
                    FPDF_InitLibrary();
                    _initializat = true;
                }
                // PDFium reads from this memory until the document is closed.
                IntPtr date = Marshal.AllocHGlobal(Math.Max(1, octeti.Length));
                Marshal.Copy(octeti, 0, date, octeti.Length);
                IntPtr document = FPDF_LoadMemDocument64(date, (nuint)octeti.Length, null);
                if (document == IntPtr.Zero)
                {
                    uint cod = FPDF_GetLastError();
                    Marshal.FreeHGlobal(date);
                    // A document PDFium cannot open gives an InvalidDataException carrying
                    // PDFium's error code, unlike PdfiumViewer, which throws its own PdfException,
                    // so a catch for that type does not see it here.
                    throw new InvalidDataException($"PDFium nu a putut deschide documentul (eroare {cod}).");
                }
                return new PdfDocument(date, document, FPDF_GetPageCount(document));
            }
        }

        public Image Render(int page, float dpiX, float dpiY, bool forPrinting)
        {
            byte[] pixeli = RandeazaBgra(page, dpiX, dpiY, forPrinting, out int latime, out int inaltime);
            var imagine = new Bitmap(latime, inaltime, PixelFormat.Format32bppRgb);
            imagine.SetResolution(dpiX, dpiY);
            var zona = imagine.LockBits(new Rectangle(0, 0, latime, inaltime), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            try
            {
                for (int y = 0; y < inaltime; y++)
                    Marshal.Copy(pixeli, y * latime * 4, zona.Scan0 + y * zona.Stride, latime * 4);
            }
            finally
            {
                imagine.UnlockBits(zona);
            }
            return imagine;
        }

        // Renders the page on white, rows of latime * 4 bytes in BGRx order.
        private byte[] RandeazaBgra(int page, float dpiX, float dpiY, bool forPrinting, out int latime, out int inaltime)
        {
            lock (Poarta)
            {
                if (_document == IntPtr.Zero) throw new ObjectDisposedException(nameof(PdfDocument));
                if (page < 0 || page >= PageCount) throw new ArgumentOutOfRangeException(nameof(page));
                IntPtr pagina = FPDF_LoadPage(_document, page);
                if (pagina == IntPtr.Zero) throw new InvalidDataException($"PDFium nu a putut citi pagina {page + 1}.");
                try
                {
                    latime = Math.Max(1, (int)Math.Round(FPDF_GetPageWidthF(pagina) * dpiX / 72.0));
                    inaltime = Math.Max(1, (int)Math.Round(FPDF_GetPageHeightF(pagina) * dpiY / 72.0));
                    IntPtr bitmap = FPDFBitmap_Create(latime, inaltime, 0);
                    if (bitmap == IntPtr.Zero) throw new OutOfMemoryException($"PDFium nu a putut aloca {latime}x{inaltime} pixeli.");
                    try
                    {
                        FPDFBitmap_FillRect(bitmap, 0, 0, latime, inaltime, 0xFFFFFFFF);
                        FPDF_RenderPageBitmap(bitmap, pagina, 0, 0, latime, inaltime, 0, FPDF_ANNOT | (forPrinting ? FPDF_PRINTING : 0));
                        IntPtr sursa = FPDFBitmap_GetBuffer(bitmap);
                        int pas = FPDFBitmap_GetStride(bitmap);
                        var pixeli = new byte[latime * 4 * inaltime];
                        for (int y = 0; y < inaltime; y++)
                            Marshal.Copy(sursa + y * pas, pixeli, y * latime * 4, latime * 4);
                        return pixeli;
                    }
                    finally
                    {
                        FPDFBitmap_Destroy(bitmap);
                    }
                }
                finally
                {
                    FPDF_ClosePage(pagina);
                }
            }
        }

        public void Dispose()
        {
            lock (Poarta)
            {
                if (_document == IntPtr.Zero) return;
                FPDF_CloseDocument(_document);
                _document = IntPtr.Zero;
                Marshal.FreeHGlobal(_date);
                _date = IntPtr.Zero;
            }
        }

        [DllImport(Lib)] private static extern void FPDF_InitLibrary();
        [DllImport(Lib)] private static extern IntPtr FPDF_LoadMemDocument64(IntPtr data, nuint size, string password);
        [DllImport(Lib)] private static extern uint FPDF_GetLastError();
        [DllImport(Lib)] private static extern void FPDF_CloseDocument(IntPtr document);
        [DllImport(Lib)] private static extern int FPDF_GetPageCount(IntPtr document);
        [DllImport(Lib)] private static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
        [DllImport(Lib)] private static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Lib)] private static extern float FPDF_GetPageWidthF(IntPtr page);
        [DllImport(Lib)] private static extern float FPDF_GetPageHeightF(IntPtr page);
        [DllImport(Lib)] private static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);
        [DllImport(Lib)] private static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [DllImport(Lib)] private static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
        [DllImport(Lib)] private static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
        [DllImport(Lib)] private static extern int FPDFBitmap_GetStride(IntPtr bitmap);
        [DllImport(Lib)] private static extern void FPDFBitmap_Destroy(IntPtr bitmap);
    }
}
