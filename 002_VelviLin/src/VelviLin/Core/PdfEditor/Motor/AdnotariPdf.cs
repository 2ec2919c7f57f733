using A;

namespace VelviLin.Core.PdfEditor.Motor;

/// <summary>Adnotările documentului, ca întreg.</summary>
public static class AdnotariPdf
{
    /// <summary>
    /// Aplatizează adnotările vizibile ale fiecărei pagini în conținutul ei (FLAT_NORMALDISPLAY) și
    /// întoarce documentul scris din nou.
    /// </summary>
    public static byte[] Aplatizeaza(byte[] continut)
    {
        lock (CitireActe.Documente.Pdf.PdfiumPartajat.Poarta)
        {
            using var document = DocumentPdfium.Deschide(continut, null, cuFormulare: false);
            int n = PdfiumNative.FPDF_GetPageCount(document.Maner);
            for (int i = 0; i < n; i++)
            {
                nint pagina = PdfiumNative.FPDF_LoadPage(document.Maner, i);
                if (pagina == nint.Zero) continue;
                PdfiumNative.FPDFPage_Flatten(pagina, 0);
                PdfiumNative.FPDF_ClosePage(pagina);
            }
            return document.Salveaza(2u);
        }
    }
}
