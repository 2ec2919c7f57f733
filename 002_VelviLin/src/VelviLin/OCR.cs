using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.Documente;
using VelviLin.Core.PdfEditor;

namespace VelviLin;

/// <summary>Imaginea de intrare a unui OCR — PDF sau imagine — cu rotația aplicată; sursa uneia
/// dintre căile de mai jos.</summary>
public sealed record SursaOcr(string Fisier, int Pagina, double Rotatie, Rect? Zona)
{
  /// <summary>Rezoluția (DPI) la care se randează paginile PDF de intrare.</summary>
  public const double DpiPagina = 400;

  /// <summary>Randează imaginea de intrare ca raster — pentru detectarea triunghiurilor, care lucrează pe
  /// cuva gri. O singură decodificare per evaluare, partajată între toate încercările.</summary>
  public Raster Randeaza()
  {
    // A negative page means the file is an image: it is read as is, with neither rotation nor crop
    // applied.
    if (Pagina < 0)
      return ImaginiOcr.RasterDinFisier(Fisier);

    var b = ImaginiOcr.Roteste(
      PdfPageRenderer.RenderPage(Fisier, Pagina, (int)DpiPagina)
        ?? throw new InvalidOperationException($"Nu pot randa pagina {Pagina + 1} din {Fisier}."),
      Rotatie);
    // The zone is given as fractions of the rotated page, so it is scaled to pixels after
    // rotation; 0.5 of a 3000 px width gives 1500.
    if (Zona is Rect z)
      b = ImaginiOcr.Decupeaza(b, (int)Math.Round(z.X * b.PixelWidth), (int)Math.Round(z.Y * b.PixelHeight),
        (int)Math.Round(z.Width * b.PixelWidth), (int)Math.Round(z.Height * b.PixelHeight))
        ?? throw new InvalidOperationException($"Zona din {Fisier} iese din imagine.");
    return ImaginiOcr.CaRaster(b, DpiPagina);
  }
}

/// <summary>Rezultatul evaluării unui document OCR: eticheta, rezultatul și sursa.</summary>
public sealed class RezultatOcr : IDisposable
{
  /// <summary>Denumirea afișată în raport — <c>Nume, pagina N</c> pentru file PDF.</summary>
  public required string Eticheta { get; init; }
  /// <summary>Triunghiurile detectate și ce s-a ales (<see cref="RezultatModA.Decupaje"/> se eliberează la
  /// <see cref="Dispose"/>).</summary>
  public required RezultatModA Rezultat { get; init; }
  /// <summary>Imaginea de intrare, trăind cât timp trăiește rezultatul — de ea se agață modelul revizuit,
  /// pentru repetarea analizei cu alți parametri fără recitirea acelui fișier.</summary>
  public SursaOcr? Sursa { get; init; }
  /// <summary>Imaginile de inspecție ale evaluării, ținute în viață cât trăiește rezultatul și eliberate o
  /// dată cu el.</summary>
  public IDisposable? Detalii { get; init; }

  /// <inheritdoc/>
  public void Dispose()
  {
    Rezultat.Decupaje?.Dispose();
    Detalii?.Dispose();
  }
}

/// <summary>Suport pentru OCR GUI: bitmap-uri ca intrări pentru modulele B și A și citirea unui
/// <see cref="Raster"/> înapoi dintr-un <see cref="BitmapSource"/>.</summary>
public static class ImaginiOcr
{
  /// <summary>Rotește imaginea cu unghiul (grad, sens orar); latura bitmap-ului se umflă cât să încapă
  /// imaginea întreagă, zonele neacoperite rămânând transparente. Un unghi nul întoarce sursa.</summary>
  public static BitmapSource Roteste(BitmapSource sursa, double unghi)
  {
    // C# % keeps the sign of the dividend, so -90 gives -90 here and is shifted to 270 below; any
    // multiple of 360 returns the source unchanged.
    double u = unghi % 360;
    if (u < 0)
      u += 360;
    if (u == 0)
      return sursa;

    // A DPI of zero or less would make the 96/DPI scaling divide by zero, so 96 is assumed.
    double dx = sursa.DpiX > 0 ? sursa.DpiX : 96, dy = sursa.DpiY > 0 ? sursa.DpiY : 96;
    int w = sursa.PixelWidth, h = sursa.PixelHeight;
    double rad = u * Math.PI / 180;
    double c = Math.Abs(Math.Cos(rad)), s = Math.Abs(Math.Sin(rad));
    // Bounding box of the rotated rectangle: for 100×50 at 30°, width is ceil(100·0.866 + 50·0.5)
    // = 112 and height ceil(100·0.5 + 50·0.866) = 94.
    int bw = (int)Math.Ceiling(w * c + h * s), bh = (int)Math.Ceiling(w * s + h * c);
    if (bw <= 0 || bh <= 0)
      return sursa;

    var rtb = new RenderTargetBitmap(bw, bh, dx, dy, PixelFormats.Pbgra32);
    // WPF drawing works in 1/96-inch units, so pixel sizes are scaled by 96/DPI; otherwise an
    // image above 96 DPI would be drawn too large and clipped.
    double lDip = w * 96.0 / dx, hDip = h * 96.0 / dy, bwDip = bw * 96.0 / dx, bhDip = bh * 96.0 / dy;
    var dv = new DrawingVisual();
    using (DrawingContext dc = dv.RenderOpen())
    {
      // Order matters: move the image centre to the origin, rotate about it, then move it to the
      // centre of the enlarged bitmap.
      var gr = new TransformGroup();
      gr.Children.Add(new TranslateTransform(-lDip / 2, -hDip / 2));
      gr.Children.Add(new RotateTransform(u));
      gr.Children.Add(new TranslateTransform(bwDip / 2, bhDip / 2));
      dc.PushTransform(gr);
      dc.DrawImage(sursa, new Rect(0, 0, lDip, hDip));
      dc.Pop();
    }
    rtb.Render(dv);
    rtb.Freeze();
    return rtb;
  }

  /// <summary>Decupează regiunea dată dintr-un bitmap sursă; regiunea e constrânsă în limitele imaginii,
  /// <see langword="null"/> dacă nu mai rămâne nimic.</summary>
  public static CroppedBitmap? Decupeaza(BitmapSource sursa, int x, int y, int latime, int inaltime)
  {
    if (x < 0)
      x = 0;
    if (y < 0)
      y = 0;
    // Clamping happens after x and y are moved to zero, so a region starting left of the image
    // keeps its original width rather than losing the part cut off.
    if (x + latime > sursa.PixelWidth)
      latime = sursa.PixelWidth - x;
    if (y + inaltime > sursa.PixelHeight)
      inaltime = sursa.PixelHeight - y;
    if (latime <= 0 || inaltime <= 0)
      return null;

    var cb = new CroppedBitmap(sursa, new Int32Rect(x, y, latime, inaltime));
    cb.Freeze();
    return cb;
  }

  /// <summary>Convertește un bitmap (orice format suportat de WPF) în <see cref="Raster"/> RGB24.</summary>
  public static Raster CaRaster(BitmapSource sursa, double dpi)
  {
    var fb = new FormatConvertedBitmap(sursa, PixelFormats.Rgb24, null, 0);
    // Three bytes per pixel with no row padding; the buffer length and the stride given to Raster
    // must agree.
    int pas = fb.PixelWidth * 3;
    var px = new byte[pas * fb.PixelHeight];
    fb.CopyPixels(px, pas, 0);
    return new Raster(fb.PixelWidth, fb.PixelHeight, 3, dpi, px);
  }

  public static Raster RasterDinFisier(string cale, double dpi = 0)
  {
    var bmp = new BitmapImage();
    bmp.BeginInit();
    // OnLoad reads the whole file during EndInit, so the file is not held open afterwards.
    bmp.CacheOption = BitmapCacheOption.OnLoad;
    bmp.UriSource = new Uri(cale);
    bmp.EndInit();
    bmp.Freeze();
    return CaRaster(bmp, dpi);
  }

  /// <summary>Construiește un <see cref="BitmapSource"/> (pentru <c>OcrView</c>) dintr-un
  /// <see cref="Raster"/> cu 1 sau 3 canale.</summary>
  public static BitmapSource CaBitmap(Raster r)
  {
    PixelFormat pf = r.Canale switch
    {
      3 => PixelFormats.Rgb24,
      1 => PixelFormats.Gray8,
      _ => throw new NotSupportedException($"{r.Canale} canale"),
    };
    // The pixels are copied to a new array; the stride comes from the raster itself, so padded
    // rows are kept.
    var bs = BitmapSource.Create(r.Latime, r.Inaltime, 96, 96, pf, null, r.Pixeli.ToArray(), r.Pas);
    bs.Freeze();
    return bs;
  }

  /// <summary>Micșorează un <see cref="BitmapSource"/> cu latura lungă ≤ <paramref name="latura"/>
  /// (proporțional, nu mărește) — pentru destinațiile reduse (<c>Image</c> WPF) ale miniaturilor.</summary>
  public static BitmapSource Micsorata(BitmapSource sursa, int latura)
  {
    // Capped at 1 so small images are never enlarged; 4000×3000 with side 200 gives 0.05, i.e.
    // 200×150.
    double r = Math.Min(1, (double)latura / Math.Max(sursa.PixelWidth, sursa.PixelHeight));
    BitmapSource convertita = new FormatConvertedBitmap(
      r < 1 ? new TransformedBitmap(sursa, new ScaleTransform(r, r)) : sursa, PixelFormats.Bgr24, null, 0);
    // The copy into a WriteableBitmap materialises the scaled pixels once instead of leaving a
    // conversion chain over the source.
    var wb = new WriteableBitmap(convertita);
    wb.Freeze();
    return wb;
  }
}
