/*
 * Draws PDF page annotations with a WPF DrawingContext over an image of the rendered page. A
 * caller gets a PDF-to-image matrix from PdfLaLocal and passes it to DeseneazaToate or Deseneaza.
 * Deseneaza pushes that matrix, then handles the annotation in one of two ways. Annotations with a
 * frame also push their own frame-to-PDF transform and are drawn in frame units. The others are
 * drawn directly in PDF units. Brushes, pens and geometries are frozen once built. Decoded images
 * are cached in a static weak table keyed on the annotation's byte array.
 */
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelviLin.Core.PdfEditor.Adnotari;

/// <summary>
/// Desenează adnotările peste o pagină PDF randată.
/// Sistemul de coordonate al adnotării e cel al PAGINII PDF, Y în sus:
/// <see cref="PdfLaLocal"/> face transformarea de la pagină la imaginea randată, iar adnotările
/// cu cadru își compun peste ea propria transformare cadru → PDF.
/// </summary>
public static class DesenatorAdnotari
{
   // Cache de imagini decodate, legat de viața byte[]-ului adnotării.
   private static readonly ConditionalWeakTable<byte[], BitmapSource> Imagini = new();

   /// <summary>Transformarea de la coordonatele PDF (Y-sus) la cele ale imaginii randate (0..W × 0..H).</summary>
   public static Matrix PdfLaLocal(Motor.GeometriePagina g, Size marime)
   {
      // A zero or negative size returns identity, so the division below never runs with a zero
      // divisor.
      if (marime.Width <= 0 || marime.Height <= 0) return Matrix.Identity;
      // This matrix maps image pixels to PDF: the image width spans Ex and the height spans Ey,
      // starting at P00. For example, Ex=(612,0) over a width of 1224 gives M11=0.5; after
      // inverting, one PDF unit becomes two pixels.
      var m = new Matrix(
         g.Ex.X / marime.Width, g.Ex.Y / marime.Width,
         g.Ey.X / marime.Height, g.Ey.Y / marime.Height,
         g.P00.X, g.P00.Y);
      // If Ex and Ey are collinear the matrix cannot be inverted, so identity is returned instead.
      if (!m.HasInverse) return Matrix.Identity;
      m.Invert();
      return m;
   }

   /// <summary>Rotația randării pagină față de MediaBox, ca număr multiplu de 90°.</summary>
   public static int RotatiaRandarii(Motor.GeometriePagina g)
   {
      // The rotation comes from the direction of Ex. A dominant X component gives 0 or 180, and a
      // tie also takes this branch. Otherwise the sign of Y decides: Ex=(0,-5) gives 270.
      var v = g.Ex;
      if (Math.Abs(v.X) >= Math.Abs(v.Y)) return v.X >= 0 ? 0 : 180;
      return v.Y > 0 ? 90 : 270;
   }

   /// <summary>Desenează toate adnotările paginii (cu ecranul în coordonate PDF — Y în sus).</summary>
   public static void DeseneazaToate(DrawingContext dc, IEnumerable<Adnotare> adnotari, Matrix pdfLaLocal)
   {
      // Each annotation pushes and pops its own transforms, so enumeration order is paint order
      // and later annotations cover earlier ones.
      foreach (var a in adnotari)
         Deseneaza(dc, a, pdfLaLocal);
   }

   /// <summary>
   /// The outer transform is popped in finally, which also runs on the early return taken for
   /// annotations with a frame.
   /// </summary>
   public static void Deseneaza(DrawingContext dc, Adnotare a, Matrix pdfLaLocal)
   {
      dc.PushTransform(new MatrixTransform(pdfLaLocal));
      try
      {
         // For annotations with a frame, the frame-to-PDF matrix is composed inside the
         // PDF-to-image matrix.
         if (a.AreCadru)
         {
            dc.PushTransform(new MatrixTransform(a.CadruLaPdf()));
            DeseneazaInCadru(dc, a);
            dc.Pop();
            return;
         }
         DeseneazaMarcaj(dc, a);
      }
      finally { dc.Pop(); }
   }

   /// <summary>
   /// Alpha is scaled only when opacity is below 1. For example, A=255 with opacity 0.4 gives alpha
   /// 102.
   /// </summary>
   private static Brush Pensula(Color c, double opacitate = 1)
   {
      var b = new SolidColorBrush(opacitate < 1 ? Color.FromArgb((byte)(c.A * opacitate), c.R, c.G, c.B) : c);
      b.Freeze();
      return b;
   }

   // ───────────────────────────── adnotările „marcaj" ─────────────────────────────

   private static void DeseneazaMarcaj(DrawingContext dc, Adnotare a)
   {
      // Types not listed here draw nothing.
      switch (a.Tip)
      {
         case TipAdnotare.Cerneala:
         case TipAdnotare.Linie:
         case TipAdnotare.Sageata:
         {
            // The annotation's opacity applies to every stroke and to the arrow head until the Pop
            // below.
            dc.PushOpacity(a.Opacitate);
            var pen = new Pen(Pensula(a.Culoare), a.Grosime)
            { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
            pen.Freeze();
            foreach (var traseu in a.Trasee)
            {
               // A single point cannot form a polyline, so it is drawn as a filled dot whose
               // diameter equals Grosime.
               if (traseu.Length == 1)
               {
                  dc.DrawEllipse(Pensula(a.Culoare), null, traseu[0], a.Grosime / 2, a.Grosime / 2);
                  continue;
               }
               var geo = new StreamGeometry();
               using (var ctx = geo.Open())
               {
                  // For a two-point arrow the shaft is shortened, so its round cap ends inside the
                  // triangular head instead of past the tip.
                  var pct = a.Tip == TipAdnotare.Sageata && traseu.Length == 2
                     ? VarfInversat(a, traseu) : traseu;
                  ctx.BeginFigure(pct[0], false, false);
                  // The figure is open and unfilled, and it passes through every remaining point.
                  ctx.PolyLineTo(pct.Skip(1).ToList(), true, true);
               }
               geo.Freeze();
               dc.DrawGeometry(null, pen, geo);
            }
            // Only the first path gets a head, and only when that path has exactly two points; it
            // uses the unshortened endpoints.
            if (a.Tip == TipAdnotare.Sageata && a.Trasee.Count > 0 && a.Trasee[0].Length == 2)
               dc.DrawGeometry(Pensula(a.Culoare), null, CapSageata(a, a.Trasee[0][0], a.Trasee[0][1]));
            dc.Pop();
            break;
         }

         case TipAdnotare.Dreptunghi:
         case TipAdnotare.Elipsa:
         case TipAdnotare.Acoperire:
         {
            var r = a.Dreptunghi;
            // Covers (Acoperire) have no outline. Other shapes are inset by half the stroke width
            // so the outline stays inside Dreptunghi. For example, 100×50 with Grosime 4 becomes
            // 96×46, offset by 2.
            double radGros = a.Tip == TipAdnotare.Acoperire ? 0 : a.Grosime;
            if (radGros > 0) r.Inflate(-radGros / 2, -radGros / 2);
            // If the stroke is wider than the shape, the inset leaves nothing, so the original
            // rectangle is used.
            if (r.Width <= 0 || r.Height <= 0) r = a.Dreptunghi;
            dc.PushOpacity(a.Opacitate);
            // A cover always fills, defaulting to white. Other shapes fill only when Umplere is
            // set.
            var fill = a.Tip == TipAdnotare.Acoperire
               ? Pensula(a.Umplere ?? Colors.White)
               : a.Umplere is { } f ? Pensula(f) : null;
            var pen = radGros > 0 ? new Pen(Pensula(a.Culoare), radGros) : null;
            if (a.Tip == TipAdnotare.Elipsa)
               dc.DrawEllipse(fill, pen, new Point(r.X + r.Width / 2, r.Y + r.Height / 2), r.Width / 2, r.Height / 2);
            else
               dc.DrawRectangle(fill, pen, r);
            dc.Pop();
            break;
         }

         case TipAdnotare.Evidentiere:
         {
            // The highlight uses a fill at 40% of the annotation's opacity, applied to the
            // colour's alpha rather than through PushOpacity.
            var pen = Pensula(a.Culoare, .4 * a.Opacitate);
            foreach (var zona in a.Zone)
               dc.DrawRectangle(pen, null, zona);
            break;
         }

         case TipAdnotare.Subliniere:
         case TipAdnotare.Taiere:
            foreach (var zona in a.Zone)
            {
               // Thickness is 1/14 of the zone height, with a minimum of 0.5, so a height of 14
               // gives 1. Rect.Y is the zone's lowest Y. The underline sits one thickness above
               // it, and the strike line sits 40% of the height above it.
               double gros = Math.Max(.5, zona.Height / 14);
               double y = a.Tip == TipAdnotare.Subliniere ? zona.Y + gros : zona.Y + zona.Height * .4;
               var pen = new Pen(Pensula(a.Culoare, a.Opacitate), gros);
               dc.DrawLine(pen, new Point(zona.X, y), new Point(zona.Right, y));
            }
            break;
      }
   }

   /// <summary>Pentru săgeată, segmentul cozii e scurtat cu lungimea vârfului.</summary>
   private static Point[] VarfInversat(Adnotare a, Point[] traseu)
   {
      // Very short arrows are returned unchanged. Otherwise the end is pulled back by
      // 0.8×LungimeVarf, capped at the full length. With length 100 and LungimeVarf 10 it moves
      // back 8; with length 5 the shaft collapses to its start.
      var d = traseu[1] - traseu[0];
      double len = d.Length;
      if (len < 1e-6) return traseu;
      double baza = Math.Min(len, a.LungimeVarf * .8);
      return [traseu[0], traseu[1] - d / len * baza];
   }

   /// <summary>Vârful triunghiular al săgeții: vârful, apoi cele două colțuri ale bazei.</summary>
   public static Point[] PuncteVarf(Adnotare a, Point start, Point varf)
   {
      var d = varf - start;
      double len = d.Length;
      // A zero-length arrow points along +X, so the head still has a shape.
      if (len < 1e-6) d = new Vector(1, 0); else d /= len;
      var perp = new Vector(-d.Y, d.X);
      // LungimeVarf e în unități PDF; după PushTransform(pdfLaLocal) desenăm direct în aceste unități.
      double lungime = a.LungimeVarf;
      double semi = lungime * .45;                  // lățimea bazei ≈ 90% din lungime
      var baza = varf - d * lungime;
      // Start (0,0), tip (100,0) and LungimeVarf 10 give a base at (90,0) and corners at (90,4.5)
      // and (90,-4.5).
      return [varf, baza + perp * semi, baza - perp * semi];
   }

   private static Geometry CapSageata(Adnotare a, Point start, Point varf)
   {
      var pct = PuncteVarf(a, start, varf);
      var geo = new StreamGeometry();
      using (var ctx = geo.Open())
      {
         // The triangle is a closed, filled figure drawn without a pen.
         ctx.BeginFigure(pct[0], true, true);
         ctx.LineTo(pct[1], true, true);
         ctx.LineTo(pct[2], true, true);
      }
      geo.Freeze();
      return geo;
   }

   // ───────────────────────────── adnotările cu cadru ─────────────────────────────

   /// <summary>Desenează conținutul în sistemul cadrului.</summary>
   private static void DeseneazaInCadru(DrawingContext dc, Adnotare a)
   {
      // Frame coordinates run from 0 to Width and from 0 to Height.
      var marime = a.MarimeCadru;
      switch (a.Tip)
      {
         case TipAdnotare.CasetaText:
         {
            var fundal = new Rect(0, 0, marime.Width, marime.Height);
            Pen? pen = null;
            // The border needs both a colour and a positive thickness. It is inset by half its
            // width so it stays inside the frame.
            if (a.CuloareChenar is { } cc && a.Grosime > 0)
               pen = new Pen(Pensula(cc), a.Grosime);
            var chenar = fundal;
            if (pen != null) chenar.Inflate(-a.Grosime / 2, -a.Grosime / 2);
            // The rectangle is skipped when there is neither a fill nor a border.
            if (a.Umplere is not null || pen != null)
               dc.DrawRectangle(a.Umplere is { } f ? Pensula(f) : null, pen, chenar);
            DeseneazaText(dc, a, AsezareText.Caseta(a, marime.Width), a.MarimeFont);
            break;
         }

         case TipAdnotare.Stampila:
            // Chenar dublu + textul dispus pe rânduri, toate sub opacitatea adnotării.
            dc.PushOpacity(a.Opacitate);
            DeseneazaChenarStampila(dc, a, marime);
            // Layout returns the rows together with the font size they were fitted for.
            var (randuri, mT) = AsezareText.Stampila(a, marime);
            DeseneazaText(dc, a, randuri, mT);
            dc.Pop();
            break;

         case TipAdnotare.Imagine:
         case TipAdnotare.Semnatura:
            // An empty or undecodable image draws nothing. A decoded image is stretched over the
            // whole frame.
            if (a.Imagine is { Length: > 0 } img)
               if (Decodeaza(img) is { } src)
                  dc.DrawImage(src, new Rect(0, 0, marime.Width, marime.Height));
            break;

         case TipAdnotare.Notita:
            DeseneazaNotita(dc, a, marime);
            break;
      }
   }

   private static void DeseneazaText(DrawingContext dc, Adnotare a, List<RandText> randuri, double marimeF)
   {
      // One typeface and one brush are shared by all rows.
      var tip = AsezareText.Typeface(a.Font, a.Aldin, a.Cursiv);
      var pensula = Pensula(a.Culoare);
      foreach (var rand in randuri)
      {
         // Empty rows are skipped because they produce no glyphs.
         if (rand.Text.Length == 0) continue;
         var ft = new FormattedText(rand.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            tip, Math.Max(.5, marimeF), pensula, 1.0);   // PixelsPerDip=1: suntem în coordonatele cadrului (PDF)
         // Baza is a baseline position, while DrawText takes the top of the text, so the font's
         // baseline offset is subtracted.
         dc.DrawText(ft, new Point(rand.X, rand.Baza - ft.Baseline));
      }
   }

   // ───────────────────────────── stampilă ─────────────────────────────

   /// <summary>Geometria stampilei (coordonate cadru): exteriorul = cadrul micșorat cu grExt/2,
   /// interiorul retras cu 2,2×grExt; raza colțurilor = min(w,h)×.12.</summary>
   public static (Rect Exterior, Rect Interior, double GrExt, double Raza) ChenarStampila(Size s)
   {
      // For a 200×100 frame: smin=100 and grExt=4.5. The outer rectangle is
      // (2.25,2.25,195.5,95.5), so the stroke's outer edge touches the frame. The gap g=9.9 gives
      // an inner rectangle of (12.15,12.15,175.7,75.7), and the radius is 12.
      double smin = Math.Min(s.Width, s.Height);
      double grExt = Math.Max(1, smin * .045);
      var rect = new Rect(grExt / 2, grExt / 2, Math.Max(0, s.Width - grExt), Math.Max(0, s.Height - grExt));
      double g = grExt * 2.2;
      var inner = new Rect(rect.X + g, rect.Y + g, Math.Max(0, rect.Width - 2 * g), Math.Max(0, rect.Height - 2 * g));
      return (rect, inner, grExt, smin * .12);
   }

   /// <summary>Chenarul dublu al stampilei, în culoarea adnotării: exterior gros, interior la jumătate de grosime.</summary>
   private static void DeseneazaChenarStampila(DrawingContext dc, Adnotare a, Size marime)
   {
      // The inner rectangle uses a pen half as thick and corners at 0.7 of the outer radius.
      var (rect, inner, grExt, raza) = ChenarStampila(marime);
      var pen = new Pen(Pensula(a.Culoare), grExt);
      dc.DrawRoundedRectangle(null, pen, rect, raza, raza);
      dc.DrawRoundedRectangle(null, new Pen(Pensula(a.Culoare), grExt / 2), inner, raza * .7, raza * .7);
   }

   private static void DeseneazaNotita(DrawingContext dc, Adnotare a, Size marime)
   {
      // The body is inset 8% on each side and is 84% by 66% of the frame.
      var corp = new Rect(marime.Width * .08, marime.Height * .08, marime.Width * .84, marime.Height * .66);
      var geo = new StreamGeometry();
      using (var ctx = geo.Open())
      {
         ctx.BeginFigure(corp.TopLeft, true, true);
         ctx.LineTo(corp.TopRight, true, true);
         ctx.LineTo(corp.BottomRight, true, true);
         // A tail leaves the body's bottom edge (largest Y) between 55% and 35% of its width and
         // reaches 0.95 of the frame height.
         ctx.LineTo(new Point(corp.X + corp.Width * .55, corp.Bottom), true, true);
         ctx.LineTo(new Point(corp.X + corp.Width * .35, marime.Height * .95), true, true);
         ctx.LineTo(new Point(corp.X + corp.Width * .35, corp.Bottom), true, true);
         ctx.LineTo(corp.BottomLeft, true, true);
      }
      geo.Freeze();
      // The outline is dark gray, and its width scales with the frame width down to a minimum.
      var pen = new Pen(Pensula(Color.FromRgb(64, 64, 64)), Math.Max(.6, marime.Width * .04));
      dc.DrawGeometry(Pensula(a.Culoare), pen, geo);
      var rigle = new Pen(Pensula(Color.FromRgb(64, 64, 64)), Math.Max(.5, marime.Width * .035));
      // Three rule lines sit at quarters of the body height, each inset 18% from both sides.
      for (int i = 1; i <= 3; i++)
      {
         double y = corp.Y + corp.Height * i / 4;
         dc.DrawLine(rigle, new Point(corp.X + corp.Width * .18, y), new Point(corp.Right - corp.Width * .18, y));
      }
   }

   /// <summary>PNG/JPEG → BitmapSource congelat, memorat în cache-ul static după byte[]-ul adnotării.</summary>
   public static BitmapSource? Decodeaza(byte[] octeti)
   {
      // The weak table compares keys by reference, so a different array with the same bytes is
      // decoded again. An entry lives only as long as its array.
      if (Imagini.TryGetValue(octeti, out var cu)) return cu;
      // Any decode failure returns null and nothing is cached. Callers treat null as nothing to
      // draw.
      try
      {
         var bmp = new BitmapImage();
         using (var ms = new MemoryStream(octeti))
         {
            bmp.BeginInit();
            bmp.CacheOption = BitmapCacheOption.OnLoad;   // poate fi citit după închiderea fluxului
            bmp.StreamSource = ms;
            bmp.EndInit();
         }
         // Freezing the bitmap makes it read-only, so the cached instance can be reused by every
         // later draw.
         bmp.Freeze();
         Imagini.AddOrUpdate(octeti, bmp);
         return bmp;
      }
      catch { return null; }
   }
}
