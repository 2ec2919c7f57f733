/*
 * Vectorizes the part of a raster image instance that falls inside a drawing-space region. The
 * region is mapped through the inverse of the pixel-to-drawing matrix into a native pixel window
 * and clamped to the tile's window. A reduction step is then chosen to respect the pixel budget,
 * and the window is read in strips into a boolean map of dark cells. That map goes to the
 * vectorizer with a callback that maps cells back to drawing coordinates. Results can optionally
 * be cleaned up, and contours whose vertex average falls outside the tile's crop are dropped.
 * Failures come back as RezultatTile.Eroare instead of exceptions.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VelviLin.Core.Vectorizare;

namespace VelviLin.Core.DxfEditor.Raster;

/// <summary>
/// Leagă imaginea raster de vectorizare: decodează bitmap-ul nativ, îl citește pe fâșii
/// (cu reducere dacă zona depășește limita de pixeli) și mapează contururile detectate
/// în desen prin transformarea instanței (georeferențiere + rotație).
/// </summary>
public static class RasterVectorizare
{
    /// <summary>
    /// Every character in this set is replaced with an underscore in layer names.
    /// </summary>
    private const string CaractereInterzise = "<>/\\\":;?*|='";

    /// <summary>Layer-ul țintă: același nume sanitizat ca la imaginile georeferențiate.</summary>
    public static string NumeLayer(string numeGrup)
    {
        // A null group name is treated as empty.
        string nume = (numeGrup ?? "").Trim();
        foreach (char ch in CaractereInterzise) nume = nume.Replace(ch, '_');
        // Underscores left at the ends by the replacement are trimmed too, so "<plan>" becomes
        // "_plan_" and then "plan" before the suffix is added.
        nume = nume.Trim('_', ' ');
        // A name made only of forbidden characters or spaces trims to nothing and falls back to
        // "plan".
        if (nume.Length == 0) nume = "plan";
        return nume + VectorizareRaster.SuffixLayer;
    }

    /// <param name="zonaDesen">Zona de vectorizat în desen; gol = footprint-ul întreg.</param>
    /// <param name="numeLayer">Layerul în care se creează rezultatul.</param>
    public static RezultatTile Vectorizeaza(
        RasterSource source,
        RasterTile tile,
        Rect zonaDesen,
        VectorizareOptiuni optiuni,
        string numeLayer,
        OptiuniPostprocesare? curatare = null,
        Action<string>? progres = null)
    {
        string numeFisier = System.IO.Path.GetFileName(source.FilePath);
        // An empty region means the whole rotated image, without the crop; the crop is applied
        // further down.
        if (zonaDesen.IsEmpty) zonaDesen = RasterTileGeometry.FullImageBounds(source, tile.Rotation);
        var pixelInDesen = RasterTileGeometry.ImagineInDesen(source, tile);

        // With a zero determinant, drawing points cannot be mapped back to pixels, so the call
        // reports an error.
        if (!pixelInDesen.HasInverse)
        {
            return new RezultatTile { NumeFisier = numeFisier, NumeLayer = numeLayer, Eroare = "Transformarea imaginii e singulară." };
        }

        // Matrix is a value type, so inverting the copy leaves pixelInDesen intact for the forward
        // mapping used by the vectorizer callback.
        var inversă = pixelInDesen;
        inversă.Invert();

        var geometrie = RasterTileGeometry.For(source, tile);
        Rect zonaRasterizareDesen = zonaDesen;
        if (geometrie.WorldClip is { } clipMondo)
        {
            // Limităm zona la decupajul tile-ului.
            zonaRasterizareDesen.Intersect(clipMondo);
            // A region that misses the crop gives an empty result with no error.
            if (zonaRasterizareDesen.IsEmpty)
            {
                return new RezultatTile { NumeFisier = numeFisier, NumeLayer = numeLayer };
            }
        }

        // Colțurile zonei în pixeli nativi
        var coltPixel = new[]
        {
            inversă.Transform(new Point(zonaRasterizareDesen.Left, zonaRasterizareDesen.Top)),
            inversă.Transform(new Point(zonaRasterizareDesen.Right, zonaRasterizareDesen.Top)),
            inversă.Transform(new Point(zonaRasterizareDesen.Right, zonaRasterizareDesen.Bottom)),
            inversă.Transform(new Point(zonaRasterizareDesen.Left, zonaRasterizareDesen.Bottom)),
        };
        // Rotation can make the drawing rectangle non-axis-aligned in pixel space, so its four
        // mapped corners are boxed.
        double minaX = double.MaxValue, minaY = double.MaxValue, maxaX = double.MinValue, maxaY = double.MinValue;
        foreach (var c in coltPixel)
        {
            minaX = Math.Min(minaX, c.X); maxaX = Math.Max(maxaX, c.X);
            minaY = Math.Min(minaY, c.Y); maxaY = Math.Max(maxaY, c.Y);
        }

        // Limitat la fereastra tile-ului în imagine
        var imaginiZonăTotală = Bounds(source, tile);
        // Floor and ceiling widen the box to whole pixels; for example, 10.3..20.7 becomes x0 = 10
        // with right edge 21, a width of 11, before clamping to the tile window.
        int x0 = Math.Max(imaginiZonăTotală.X, (int)Math.Floor(minaX));
        int y0 = Math.Max(imaginiZonăTotală.Y, (int)Math.Floor(minaY));
        int lățimeRasterizare = Math.Min(imaginiZonăTotală.X + imaginiZonăTotală.Width, (int)Math.Ceiling(maxaX)) - x0;
        int înălțimeRasterizare = Math.Min(imaginiZonăTotală.Y + imaginiZonăTotală.Height, (int)Math.Ceiling(maxaY)) - y0;
        // A region outside the window gives a zero or negative size, and this check catches it
        // along with slivers narrower than 3 pixels.
        if (lățimeRasterizare < 3 || înălțimeRasterizare < 3)
        {
            return new RezultatTile { NumeFisier = numeFisier, NumeLayer = numeLayer };
        }

        progres?.Invoke($"{numeFisier}: citire pixeli...");
        // Decoding happens only after the cheap geometric checks have passed.
        var sursaNativă = source.DecodeazaNativ(out string? eroareDecodare);
        if (sursaNativă is null)
        {
            return new RezultatTile { NumeFisier = numeFisier, NumeLayer = numeLayer, Eroare = eroareDecodare };
        }
        // This finds the smallest whole step whose reduced grid fits MaximPixeli; the long cast
        // avoids int overflow. For example, a 10000x8000 window with a budget of 20,000,000 gives
        // step 2 (5000x4000).
        int pas = 1;
        while ((long)(lățimeRasterizare / pas) * (înălțimeRasterizare / pas) > optiuni.MaximPixeli)
        {
            pas++;
        }
        // Integer division drops the last window rows and columns that do not fill a whole cell.
        int lățimeVectorizare = lățimeRasterizare / pas;
        int înălțimeVectorizare = înălțimeRasterizare / pas;
        // Even with reduction, the grid must be at least 3x3.
        if (lățimeVectorizare < 3 || înălțimeVectorizare < 3)
        {
            return new RezultatTile { NumeFisier = numeFisier, NumeLayer = numeLayer };
        }

        bool[] harta;
        // Exceptions from cropping, conversion or copying pixels are returned as the result's
        // error.
        try
        {
            harta = CitesteFasiiNegru(
                sursaNativă,
                x0, y0,
                lățimeRasterizare, înălțimeRasterizare,
                pas, lățimeVectorizare, înălțimeVectorizare);
        }
        catch (System.Exception ex)
        {
            return new RezultatTile { NumeFisier = numeFisier, NumeLayer = numeLayer, Eroare = ex.Message };
        }

        if (pas > 1)
        {
            progres?.Invoke($"{numeFisier}: vectorizare la {pas}x reducere ({lățimeVectorizare}x{înălțimeVectorizare})");
        }

        // La reducere, parametrii exprimați în pixeli sunt scalați cu pasul.
        var detalii = Vectorizare.Vectorizare.Ruleaza(
            harta, lățimeVectorizare, înălțimeVectorizare,
            (vx, vy) => pixelInDesen.Transform(new Point(x0 + vx * pas, y0 + vy * pas)),
            OptiuniLaPasScalat(optiuni, pas),
            m => progres?.Invoke(numeFisier + ": " + m));

        // Contour vertices are already in drawing coordinates: the callback maps cell (vx, vy) to
        // native pixel (x0 + vx*pas, y0 + vy*pas), so with pas 2 and x0 100, vx 5 becomes x 110.
        RezultatPostprocesare? curatareReport = null;
        IReadOnlyList<List<Point>> contururiDeReturnat = detalii.Poligoane;
        // Cleanup is optional; Detalii always keeps the uncleaned detection result.
        if (curatare is not null)
        {
            progres?.Invoke($"{numeFisier}: curatare post-detectare linii");
            curatareReport = Postprocesare.Curata(detalii.Poligoane, curatare);
            contururiDeReturnat = curatareReport.Contururi;
        }

        var liniiRetur = new List<List<Point>>();
        foreach (var contur in contururiDeReturnat)
        {
            // The test uses the average of the vertices, so a contour that crosses the crop edge
            // is kept when that average lies inside.
            if (geometrie.WorldClip is { } clip2 && !clip2.Contains(Centroid(contur)))
            {
                continue;  // Centroidul conturului e în afara decupajului tile-ului.
            }
            liniiRetur.Add(contur);
        }
        // Eroare here is the vectorizer's own error, if any; polygons are filtered but Detalii is
        // not.
        return new RezultatTile
        {
            NumeFisier = numeFisier,
            NumeLayer = numeLayer,
            Poligoane = liniiRetur,
            Detalii = detalii,
            Eroare = detalii.Eroare,
            PasReducere = pas,
            Curatare = curatareReport,
        };
    }

    /// <summary>Fereastra de pixeli nativi acoperită de tile: încadrarea colțurilor de skew sau imaginea întreagă.</summary>
    private static Int32Rect Bounds(RasterSource source, RasterTile tile)
    {
        // With no skew, or a skew that maps to the whole image, the window is the full image.
        if (tile.Skew is not { } skewGeo || skewGeo.IsIdentity(source.PixelWidth, source.PixelHeight))
        {
            return new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight);
        }
        var cele4 = skewGeo.Corners;
        double minX = cele4[0].X, maxX = cele4[0].X, minY = cele4[0].Y, maxY = cele4[0].Y;
        for (int i = 1; i < cele4.Length; i++)
        {
            minX = Math.Min(minX, cele4[i].X); maxX = Math.Max(maxX, cele4[i].X);
            minY = Math.Min(minY, cele4[i].Y); maxY = Math.Max(maxY, cele4[i].Y);
        }
        // The corner box is rounded outward and clamped to the image; for example, x from 12.4 to
        // 980.2 on a 1000-wide image gives x 12 and width 969.
        int x = Math.Max(0, (int)Math.Floor(minX));
        int y = Math.Max(0, (int)Math.Floor(minY));
        int mx = Math.Min(source.PixelWidth, (int)Math.Ceiling(maxX));
        int my = Math.Min(source.PixelHeight, (int)Math.Ceiling(maxY));
        // The size is held at zero or more when the skew corners lie entirely outside the image.
        return new Int32Rect(x, y, Math.Max(0, mx - x), Math.Max(0, my - y));
    }

    /// <summary>
    /// Citește din imaginea nativă fereastra x0,y0 (width,height) pe fâșii, în tonuri de gri,
    /// și marchează fiecare celulă de pas x pas pixeli care conține cel puțin un pixel închis (&lt; 128).
    /// </summary>
    private static bool[] CitesteFasiiNegru(
        BitmapSource bgra, int x0, int y0, int width, int height,
        int pas, int vw, int vh)
    {
        // This holds one flag per reduced cell, row-major with vw cells per row.
        var results = new bool[vw * vh];
        // Each reduced row needs pas source rows of width Gray8 bytes, so a strip holds about
        // 4,000,000 bytes; for example, width 2000 at pas 2 gives 1000 reduced rows per strip.
        int randuriPerFâșie = Math.Max(1, 4_000_000 / Math.Max(1, width * pas));
        // The buffer is sized for a full strip and reused, and the last, shorter strip fills only
        // its start.
        var fasie = new byte[width * randuriPerFâșie * pas];

        int vy0 = 0;
        while (vy0 < vh)
        {
            int vh0 = Math.Min(randuriPerFâșie, vh - vy0);
            int srcY0 = y0 + vy0 * pas;
            // The source rows are limited to the bottom of the window.
            int srcH = Math.Min(vh0 * pas, (y0 + height) - srcY0);
            if (srcH <= 0)
            {
                break;
            }
            // Fâșia curentă, convertită la tonuri de gri (Gray8).
            var stripRegion = new CroppedBitmap(bgra, new Int32Rect(x0, srcY0, width, srcH));
            var gray = new FormatConvertedBitmap(stripRegion, PixelFormats.Gray8, null, 0);
            // The stride is width because Gray8 uses one byte per pixel.
            gray.CopyPixels(fasie, width, 0);

            for (int fvy = 0; fvy < vh0; fvy++)
            {
                int destRow = (vy0 + fvy) * vw;
                int firstSrcRow = fvy * pas;
                int lastSrcRow = Math.Min((fvy + 1) * pas, srcH);

                for (int sourceRow = firstSrcRow; sourceRow < lastSrcRow; sourceRow++)
                {
                    int sourceRowStart = sourceRow * width;
                    for (int fvx = 0; fvx < vw; fvx++)
                    {
                        // Once a cell is marked dark, its remaining pixels are skipped.
                        if (results[destRow + fvx]) continue;
                        int firstCol = fvx * pas;
                        int lastCol = Math.Min(firstCol + pas, width);
                        for (int col = firstCol; col < lastCol; col++)
                        {
                            // Gray values under 128 count as dark.
                            if (fasie[sourceRowStart + col] < 128)
                            {
                                results[destRow + fvx] = true;
                                break;
                            }
                        }
                    }
                }
            }
            vy0 += randuriPerFâșie;
        }
        return results;
    }

    /// <summary>
    /// Scalează parametrii de detectare exprimați în pixeli la pasul de reducere:
    /// pragul de arie cu pas², punțile, lungimile minime și toleranța cu pas, cu limite inferioare.
    /// </summary>
    private static VectorizareOptiuni OptiuniLaPasScalat(VectorizareOptiuni baza, int pas)
    {
        // At step 1 the same options instance is returned unchanged.
        if (pas <= 1)
        {
            return baza;
        }

        // Area thresholds scale with pas² and lengths with pas, for example 400 at pas 2 gives 100
        // before the floor of 20. A zero bridge or stub length stays zero instead of being raised
        // to its floor.
        return new VectorizareOptiuni
        {
            PragComponentaText = Math.Max(20, baza.PragComponentaText / (pas * pas)),
            PunteIntreruperi = baza.PunteIntreruperi > 0 ? Math.Max(1, baza.PunteIntreruperi / pas) : 0,
            LungimeMinimaCiot = baza.LungimeMinimaCiot > 0 ? Math.Max(2, baza.LungimeMinimaCiot / pas) : 0,
            TolerantaSimplificare = Math.Max(0.5, baza.TolerantaSimplificare / pas),
            AriaMinima = baza.AriaMinima,
            InchideLaMargine = baza.InchideLaMargine,
            MaximPixeli = baza.MaximPixeli,
        };
    }

    /// <summary>
    /// This is the plain average of the vertices, not the area centroid of the polygon.
    /// </summary>
    private static Point Centroid(List<Point> poly)
    {
        double sx = 0, sy = 0;
        foreach (var p in poly) { sx += p.X; sy += p.Y; }
        return new Point(sx / poly.Count, sy / poly.Count);
    }

    /// <summary>Rezultatul vectorizării unei instanțe de imagine.</summary>
    public sealed class RezultatTile
    {
        public string NumeFisier { get; init; } = "";
        public string NumeLayer { get; init; } = "";
        /// <summary>
        /// Defaults to an empty list, so early returns never give null polygons.
        /// </summary>
        public List<List<Point>> Poligoane { get; init; } = new();
        /// <summary>Rezultatul detectării complete (null la eșecuri înainte să pornească vectorizarea).</summary>
        public VectorizareRezultat? Detalii { get; init; }
        public string? Eroare { get; init; }
        /// <summary>
        /// Stays 1 on early returns and when no reduction was needed.
        /// </summary>
        public int PasReducere { get; set; } = 1;

        public int SterseCaNuAtingImobile { get; set; }
        public RezultatPostprocesare? Curatare { get; set; }
    }
}
