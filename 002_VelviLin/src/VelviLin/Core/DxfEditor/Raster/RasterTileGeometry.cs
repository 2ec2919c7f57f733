using System.Windows;
using System.Windows.Media;

namespace VelviLin.Core.DxfEditor.Raster;

/// <summary>
/// Geometria în desen a unei instanțe de imagine: cele patru colțuri exterioare ale pixelilor
/// extremi (N-V, N-E, S-E, S-V) după rotație, încadrarea lor axis-aligned (restrânsă la decupaj,
/// dacă există) și lățimea footprint-ului (latura de nord).
/// </summary>
public sealed class RasterTileGeometry
{
    public Point CornerNW { get; private init; }
    public Point CornerNE { get; private init; }
    public Point CornerSE { get; private init; }
    public Point CornerSW { get; private init; }
    public Rect? WorldClip { get; private init; }

    public double MinX { get; private init; }
    public double MinY { get; private init; }
    public double MaxX { get; private init; }
    public double MaxY { get; private init; }
    public bool IsEmpty { get; private init; }
    public double FootprintWidth { get; private init; }

    /// <summary>
    /// Calculează geometria desenului pentru o instanță de imagine.
    ///
    /// Colțurile sunt marginile exterioare ale pixelilor (offset -0.5 față de centrul pixelului),
    /// rotite cu -Rotation grade în jurul centrului lor. Decupajul, dacă există, restrânge
    /// încadrarea și e păstrat ca WorldClip; o intersecție vidă marchează geometria ca goală.
    /// </summary>
    public static RasterTileGeometry For(RasterSource source, RasterTile tile)
    {
        // PixelToWorld takes pixel centres at integer coordinates, so -0.5 and PixelWidth - 0.5
        // are the outer edges. For a 100 px wide image the corners span -0.5 to 99.5, which is the
        // full 100 pixels.
        var nw = source.Geo.PixelToWorld(-0.5, -0.5);
        var ne = source.Geo.PixelToWorld(source.PixelWidth - 0.5, -0.5);
        var se = source.Geo.PixelToWorld(source.PixelWidth - 0.5, source.PixelHeight - 0.5);
        var sw = source.Geo.PixelToWorld(-0.5, source.PixelHeight - 0.5);

        // Near-zero rotation is skipped, so unrotated corners stay exact instead of picking up
        // cos/sin rounding.
        if (Math.Abs(tile.Rotation) > 1e-9)
        {
            // For an affine georeference the four corners form a parallelogram, so their average
            // equals the NW–SE diagonal midpoint used as the pivot in ImagineInDesen.
            var centru = Centroid(nw, ne, se, sw);
            // The angle is negated to match RotateAt(-tile.Rotation) in ImagineInDesen. The
            // corners here and the vectorisation matrix must rotate the same way, or contours land
            // off the image.
            double theta = -tile.Rotation * Math.PI / 180.0;
            double cos = Math.Cos(theta);
            double sin = Math.Sin(theta);
            nw = Rotate(nw, centru, cos, sin);
            ne = Rotate(ne, centru, cos, sin);
            se = Rotate(se, centru, cos, sin);
            sw = Rotate(sw, centru, cos, sin);
        }

        // After a 45° rotation a square of side s gets a box of side s·√2.
        double minX = Math.Min(Math.Min(nw.X, ne.X), Math.Min(se.X, sw.X));
        double minY = Math.Min(Math.Min(nw.Y, ne.Y), Math.Min(se.Y, sw.Y));
        double maxX = Math.Max(Math.Max(nw.X, ne.X), Math.Max(se.X, sw.X));
        double maxY = Math.Max(Math.Max(nw.Y, ne.Y), Math.Max(se.Y, sw.Y));

        Rect? worldClip = null;
        bool empty = false;
        if (tile.Crop is not null)
        {
            var cropWorld = tile.Crop.Resolve(source.Geo);
            // WorldClip is kept even when the intersection turns out empty.
            worldClip = cropWorld;
            double iMinX = Math.Max(minX, cropWorld.X);
            double iMinY = Math.Max(minY, cropWorld.Y);
            double iMaxX = Math.Min(maxX, cropWorld.Right);
            double iMaxY = Math.Min(maxY, cropWorld.Bottom);
            // A crop that only touches the image edge, giving zero width or height, also counts as
            // empty.
            if (iMinX >= iMaxX || iMinY >= iMaxY)
            {
                // Min/Max keep the uncropped rotated box here, so callers must test IsEmpty before
                // using them. IntersectsViewport does.
                empty = true;
            }
            else
            {
                minX = iMinX;
                minY = iMinY;
                maxX = iMaxX;
                maxY = iMaxY;
            }
        }

        return new RasterTileGeometry
        {
            CornerNW = nw,
            CornerNE = ne,
            CornerSE = se,
            CornerSW = sw,
            WorldClip = worldClip,
            MinX = minX,
            MinY = minY,
            MaxX = maxX,
            MaxY = maxY,
            IsEmpty = empty,
            FootprintWidth = Distance(nw, ne),
        };
    }

    /// <summary>
    /// Încadrarea axis-aligned a imaginii întregi (fără decupaj), după rotație.
    /// </summary>
    public static Rect FullImageBounds(RasterSource source, double rotation)
    {
        var g = For(source, new RasterTile { Rotation = rotation });
        return BoundingBox(g.CornerNW, g.CornerNE, g.CornerSE, g.CornerSW);
    }

    /// <summary>
    /// Transformarea «pixeli nativi → desen»: georeferențierea imaginii, urmată de rotația
    /// instanței în jurul centrului imaginii.
    /// </summary>
    public static Matrix ImagineInDesen(RasterSource source, RasterTile tile)
    {
        var geo = source.Geo;
        // The input here uses edge-based pixel coordinates, where 0 is the left edge of the first
        // pixel. The -0.5 shift turns that into the centre-based coordinate the georeference
        // expects.
        var m = new Matrix(1, 0, 0, 1, -0.5, -0.5);
        m.Append(new Matrix(geo.ScaleX, geo.SkewY, geo.SkewX, geo.ScaleY, geo.OriginX, geo.OriginY));
        if (Math.Abs(tile.Rotation) > 1e-9)
        {
            var a = geo.PixelToWorld(-0.5, -0.5);
            var c = geo.PixelToWorld(source.PixelWidth - 0.5, source.PixelHeight - 0.5);
            var pivot = new Point((a.X + c.X) / 2, (a.Y + c.Y) / 2);
            var rot = Matrix.Identity;
            rot.RotateAt(-tile.Rotation, pivot.X, pivot.Y);
            m.Append(rot);
        }
        return m;
    }

    /// <summary>Verifică dacă încadrarea (nevidă) intersectează viewport-ul dat.</summary>
    public bool IntersectsViewport(double viewMinX, double viewMinY, double viewMaxX, double viewMaxY)
    {
        // The comparisons are inclusive, so a box that only touches the viewport edge counts as
        // visible.
        return !IsEmpty && MaxX >= viewMinX && MinX <= viewMaxX && MaxY >= viewMinY && MinY <= viewMaxY;
    }

    private static Rect BoundingBox(params Point[] points)
    {
        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        foreach (var p in points)
        {
            minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y);
            maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y);
        }
        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    private static Point Centroid(Point a, Point b, Point c, Point d)
    {
        return new Point((a.X + b.X + c.X + d.X) / 4.0, (a.Y + b.Y + c.Y + d.Y) / 4.0);
    }

    private static Point Rotate(Point p, Point pivot, double cos, double sin)
    {
        double x = p.X - pivot.X;
        double y = p.Y - pivot.Y;
        return new Point(pivot.X + x * cos - y * sin, pivot.Y + x * sin + y * cos);
    }

    private static double Distance(Point a, Point b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }
}
