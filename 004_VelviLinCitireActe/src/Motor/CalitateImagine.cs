using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.Documente;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Metrici simple de calitate a scanării, la rezoluție mică: neclaritatea ca varianța
/// Laplacianului, contrastul ca întindere percentilică, reflexiile ca fracție de pixeli
/// aproape-albi. DPI-ul efectiv vine din lanț, dacă există.
/// </summary>
public static class CalitateImagine
{
    public const int LatimeLucru = 800;
    public const double DpiBun = 200, DpiSlab = 100;

    public static Calitate Masoara(Raster imagine, double? dpiEfectiv)
    {
        // The image is resized to a fixed width of 800 with its aspect ratio kept, so sharpness is
        // comparable across scan sizes. The height is at least 1.
        using var gri = Redimensionare.Gri(imagine, LatimeLucru,
            Math.Max(1, (int)Math.Round(imagine.Inaltime * (LatimeLucru / (double)imagine.Latime))));
        var b = gri.Latime;
        var h = gri.Inaltime;
        var p = gri.Pixeli;

        // Laplacian 4-vecini
        double suma = 0, suma2 = 0;
        long n = 0;
        // The border pixels are skipped; images under 3 pixels in either direction give n=0 and
        // variance 0.
        for (var y = 1; y < h - 1; y++)
            for (var x = 1; x < b - 1; x++)
            {
                var i = y * b + x;
                var l = 4 * p[i] - p[i - 1] - p[i + 1] - p[i - b] - p[i + b];
                suma += l;
                suma2 += l * l;
                n++;
            }

        var varianta = n == 0 ? 0 : suma2 / n - (suma / n) * (suma / n);
        // normalizare logaritmică a varianței
        var claritate = Math.Clamp(
            (Math.Log10(Math.Max(1d, varianta)) - 1d) / (Math.Log10(150d) - 1d), 0d, 1d);

        // contrast: întindere robustă P5–P95
        var histo = new long[256];
        foreach (var v in p)
            histo[v]++;
        // Percentiles are taken on the resized gray image, so contrast 1.0 means P5 is 0 and P95
        // is 255.
        var contrast = (Percentila(histo, p.Length, 0.95)
                        - Percentila(histo, p.Length, 0.05)) / 255.0;

        // reflexiile: fracție de pixeli aproape-albi; calitatea scade liniar între
        // 0.25 (calitate maximă) și 0.60 (calitate zero).
        long albi = 0;
        var nCanale = imagine.Canale;
        // For color images, glare is counted on the full-size original, requiring all of the first
        // three channels to be ≥250. Otherwise it uses the resized gray histogram.
        if (nCanale >= 3)
        {
            var pixeliOriginal = imagine.Pixeli;
            for (var i = 0; i < pixeliOriginal.Length; i += nCanale)
                if (pixeliOriginal[i] >= 250 && pixeliOriginal[i + 1] >= 250 && pixeliOriginal[i + 2] >= 250)
                    albi++;
        }
        else
        {
            for (var v = 250; v < 256; v++)
                albi += histo[v];
        }
        // The denominator is the pixel count of the image each branch counted on.
        var refAlbi = (double)albi / (nCanale >= 3 ? (long)imagine.Latime * imagine.Inaltime : p.Length);
        var refOpt = 0.25;
        var refSlab = 0.60;
        // Example: 0.40 white gives 1 − 0.15/0.35 ≈ 0.571, below the 0.6 problem threshold.
        var ref_ = refAlbi <= refOpt ? 1.0
            : refAlbi >= refSlab ? 0.0
            : 1.0 - (refAlbi - refOpt) / (refSlab - refOpt);

        // rezoluția efectivă: liniar între praguri (0.5 la pragul slab, 1 la cel bun)
        double? rez = dpiEfectiv is { } dpiE
            ? Math.Clamp((dpiE - DpiSlab) / (DpiBun - DpiSlab), 0, 1) * 0.5 + 0.5
            : null;

        var probleme = new List<ProblemaCalitate>();
        if (claritate < 0.4)
            probleme.Add(ProblemaCalitate.Neclar);
        if (contrast < 0.4)
            probleme.Add(ProblemaCalitate.ContrastMic);
        if (ref_ < 0.6)
            probleme.Add(ProblemaCalitate.Reflexii);
        if (dpiEfectiv is < DpiSlab)
            probleme.Add(ProblemaCalitate.RezolutieMica);

        return new Calitate
        {
            Scor = Math.Round(new[] { claritate, contrast, ref_, rez ?? 1.0 }.Min(), 3),
            Claritate = Math.Round(claritate, 3),
            RezolutieEfectivaDpi = dpiEfectiv is { } dpiR ? Math.Round(dpiR, 1) : null,
            Contrast = Math.Round(contrast, 3),
            Reflexii = Math.Round(refAlbi, 3),
            Probleme = probleme,
        };
    }

    private static double Percentila(long[] hist, int total, double q)
    {
        // Returns the first gray value whose cumulative count exceeds q·total.
        var tinta = (long)(q * total);
        long cumulat = 0;
        for (var v = 0; v < 256; v++)
        {
            cumulat += hist[v];
            if (cumulat > tinta)
                return v;
        }
        return 255;
    }
}
