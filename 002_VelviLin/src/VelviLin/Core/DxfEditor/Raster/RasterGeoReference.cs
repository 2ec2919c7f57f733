using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace VelviLin.Core.DxfEditor.Raster;

/// <summary>Georeferențierea unui raster, citită din fișierul world companion
/// (<c>.tfw</c>/<c>.tifw</c>/<c>.tifwx</c>): transformarea afină pixel → coordonate de lume.</summary>
public sealed class RasterGeoReference
{
  private static readonly string[] WorldFileExtensions = [".tfw", ".tifw", ".tifwx"];

  public double ScaleX { get; init; }
  public double SkewY { get; init; }
  public double SkewX { get; init; }
  public double ScaleY { get; init; }
  public double OriginX { get; init; }
  public double OriginY { get; init; }

  /// <summary>Găsește fișierul world companion al rasterului, dacă există — ordine fixă TFW → TIFW → TIFWX,
  /// ca georeferința să nu depindă de ordinea apariției fișierelor în folder.</summary>
  public static string? FindWorldFile(string rasterPath)
  {
    if (string.IsNullOrWhiteSpace(rasterPath)) return null;
    var dir = Path.GetDirectoryName(rasterPath) ?? "";
    var baza = Path.GetFileNameWithoutExtension(rasterPath);
    foreach (var ext in WorldFileExtensions)
    {
      var candidat = Path.Combine(dir, baza + ext);
      if (File.Exists(candidat)) return candidat;
    }

    return null;
  }

  /// <summary>Citește un world file (6 valori în ordinea TFW: scalaX, skewY, skewX, scalaY,
  /// originX, originY) fără să arunce; <see langword="null"/> dacă e invalid sau degenerat.</summary>
  public static RasterGeoReference? TryLoad(string worldFilePath)
  {
    try
    {
      var valori = new double[6];
      int n = 0;
      foreach (var linie in File.ReadLines(worldFilePath))
      {
        var curat = linie.Trim();
        if (curat.Length == 0) continue;
        // A non-numeric line rejects the whole file instead of shifting the six values.
        if (!double.TryParse(curat, NumberStyles.Float, CultureInfo.InvariantCulture, out var val)) return null;
        valori[n++] = val;
        // Lines after the sixth value are ignored.
        if (n == 6) break;
      }

      if (n < 6) return null;
      var geo = new RasterGeoReference
      {
        ScaleX = valori[0],
        SkewY = valori[1],
        SkewX = valori[2],
        ScaleY = valori[3],
        OriginX = valori[4],
        OriginY = valori[5]
      };
      return geo.IsDegenerate ? null : geo;
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// The determinant of the affine matrix; near zero, the transformation cannot be inverted.
  /// </summary>
  public bool IsDegenerate => Math.Abs(ScaleX * ScaleY - SkewX * SkewY) < 1e-12;

  /// <summary>Coordonata de lume a coloanei/rândului <paramref name="col"/>/<paramref name="row"/>.</summary>
  public Point PixelToWorld(double col, double row) =>
      new(ScaleX * col + SkewX * row + OriginX,
          SkewY * col + ScaleY * row + OriginY);
}

/// <summary>Decupajul unui raster, în coordonate de lume (<see cref="MinX"/>..<see cref="MaxY"/>).
/// <see cref="X"/>/<see cref="Y"/>/<see cref="Width"/>/<see cref="Height"/> sunt decupajul vechi,
/// în pixeli, păstrat pentru config-urile vechi.</summary>
public sealed class RasterCrop
{
  public double MinX { get; set; }
  public double MinY { get; set; }
  public double MaxX { get; set; }
  public double MaxY { get; set; }

  public int? X { get; set; }
  public int? Y { get; set; }
  public int? Width { get; set; }
  public int? Height { get; set; }

  /// <summary>
  /// The pixel crop is used only when all four fields are present; otherwise the world rectangle
  /// applies.
  /// </summary>
  public bool IsLegacyPixelCrop => X is not null && Y is not null && Width is not null && Height is not null;

  /// <summary>Dreptunghiul de lume al decupajului. Pentru decupajul vechi în pixeli, e bounding box-ul
  /// celor patru colțuri transformate prin <paramref name="geo"/>.</summary>
  public Rect Resolve(RasterGeoReference geo)
  {
    // Negative widths are clamped to 0, so an inverted rectangle becomes empty instead of
    // throwing.
    if (!IsLegacyPixelCrop)
      return new Rect(MinX, MinY, Math.Max(0, MaxX - MinX), Math.Max(0, MaxY - MinY));

    var pixeleCol = X!.Value;
    var pixeleRow = Y!.Value;
    // The −0.5 offset moves from pixel centres, which is the TFW convention, to pixel edges. For
    // example, X=10 and Width=20 cover the columns from 9.5 to 29.5.
    var p = new[]
    {
      geo.PixelToWorld(pixeleCol - .5, pixeleRow - .5),
      geo.PixelToWorld(pixeleCol + Width!.Value - .5, pixeleRow - .5),
      geo.PixelToWorld(pixeleCol + Width!.Value - .5, pixeleRow + Height!.Value - .5),
      geo.PixelToWorld(pixeleCol - .5, pixeleRow + Height!.Value - .5)
    };
    // With rotation or skew the corners are not axis-aligned, so their bounding box is taken.
    var xMin = p.Min(pt => pt.X);
    var xMax = p.Max(pt => pt.X);
    var yMin = p.Min(pt => pt.Y);
    var yMax = p.Max(pt => pt.Y);
    return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
  }

  public static RasterCrop FromWorldRect(Rect rect)
    => new() { MinX = rect.X, MinY = rect.Y, MaxX = rect.Right, MaxY = rect.Bottom };
}

/// <summary>Cele patru colțuri ale unui raster deformat (skew), în sens orar de la stânga-sus.</summary>
public sealed class RasterSkew
{
  public double TopLeftX { get; set; }
  public double TopLeftY { get; set; }
  public double TopRightX { get; set; }
  public double TopRightY { get; set; }
  public double BottomRightX { get; set; }
  public double BottomRightY { get; set; }
  public double BottomLeftX { get; set; }
  public double BottomLeftY { get; set; }

  public Point[] Corners =>
      [
        new Point(TopLeftX, TopLeftY),
        new Point(TopRightX, TopRightY),
        new Point(BottomRightX, BottomRightY),
        new Point(BottomLeftX, BottomLeftY)
      ];

  public static RasterSkew FromCorners(Point topLeft, Point topRight, Point bottomRight, Point bottomLeft) => new()
  {
    TopLeftX = topLeft.X,
    TopLeftY = topLeft.Y,
    TopRightX = topRight.X,
    TopRightY = topRight.Y,
    BottomRightX = bottomRight.X,
    BottomRightY = bottomRight.Y,
    BottomLeftX = bottomLeft.X,
    BottomLeftY = bottomLeft.Y
  };

  /// <summary>Colțurile ideale ale unei imagini neskew-uite (origin stânga-sus, sens orar).</summary>
  public static RasterSkew Identity(int pixelWidth, int pixelHeight)
      => FromCorners(new Point(0, 0), new Point(pixelWidth, 0), new Point(pixelWidth, pixelHeight),
                     new Point(0, pixelHeight));

  /// <summary>True dacă colțurile coincid, cu toleranță de 0,5 px pe colț, cu cele ale unei imagini
  /// neskew-uite de dimensiuni <paramref name="pixelWidth"/>/<paramref name="pixelHeight"/>.</summary>
  public bool IsIdentity(int pixelWidth, int pixelHeight)
  {
    var referinta = Identity(pixelWidth, pixelHeight).Corners;
    var curente = Corners;
    for (int i = 0; i < 4; i++)
      if (Math.Abs(curente[i].X - referinta[i].X) > .5 || Math.Abs(curente[i].Y - referinta[i].Y) > .5)
        return false;
    return true;
  }

  /// <summary>Forma canonică a colțurilor, ca șir cu precizia roundtrip-ului
  /// <see langword="double"/>.</summary>
  public string Signature() => string.Join(";", Corners.Select(colt => $"{colt.X:R}={colt.Y:R}"));
}
