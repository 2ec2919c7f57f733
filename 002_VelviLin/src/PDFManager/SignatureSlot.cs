namespace PDFManager;

/// <summary>
/// Zona rezervata pe o pagina pentru o semnatura digitala: indexul paginii, dreptunghiul disponibil
/// (in coordonate PDF) si modul de ancorare al semnaturii in interiorul lui.
/// </summary>
public sealed class SignatureSlot
{
    /// <summary>
    /// Scara minima acceptata fata de dimensiunea naturala a semnaturii. Sub aceasta valoare nu se aseaza nimic.
    /// </summary>
    public const double MinScale = 0.5;

    public int PageIndex { get; init; }
    /// <summary>
    /// Dreptunghiul disponibil in sistemul PDF, cu originea in coltul stanga-jos al paginii.
    /// </summary>
    public PdfSharp.Drawing.XRect Area { get; init; }
    public SignatureAnchor Anchor { get; init; }

    /// <summary>
    /// Construieste un slot din coordonate masurate de sus in jos si le converteste in sistemul PDF
    /// (originea jos).
    /// </summary>
    public static SignatureSlot FromTopDown(int pageIndex, double pageHeight, double left, double top, double right, double bottom, SignatureAnchor anchor)
    {
        return new SignatureSlot
        {
            PageIndex = pageIndex,
            Area = new PdfSharp.Drawing.XRect(left, pageHeight - bottom, Math.Max(0, right - left), Math.Max(0, bottom - top)),
            Anchor = anchor,
        };
    }

    /// <summary>
    /// Dimensiunea naturala a imaginii scalata cu aspect-ratio pastrat ca sa incapa in <see cref="Area"/>,
    /// daca ajunge la cel putin <see cref="MinScale"/> din naturala. Nu intinde niciodata imaginea peste
    /// dimensiunea naturala.
    /// </summary>
    public PdfSharp.Drawing.XRect? Place(PdfSharp.Drawing.XSize natural)
    {
        // Returning early also avoids dividing by a zero natural size.
        if (natural.Width <= 0 || natural.Height <= 0 || Area.Width <= 0 || Area.Height <= 0)
        {
            return null;
        }

        // Capped at 1 so the image only shrinks. Example: 200x100 in a 150x120 area gives scale
        // 0.75 and a 150x75 image.
        var scale = Math.Min(1.0, Math.Min(Area.Width / natural.Width, Area.Height / natural.Height));

        // Example: an 80-wide area for a 200-wide image gives 0.4, so nothing is placed.
        if (scale < MinScale)
        {
            return null;
        }

        var w = natural.Width * scale;
        var h = natural.Height * scale;

        // Y grows upward, so the other anchor pins the image to the top-right corner.
        return Anchor == SignatureAnchor.BottomCenter
            ? new PdfSharp.Drawing.XRect(Area.X + (Area.Width - w) / 2, Area.Y, w, h)
            : new PdfSharp.Drawing.XRect(Area.Right - w, Area.Y + Area.Height - h, w, h);
    }
}
