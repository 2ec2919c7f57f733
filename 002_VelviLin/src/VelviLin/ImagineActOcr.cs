using System.Windows;
using System.Windows.Media.Imaging;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.Documente;

namespace VelviLin;

/// <summary>
/// Imaginea intrarii A pentru panoul OCR, impreuna cu functia coordonate-document ->
/// coordonate-vizualizare. Coordonatele campurilor nu-s pe imagine direct: se aplica
/// omografia poligonului documentului, apoi rotatia data de orientarea lui.
/// </summary>
public sealed class ImagineActOcr
{
    public required BitmapSource Imagine { get; init; }
    public required Func<Punct, Point> DinPagina { get; init; }

    /// <summary>
    /// Nul cand decupajul lipseste sau e eliberat, ori cand poligonul nu are patru colturi.
    /// </summary>
    public static ImagineActOcr? Construieste(DocumentIdentitate doc, DepozitDecupaje depozit)
    {
        // A missing store or missing crop id yields null rather than throwing.
        Raster? r = doc.Decupaj is { } id ? depozit?.Ia(id) : null;
        if (r is null || r.EsteEliberat) return null;
        Func<Punct, Point>? f = Mapare(doc, r.Latime, r.Inaltime);
        if (f is null) return null;

        // Omografia lucreaza pe raster NEROTIT, de aceea rotirea se aplica dupa.
        int gradTrigonometric = GradeTrigonometric(doc.OrientareGrade);
        using Raster rotit = Geometrie.Roteste(r, gradTrigonometric);
        return new ImagineActOcr { Imagine = ALaBitmapSource(rotit), DinPagina = f };
    }

    private static int GradeTrigonometric(int grade)
    {
        // Turns the document's orientation into a counter-clockwise angle in 0..359, even for
        // negative or oversized input. For example, 90 gives 270, -90 gives 90, and 450 gives 270.
        return ((360 - grade) % 360 + 360) % 360;
    }

    /// <summary>Functia aplica omografia intrarii A, in rasterul deja rotit pentru afisaj.</summary>
    public static Func<Punct, Point>? Mapare(DocumentIdentitate doc, int latime, int inaltime)
    {
        if (doc.Poligon.Count != 4) return null;
        // The polygon corners are matched in order to the raster corners: top-left, top-right,
        // bottom-right, bottom-left. Reordering them would mirror or skew every mapped field.
        Omografie omografie = Omografie.DinPatruPuncte(
            doc.Poligon,
            [
                new Punct(0, 0), new Punct(latime, 0),
                new Punct(latime, inaltime), new Punct(0, inaltime)
            ]);
        int rotire = GradeTrigonometric(doc.OrientareGrade);

        // Any angle that is not a right angle falls to the default case and is left unrotated.
        return p =>
        {
            Punct v = omografie.Aplica(p);
            // La 90: x' = inaltime − y si y' = x.
            return rotire switch
            {
                90 => new Point(inaltime - v.Y, v.X),
                180 => new Point(latime - v.X, inaltime - v.Y),
                270 => new Point(v.Y, latime - v.X),
                _ => new Point(v.X, v.Y)
            };
        };
    }

    private static BitmapSource ALaBitmapSource(Raster r)
    {
        System.Windows.Media.PixelFormat format = r.Canale switch
        {
            1 => System.Windows.Media.PixelFormats.Gray8,
            3 => System.Windows.Media.PixelFormats.Rgb24,
            _ => throw new NotSupportedException($"Raster cu {r.Canale} canale.")
        };
        // Setting 96 dpi makes WPF units equal pixels, so points from DinPagina line up with the
        // image. ToArray copies the pixels, so disposing rotit afterwards is harmless.
        BitmapSource b = BitmapSource.Create(
            r.Latime, r.Inaltime, 96, 96, format, null, r.Pixeli.ToArray(), r.Pas);
        // Freezing lets the bitmap be used from the UI thread even when it was built elsewhere.
        b.Freeze();
        return b;
    }
}
