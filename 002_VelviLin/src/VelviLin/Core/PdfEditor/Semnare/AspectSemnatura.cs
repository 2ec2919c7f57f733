/*
 * Builds the visible look of a signature as a one-page PDF the size of the signature box and
 * returns its bytes. Construieste draws three layers in order: a watermark image read from a file,
 * a handwritten image taken from bytes, then the non-blank text lines. A failed image load is
 * caught, so only that layer is left out. Text width and ascent come from Adnotari.AsezareText.
 */
using System.IO;
using System.Windows;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>
/// Aspectul vizibil al unei semnături: un mic PDF care se așază peste pagină.
/// Olograful e o imagine dată ca octeți; filigranul e o imagine dintr-un fișier;
/// rândurile de text se desenează alături de olograf.
/// </summary>
public static class AspectSemnatura
{
    /// <summary>PDF-ul aspectului pentru un chenar de 'marime' puncte.</summary>
    public static byte[] Construieste(Size marime, IReadOnlyList<string> randuri,
        byte[]? olograf, string? filigran)
    {
        // This is a global PdfSharp setting, so it applies to all later PdfSharp font lookups in
        // the process.
        PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        // Each side is at least 10 points, so a zero or negative box still gives a drawable page.
        double l = Math.Max(10, marime.Width), h = Math.Max(10, marime.Height);
        using var document = new PdfDocument();
        var page = document.AddPage();
        page.Width = XUnit.FromPoint(l);
        page.Height = XUnit.FromPoint(h);
        using (var g = XGraphics.FromPdfPage(page))
        {
            // Filigranul: imaginea la 90% din înălțimea chenarului, centrată, cu proporția păstrată.
            if (!string.IsNullOrEmpty(filigran) && File.Exists(filigran))
            {
                try
                {
                    using var imagine = XImage.FromFile(filigran);
                    double hf = h * 0.9;
                    double lf = hf * imagine.PixelWidth / Math.Max(1, imagine.PixelHeight);
                    g.DrawImage(imagine, (l - lf) / 2, (h - hf) / 2, lf, hf);
                }
                catch (Exception) { }
            }

            // Olograful: imaginea în stânga; textul, dacă există, în dreapta lui.
            double margine = Math.Max(2, Math.Min(l, h) * 0.06);
            // The margin is 6% of the shorter side, but at least 2 points; for a 200×60 box it is
            // 3.6.
            var zonaText = new Rect(margine, margine, l - 2 * margine, h - 2 * margine);
            if (olograf != null && olograf.Length > 0)
            {
                var zonaOlograf = new Rect(margine, margine,
                    randuri.Count > 0 ? (l - 2 * margine) * 0.45 : l - 2 * margine, h - 2 * margine);
                try
                {
                    using var ms = new MemoryStream(olograf);
                    using var imagine = XImage.FromStream(ms);
                    double raport = (double)imagine.PixelWidth / Math.Max(1, imagine.PixelHeight);
                    // Keeps the image's aspect ratio inside the zone: with a 90×50 zone and a
                    // 300×100 px image (ratio 3), ld = min(90, 150) = 90 and hd = 30, centred with
                    // 10 points above.
                    double ld = Math.Min(zonaOlograf.Width, zonaOlograf.Height * raport);
                    double hd = ld / raport;
                    g.DrawImage(imagine, zonaOlograf.X + (zonaOlograf.Width - ld) / 2,
                        zonaOlograf.Y + (zonaOlograf.Height - hd) / 2, ld, hd);
                }
                catch (Exception) { }
                // The text moves right of the reserved zone even when the image failed to load.
                if (randuri.Count > 0)
                    zonaText = new Rect(zonaOlograf.Right + margine, margine,
                        l - zonaOlograf.Right - 2 * margine, h - 2 * margine);
            }

            // Mostra: randurile nevide, mărimea potrivită în suprafața rămasă.
            var randuriNevide = randuri.Where(i => !string.IsNullOrWhiteSpace(i)).ToList();
            if (randuriNevide.Count > 0 && zonaText.Width > 4 && zonaText.Height > 4)
            {
                double crescuta = randuriNevide.Max(i => Adnotari.AsezareText.Latime(i, Adnotari.AsezareText.Familie, 1, false, false));
                // For a 100×40 area, a widest line of 50 at size 1 and two lines, width allows 2
                // and height allows 16.7, so the size is 2; the next line raises it to 3, so text
                // can overflow.
                double marimeText = Math.Min(10, Math.Min(zonaText.Width / Math.Max(0.01, crescuta),
                    zonaText.Height / (randuriNevide.Count * 1.2)));
                marimeText = Math.Max(3, marimeText);
                var font = new XFont(Adnotari.AsezareText.Familie, marimeText);
                double pas = marimeText * 1.2;
                // The block is centred vertically, and adding the scaled ascent puts the first
                // baseline inside it, because lines are drawn aligned to the baseline.
                double y = zonaText.Y + (zonaText.Height - randuriNevide.Count * pas) / 2
                    + Adnotari.AsezareText.Urcare(Adnotari.AsezareText.Familie, false, false) * marimeText;
                foreach (string rand in randuriNevide)
                {
                    g.DrawString(rand, font, XBrushes.Black, new XPoint(zonaText.X, y), XStringFormats.BaseLineLeft);
                    y += pas;
                }
            }
        }
        using var m = new MemoryStream();
        // false keeps the stream open so that ToArray can still read it.
        document.Save(m, false);
        return m.ToArray();
    }
}
