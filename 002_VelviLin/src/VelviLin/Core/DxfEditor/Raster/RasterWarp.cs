/*
 * Straightens a skewed image by stretching the quadrilateral given by the skew corners to fill its
 * own bounding box. The corners are scaled to the image's pixel size, and a projective map from
 * the unit square to that quad is built. Each output pixel inside the box gets a (u, v) position
 * in the box, is mapped into the quad, and is sampled bilinearly. The output has the input's size
 * and DPI, and pixels outside the box stay all zero. Degenerate corners or images return null.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelviLin.Core.DxfEditor.Raster;

public static class RasterWarp
{
    /// <param name="nativeWidth">Lățimea nativă la care se referă colțurile din skew; 0 = colțurile sunt deja în pixelii imaginii.</param>
    public static BitmapSource? Straighten(BitmapSource image, RasterSkew skew, int nativeWidth)
    {
        int width = image.PixelWidth, height = image.PixelHeight;
        if (width < 1 || height < 1) return null;
        // For example, a 2000-wide image with nativeWidth 4000 gives scale 0.5, so corner (1000,
        // 600) becomes (500, 300).
        double scale = nativeWidth > 0 ? (double)width / nativeWidth : 1.0;

        var corners = skew.Corners;
        for (int i = 0; i < corners.Length; i++)
            corners[i] = new Point(corners[i].X * scale, corners[i].Y * scale);

        // Returns null when there are not four corners or they do not form a usable quad.
        if (UnitSquareToQuad(corners) is not { } inverse) return null;

        double minX = corners[0].X, maxX = corners[0].X, minY = corners[0].Y, maxY = corners[0].Y;
        for (int i = 1; i < corners.Length; i++)
        {
            minX = Math.Min(minX, corners[i].X);
            maxX = Math.Max(maxX, corners[i].X);
            minY = Math.Min(minY, corners[i].Y);
            maxY = Math.Max(maxY, corners[i].Y);
        }
        double boxW = maxX - minX, boxH = maxY - minY;
        if (boxW < 1 || boxH < 1) return null;

        // Only pixels inside the box, clamped to the image, are computed.
        int lombă = Math.Max(0, (int)Math.Floor(minX));
        int rombă = Math.Min(width, (int)Math.Ceiling(maxX));
        int topRow = Math.Max(0, (int)Math.Floor(minY));
        int botRow = Math.Min(height, (int)Math.Ceiling(maxY));

        var bgra = ToBgra32(image);
        int stride = width * 4;
        var src = new byte[height * stride];
        bgra.CopyPixels(src, stride, 0);
        // The new array starts zeroed, so pixels that are never written stay transparent black.
        var dst = new byte[height * stride];

        for (int y = topRow; y < botRow; y++)
        {
            // Pixel centers are normalized within the box, so the box's top-left maps to corner 0,
            // its top-right to corner 1, its bottom-right to corner 2 and its bottom-left to
            // corner 3.
            double v = (y + 0.5 - minY) / boxH;
            int row = y * stride;
            for (int x = lombă; x < rombă; x++)
            {
                double u = (x + 0.5 - minX) / boxW;
                double w = inverse.G * u + inverse.H * v + 1.0;
                // Points where the projective denominator vanishes are left unwritten.
                if (Math.Abs(w) < 1e-12) continue;
                double sx = (inverse.A * u + inverse.B * v + inverse.C) / w;
                double sy = (inverse.D * u + inverse.E * v + inverse.F) / w;
                Sample(src, width, height, stride, sx, sy, dst, row + x * 4);
            }
        }
        var warped = BitmapSource.Create(width, height, image.DpiX, image.DpiY,
            PixelFormats.Bgra32, null, dst, stride);
        warped.Freeze();
        return warped;
    }

    /// <summary>Convertește imaginea în BGRA32, dacă nu e deja în acest format.</summary>
    private static BitmapSource ToBgra32(BitmapSource a)
    {
        if (a.Format == PixelFormats.Bgra32) return a;
        var converted = new FormatConvertedBitmap(a, PixelFormats.Bgra32, null, 0);
        converted.Freeze();
        return converted;
    }

    private static void Sample(byte[] src, int width, int height, int stride,
                               double px, double py, byte[] dst, int offset)
    {
        // The half-pixel shift converts to center-based indices; for example, px 10.75 gives
        // column 10 weighted 0.75 and column 11 weighted 0.25.
        double fx = px - 0.5, fy = py - 0.5;
        int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
        // Points more than one pixel beyond the edges are skipped, and points just outside are
        // clamped to edge pixels.
        if (x0 < -1 || y0 < -1 || x0 > width - 1 || y0 > height - 1) return;
        double dx = fx - x0, dy = fy - y0;
        int x0c = Math.Max(x0, 0);
        int y0c = Math.Max(y0, 0);
        int x1c = Math.Min(x0 + 1, width - 1);
        int y1c = Math.Min(y0 + 1, height - 1);
        int i00 = y0c * stride + x0c * 4;
        int i10 = y0c * stride + x1c * 4;
        int i01 = y1c * stride + x0c * 4;
        int i11 = y1c * stride + x1c * 4;
        double w00 = (1 - dx) * (1 - dy), w10 = dx * (1 - dy), w01 = (1 - dx) * dy, w11 = dx * dy;
        for (int c = 0; c < 4; c++)
        {
            double value = src[i00 + c] * w00 + src[i10 + c] * w10
                         + src[i01 + c] * w01 + src[i11 + c] * w11;
            // The value is rounded to the nearest integer and clamped to a byte.
            dst[offset + c] = (byte)Math.Clamp(value + 0.5, 0, 255);
        }
    }

    /// <summary>Transformare proiectivă: (u, v) → ((A·u + B·v + C) / w, (D·u + E·v + F) / w), cu w = G·u + H·v + 1.</summary>
    public sealed record ProjectiveMap(
        double A, double B, double C,
        double D, double E, double F,
        double G, double H)
    {
        public Point Transform(double u, double v)
        {
            double w = G * u + H * v + 1.0;
            // A vanishing denominator gives a NaN point instead of infinities.
            if (Math.Abs(w) < 1e-12) return new Point(double.NaN, double.NaN);
            return new Point((A * u + B * v + C) / w, (D * u + E * v + F) / w);
        }
    }

    public static ProjectiveMap? UnitSquareToQuad(Point[] quad)
    {
        if (quad.Length != 4) return null;
        double x0 = quad[0].X, y0 = quad[0].Y;
        double x1 = quad[1].X, y1 = quad[1].Y;
        double x2 = quad[2].X, y2 = quad[2].Y;
        double x3 = quad[3].X, y3 = quad[3].Y;
        // When sx and sy are zero the quad is a parallelogram and the map is affine; for example,
        // the square (0,0),(10,0),(10,10),(0,10) gives A = 10, E = 10 and the rest 0.
        double sx = x0 - x1 + x2 - x3;
        double sy = y0 - y1 + y2 - y3;

        ProjectiveMap map;
        if (Math.Abs(sx) < 1e-9 && Math.Abs(sy) < 1e-9)
        {
            map = new ProjectiveMap(
                x1 - x0, x3 - x0, x0,
                y1 - y0, y3 - y0, y0,
                0, 0);
            return IsSingular(map) ? null : map;
        }
        double dx1 = x1 - x2, dx2 = x3 - x2;
        double dy1 = y1 - y2, dy2 = y3 - y2;
        double denominator = dx1 * dy2 - dx2 * dy1;
        // A zero denominator means the corners are degenerate, so no map is returned.
        if (Math.Abs(denominator) < 1e-9) return null;

        double g = (sx * dy2 - dx2 * sy) / denominator;
        double h = (dx1 * sy - sx * dy1) / denominator;
        map = new ProjectiveMap(
            x1 - x0 + g * x1, x3 - x0 + h * x3, x0,
            y1 - y0 + g * y1, y3 - y0 + h * y3, y0,
            g, h);
        return IsSingular(map) ? null : map;
    }

    /// <summary>
    /// This tests only the linear 2x2 part, A·E − B·D.
    /// </summary>
    private static bool IsSingular(ProjectiveMap m) => Math.Abs(m.A * m.E - m.B * m.D) < 1e-9;
}
