using System.Windows.Media.Imaging;
using VelviLin.CitireActe.Documente.Pdf;

namespace VelviLin.Core.PdfEditor;

/// <summary>Randarea unei pagini PDF ca imagine WPF, prin PDFium-ul din CitireActe.
/// <see langword="null"/> dacă fișierul sau pagina nu se pot randa.</summary>
public static class PdfPageRenderer
{
    /// <summary>Pagina <paramref name="pagina"/> (0-based) la rezoluția dată.</summary>
    public static BitmapSource? RenderPage(string cale, int pagina, int dpi)
    {
        try
        {
            using var document = DocumentPdf.Deschide(cale);
            using var raster = document.RandeazaPagina(pagina, dpi);
            return ImaginiOcr.CaBitmap(raster);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Pagina <paramref name="pagina"/> (0-based) cu lățimea de <paramref name="latime"/> pixeli.</summary>
    public static BitmapSource? RenderPageToWidth(string cale, int pagina, int latime)
    {
        try
        {
            using var document = DocumentPdf.Deschide(cale);
            // La 72 dpi un pixel e un punct: lățimea paginii dă rezoluția cerută.
            double puncte;
            using (var proba = document.RandeazaPagina(pagina, 72))
                puncte = proba.Latime;
            using var raster = document.RandeazaPagina(pagina, latime * 72.0 / puncte);
            return ImaginiOcr.CaBitmap(raster);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
