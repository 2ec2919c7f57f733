/*
 * Writes a page's annotations into a PDF through PDFium, either as native annotations carrying
 * their own data or flattened into the page content. Composite annotations are drawn first with
 * PdfSharp, one page each, into a separate in-memory PDF by PaginiCompuse, which fills a map from
 * annotation to page index. ScrieAdnotari then takes that PDF as docAspecte together with the map,
 * and imports each page as a form object placed on the annotation's frame. The other annotations
 * become PDFium path objects built from their strokes, boxes or text zones. After every annotation
 * is written, its JSON is stored in the annotation dictionary, using the rectangle PDFium reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using A;
using Pdfium = A.PdfiumNative;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace VelviLin.Core.PdfEditor.Adnotari
{
    /// <summary>
    /// Adnotările de marcaj și marcarea textului, scrise <b>nativ</b> în PDF prin
    /// PDFium. Adnotările compozite (cutia de text, stampila, imaginea,
    /// semnătura) se desenează cu PdfSharp pe o pagină proprie și se grefează ca
    /// Form XObject. Datele fiecărei adnotări se păstrează ca reprezentare JSON
    /// în dicționarul ei.
    /// </summary>
    internal static class AnotatorPdf
    {
        /// <summary>Cheia în care trăiește reprezentarea JSON a adnotărilor pe PDF.</summary>
        public const string CheieDate = "VelviLinAdnotare";

        /// <summary>Cheia ca octeți ASCII terminați cu zero, cum o așteaptă PDFium.</summary>
        public static byte[] CheieAscii(string cheie) => System.Text.Encoding.ASCII.GetBytes(cheie + (char)0);

        /// <summary>Adnotările compozite, desenate cu PdfSharp pe o pagină proprie.</summary>
        public static bool EsteCompusa(Adnotari.Adnotare adnotare) =>
            adnotare.Tip is TipAdnotare.CasetaText or TipAdnotare.Stampila
                or TipAdnotare.Imagine or TipAdnotare.Semnatura;

        /// <summary>Un PDF cu câte o pagină, de mărimea cadrului, pentru fiecare
        /// adnotare compozită; indicele paginii ei intră în dicționar.</summary>
        public static byte[] PaginiCompuse(IEnumerable<Adnotare> adnotari, Dictionary<Adnotare, int> indexAspect)
        {
            // Returns null, not an empty PDF, when there is nothing composite, so callers must
            // handle a null document.
            var compuse = adnotari.Where(EsteCompusa).ToList();
            if (compuse.Count == 0) return null;

            // This is a process-wide PdfSharp setting, so it affects any PdfSharp use after this
            // call.
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            using (var pdf = new PdfDocument())
            {
                foreach (Adnotari.Adnotare adnotare in compuse)
                {
                    Size marime = adnotare.MarimeCadru;
                    PdfPage pagina = pdf.AddPage();
                    // Each side is at least 1 point, so a zero-sized frame still gives a valid
                    // page; a 0×30 frame becomes a 1×30 page.
                    pagina.Width = XUnit.FromPoint(Math.Max(1, marime.Width));
                    pagina.Height = XUnit.FromPoint(Math.Max(1, marime.Height));
                    using (XGraphics gfx = XGraphics.FromPdfPage(pagina))
                        DeseneazaCompusa(gfx, adnotare, marime);
                    // The caller's dictionary is filled in as a side effect; the first composite
                    // maps to 0, the next to 1, and so on, in the same order as the pages.
                    indexAspect[adnotare] = pdf.PageCount - 1;
                }

                using var flux = new MemoryStream();
                // The second argument keeps the stream open so that ToArray can still read it
                // after Save.
                pdf.Save(flux, false);
                return flux.ToArray();
            }
        }

        /// <summary>Culoarea cu alfa înmulțit cu opacitatea.</summary>
        private static XColor LaXColor(Color culoare, double opacitate = 1)
            => XColor.FromArgb((int)Math.Round(culoare.A * opacitate), culoare.R, culoare.G, culoare.B);

        /// <summary>Fontul adnotării, cu aldine și cursive; la un font care nu se
        /// poate crea, fontul implicit.</summary>
        private static XFont FontPentru(Adnotari.Adnotare adnotare, double marime)
        {
            // The two flags combine into one of four styles; for example, Aldin with Cursiv gives
            // BoldItalic.
            XFontStyleEx stil = adnotare.Aldin
                ? (adnotare.Cursiv ? XFontStyleEx.BoldItalic : XFontStyleEx.Bold)
                : (adnotare.Cursiv ? XFontStyleEx.Italic : XFontStyleEx.Regular);
            // Sizes below 0.5 are raised to 0.5. If the requested family cannot be built, the
            // configured PDF font is used with the same size and style.
            try { return new XFont(adnotare.Font, Math.Max(0.5, marime), stil); }
            catch (Exception) { return new XFont(ConfigurariManager.FontPdf, Math.Max(0.5, marime), stil); }
        }

        /// <summary>Conținutul adnotărilor compozite: cutia cu textul ei, stampila
        /// cu rândurile ei și imaginea, exact cum le arată ecranul.</summary>
        private static void DeseneazaCompusa(XGraphics gfx, Adnotari.Adnotare adnotare, Size marime)
        {
            switch (adnotare.Tip)
            {
                case TipAdnotare.CasetaText:
                    {
                        // The box fills the whole page, because the page was sized to the
                        // annotation frame.
                        var cutie = new XRect(0, 0, marime.Width, marime.Height);
                        XPen creion = adnotare.CuloareChenar is Color culoareChenar && adnotare.Grosime > 0
                            ? new XPen(LaXColor(culoareChenar), adnotare.Grosime) : null;
                        // The box is shrunk by half the pen width on every side so the stroke
                        // stays inside the page; for a 100×40 box with thickness 2, the rectangle
                        // becomes (1,1,98,38).
                        if (creion != null) cutie.Inflate(-adnotare.Grosime / 2, -adnotare.Grosime / 2);
                        // Fill and border are drawn in one call when both exist. Otherwise only
                        // the one that is set is drawn, and nothing is drawn when neither is set.
                        if (adnotare.Umplere is Color umplere && creion != null)
                            gfx.DrawRectangle(creion, new XSolidBrush(LaXColor(umplere)), cutie);
                        else if (adnotare.Umplere is Color doarUmplere)
                            gfx.DrawRectangle(new XSolidBrush(LaXColor(doarUmplere)), cutie);
                        else if (creion != null) gfx.DrawRectangle(creion, cutie);
                        // The text is drawn at the annotation's own font size, laid out across the
                        // box width.
                        DeseneazaRanduri(gfx, adnotare, AsezareText.Caseta(adnotare, marime.Width), adnotare.MarimeFont);
                        break;
                    }
                case TipAdnotare.Stampila:
                    // Both rings use the stamp color scaled by opacity. The inner ring has half
                    // the stroke width and a smaller corner curve (1.4 times the radius instead of
                    // 2).
                    var (exterior, interior, grosime, raza) = DesenatorAdnotari.ChenarStampila(marime);
                    gfx.DrawRoundedRectangle(
                        new XPen(LaXColor(adnotare.Culoare, adnotare.Opacitate), grosime),
                        new XRect(exterior.X, exterior.Y, exterior.Width, exterior.Height),
                        new XSize(2 * raza, 2 * raza));
                    gfx.DrawRoundedRectangle(
                        new XPen(LaXColor(adnotare.Culoare, adnotare.Opacitate), grosime / 2),
                        new XRect(interior.X, interior.Y, interior.Width, interior.Height),
                        new XSize(1.4 * raza, 1.4 * raza));
                    (List<RandText> randuri, double marimeFont) = AsezareText.Stampila(adnotare, marime);
                    // Stamp lines use the font size returned by the layout, not
                    // adnotare.MarimeFont.
                    DeseneazaRanduri(gfx, adnotare, randuri, marimeFont);
                    break;
                case TipAdnotare.Imagine:
                case TipAdnotare.Semnatura:
                    byte[] imagine = adnotare.Imagine;
                    // A null or empty image leaves the page blank.
                    if (imagine?.Length > 0)
                    {
                        using var flux = new MemoryStream(imagine);
                        using XImage imagineDecodata = XImage.FromStream(flux);
                        // The image is stretched to the full frame, so its aspect ratio is not
                        // kept.
                        gfx.DrawImage(imagineDecodata, 0, 0, marime.Width, marime.Height);
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws each laid-out line at its X and baseline, so the positions computed by AsezareText
        /// are used unchanged.
        /// </summary>
        private static void DeseneazaRanduri(XGraphics gfx, Adnotari.Adnotare adnotare, List<RandText> randuri, double marimeFont)
        {
            XFont font = FontPentru(adnotare, marimeFont);
            // Opacity is applied only to stamp text; text in a text box uses only the color's own
            // alpha.
            var pensula = new XSolidBrush(LaXColor(
                adnotare.Culoare,
                adnotare.Tip == TipAdnotare.Stampila ? adnotare.Opacitate : 1));
            foreach (RandText rand in randuri)
            {
                // Empty lines are skipped but still keep their vertical place, because each line
                // carries its own baseline.
                if (rand.Text.Length == 0) continue;
                gfx.DrawString(rand.Text, font, pensula,
                    new XPoint(rand.X, rand.Baza),
                    XStringFormats.BaseLineLeft);
            }
        }

        /// <summary>
        /// Builds the form matrix by combining a vertical flip of the form page with the frame
        /// transform: a form point (x, y) goes to CadruLaPdf applied to (x, h − y). With the
        /// identity frame and h = 50, form (0,0) lands on (0,50), and form (0,50) lands on (0,0).
        /// </summary>
        private static FS_MATRIX MatriceCadru(Adnotari.Adnotare adnotare)
        {
            Matrix cadru = adnotare.CadruLaPdf();
            double inaltime = adnotare.MarimeCadru.Height;
            return new FS_MATRIX
            {
                A = (float)cadru.M11, B = (float)cadru.M12,
                C = (float)-cadru.M21, D = (float)-cadru.M22,
                E = (float)(cadru.OffsetX + inaltime * cadru.M21),
                F = (float)(cadru.OffsetY + inaltime * cadru.M22)
            };
        }

        /// <summary>Pagina adnotării compozite din documentul de copii, adusă ca
        /// obiect Form XObject și așezată pe cadrul adnotării.</summary>
        private static nint GrefeazaPagina(nint document, nint docAspecte, int indexPagina, Adnotari.Adnotare adnotare)
        {
            // The page at indexPagina in docAspecte is imported into document as an XObject.
            nint xobj = Pdfium.FPDF_NewXObjectFromPage(document, docAspecte, indexPagina);
            if (xobj == nint.Zero)
                throw new InvalidOperationException(
                    "PDFium nu a desenat adnotarea " + Adnotari.Adnotare.Nume(adnotare.Tip) + ".");
            nint forma;
            // The XObject handle is closed in every case, whether or not the form object is
            // created from it.
            try { forma = Pdfium.FPDF_NewFormObjectFromXObject(xobj); }
            finally { Pdfium.FPDF_CloseXObject(xobj); }
            if (forma == nint.Zero)
                throw new InvalidOperationException(
                    "PDFium nu a desenat adnotarea " + Adnotari.Adnotare.Nume(adnotare.Tip) + ".");
            FS_MATRIX matrice = MatriceCadru(adnotare);
            // The returned form object is not yet on any page; the caller either inserts it or
            // destroys it.
            Pdfium.FPDFPageObj_SetMatrix(forma, ref matrice);
            return forma;
        }

        /// <summary>Un nivel de alfa, cu plafonare silențioasă.</summary>
        private static uint Alfa(double opacitate) => (uint)Math.Clamp(Math.Round(255 * opacitate), 0, 255);

        /// <summary>
        /// Starts a path object at the given point; a zero handle becomes an exception, so callers
        /// never get a null path.
        /// </summary>
        private static nint CaleNoua(Point punct)
        {
            nint cale = Pdfium.FPDFPageObj_CreateNewPath((float)punct.X, (float)punct.Y);
            if (cale == nint.Zero)
                throw new InvalidOperationException("PDFium nu îți pune pe pagină desenul.");
            return cale;
        }

        private static void SeteazaContur(nint cale, Color culoare, double opacitate, double grosime, bool rotunjit)
        {
            // Stroke alpha comes from opacity through Alfa, not from the color's own alpha
            // channel.
            Pdfium.FPDFPageObj_SetStrokeColor(cale, culoare.R, culoare.G, culoare.B, Alfa(opacitate));
            // Widths are at least 0.1, so a zero thickness still gives a visible hairline.
            Pdfium.FPDFPageObj_SetStrokeWidth(cale, (float)Math.Max(0.1, grosime));
            if (rotunjit)
            {
                // A value of 1 gives round joins and round caps in PDF line style, which smooths
                // freehand strokes.
                Pdfium.FPDFPageObj_SetLineJoin(cale, 1);
                Pdfium.FPDFPageObj_SetLineCap(cale, 1);
            }
        }

        /// <summary>
        /// Approximates the ellipse with four cubic Bézier quarter-arcs, using the standard circle
        /// constant 0.5522847498 for the control-point offset. The path starts at the right-hand
        /// point, passes (cx, cy+ry), the left-hand point and (cx, cy−ry), and closes.
        /// </summary>
        private static void TraseazaElipsa(nint cale, Rect dreptunghi)
        {
            double cx = dreptunghi.X + dreptunghi.Width / 2, cy = dreptunghi.Y + dreptunghi.Height / 2,
                   rx = dreptunghi.Width / 2, ry = dreptunghi.Height / 2;
            Pdfium.FPDFPath_MoveTo(cale, (float)(cx + rx), (float)cy);
            Pdfium.FPDFPath_BezierTo(cale, (float)(cx + rx), (float)(cy + 0.5522847498 * ry), (float)(cx + 0.5522847498 * rx), (float)(cy + ry), (float)cx, (float)(cy + ry));
            Pdfium.FPDFPath_BezierTo(cale, (float)(cx - 0.5522847498 * rx), (float)(cy + ry), (float)(cx - rx), (float)(cy + 0.5522847498 * ry), (float)(cx - rx), (float)cy);
            Pdfium.FPDFPath_BezierTo(cale, (float)(cx - rx), (float)(cy - 0.5522847498 * ry), (float)(cx - 0.5522847498 * rx), (float)(cy - ry), (float)cx, (float)(cy - ry));
            Pdfium.FPDFPath_BezierTo(cale, (float)(cx + 0.5522847498 * rx), (float)(cy - ry), (float)(cx + rx), (float)(cy - 0.5522847498 * ry), (float)(cx + rx), (float)cy);
            Pdfium.FPDFPath_Close(cale);
        }

        /// <summary>
        /// Traces the four corners in order and closes the path, so it can be both filled and
        /// stroked.
        /// </summary>
        private static void TraseazaDreptunghi(nint cale, Rect dreptunghi)
        {
            Pdfium.FPDFPath_MoveTo(cale, (float)dreptunghi.X, (float)dreptunghi.Y);
            Pdfium.FPDFPath_LineTo(cale, (float)dreptunghi.Right, (float)dreptunghi.Y);
            Pdfium.FPDFPath_LineTo(cale, (float)dreptunghi.Right, (float)dreptunghi.Bottom);
            Pdfium.FPDFPath_LineTo(cale, (float)dreptunghi.X, (float)dreptunghi.Bottom);
            Pdfium.FPDFPath_Close(cale);
        }

        /// <summary>Obiectele de desen PDFium ale adnotării, în coordonatele
        /// paginii. Pentru notiță și pentru adnotările compozite nu întoarce
        /// nimic.</summary>
        public static List<nint> ObiecteDesen(Adnotari.Adnotare adnotare)
        {
            // Each handle in the returned list has to be inserted into a page or annotation, or
            // destroyed, by the caller.
            var obiecte = new List<nint>();
            switch (adnotare.Tip)
            {
                case TipAdnotare.Cerneala:
                case TipAdnotare.Linie:
                case TipAdnotare.Sageata:
                    // Empty strokes are dropped. All remaining strokes share one path with a
                    // subpath each, so they get one color and one width.
                    List<Point[]> trasee = adnotare.Trasee.Where(t => t.Length > 0).ToList();
                    if (trasee.Count == 0) break;
                    nint cale = CaleNoua(trasee[0][0]);
                    foreach (Point[] traseu in trasee)
                    {
                        Point[] puncte = traseu;
                        // For a two-point arrow, the shaft ends short of the tip by 0.8 ×
                        // LungimeVarf, capped at the shaft length, so the line does not show
                        // through the head. From (0,0) to (100,0) with LungimeVarf 10, the shaft
                        // ends at (92,0).
                        if (adnotare.Tip == TipAdnotare.Sageata && traseu.Length == 2)
                        {
                            Vector directie = traseu[1] - traseu[0];
                            if (directie.Length > 1e-6)
                                puncte = [traseu[0], traseu[1] - directie / directie.Length * Math.Min(directie.Length, adnotare.LungimeVarf * 0.8)];
                        }
                        Pdfium.FPDFPath_MoveTo(cale, (float)puncte[0].X, (float)puncte[0].Y);
                        // A single-point stroke gets a 0.01-long segment, so the round cap draws a
                        // dot instead of nothing.
                        if (puncte.Length == 1)
                            Pdfium.FPDFPath_LineTo(cale, (float)(puncte[0].X + 0.01), (float)puncte[0].Y);
                        foreach (Point punct in puncte.Skip(1))
                            Pdfium.FPDFPath_LineTo(cale, (float)punct.X, (float)punct.Y);
                    }
                    SeteazaContur(cale, adnotare.Culoare, adnotare.Opacitate, adnotare.Grosime, true);
                    // Stroke only, with no fill.
                    Pdfium.FPDFPath_SetDrawMode(cale, 0, 1);
                    obiecte.Add(cale);
                    // The head is built from the unfiltered first stroke, and the head is added
                    // only when it has exactly two points.
                    if (adnotare.Tip == TipAdnotare.Sageata && adnotare.Trasee.Count > 0 && adnotare.Trasee[0].Length == 2)
                    {
                        Point[] varf = DesenatorAdnotari.PuncteVarf(adnotare, adnotare.Trasee[0][0], adnotare.Trasee[0][1]);
                        nint caleVarf = CaleNoua(varf[0]);
                        Pdfium.FPDFPath_LineTo(caleVarf, (float)varf[1].X, (float)varf[1].Y);
                        Pdfium.FPDFPath_LineTo(caleVarf, (float)varf[2].X, (float)varf[2].Y);
                        Pdfium.FPDFPath_Close(caleVarf);
                        Pdfium.FPDFPageObj_SetFillColor(caleVarf, adnotare.Culoare.R, adnotare.Culoare.G, adnotare.Culoare.B, Alfa(adnotare.Opacitate));
                        // The head is a closed triangle, filled in the arrow color and opacity and
                        // not stroked.
                        Pdfium.FPDFPath_SetDrawMode(caleVarf, 2, 0);
                        obiecte.Add(caleVarf);
                    }
                    break;
                case TipAdnotare.Dreptunghi:
                case TipAdnotare.Elipsa:
                case TipAdnotare.Acoperire:
                    Rect cutie = adnotare.Dreptunghi;
                    // A cover has no border whatever its thickness, and its fill defaults to white
                    // when none is set.
                    double grosime = adnotare.Tip == TipAdnotare.Acoperire ? 0 : adnotare.Grosime;
                    // The shape is shrunk by half the border width so the stroke stays inside the
                    // annotation rectangle.
                    if (grosime > 0) cutie.Inflate(-grosime / 2, -grosime / 2);
                    // When the shrink empties the shape, for example a 4×4 box with thickness 6,
                    // the full rectangle is used instead.
                    if (cutie.Width <= 0 || cutie.Height <= 0) cutie = adnotare.Dreptunghi;
                    Color? umplere = adnotare.Tip == TipAdnotare.Acoperire
                        ? adnotare.Umplere ?? Colors.White : adnotare.Umplere;
                    // An outline with neither fill nor border produces no object.
                    if (umplere != null || grosime > 0)
                    {
                        nint caleForma = CaleNoua(cutie.TopLeft);
                        if (adnotare.Tip == TipAdnotare.Elipsa) TraseazaElipsa(caleForma, cutie);
                        else TraseazaDreptunghi(caleForma, cutie);
                        if (umplere is Color culoareUmplere)
                            Pdfium.FPDFPageObj_SetFillColor(caleForma, culoareUmplere.R, culoareUmplere.G, culoareUmplere.B, Alfa(adnotare.Opacitate));
                        if (grosime > 0)
                            SeteazaContur(caleForma, adnotare.Culoare, adnotare.Opacitate, grosime, false);
                        // The fill mode is set only when a fill color exists, and stroking only
                        // when there is a border.
                        Pdfium.FPDFPath_SetDrawMode(caleForma, umplere.HasValue ? 2 : 0, grosime > 0 ? 1 : 0);
                        obiecte.Add(caleForma);
                    }
                    break;
                case TipAdnotare.Evidentiere:
                    foreach (Rect zona in adnotare.Zone)
                    {
                        nint caleZona = CaleNoua(zona.TopLeft);
                        TraseazaDreptunghi(caleZona, zona);
                        Pdfium.FPDFPageObj_SetFillColor(caleZona, adnotare.Culoare.R, adnotare.Culoare.G, adnotare.Culoare.B, Alfa(adnotare.Opacitate));
                        // The Multiply blend mode darkens what is under the zone instead of
                        // covering it, so highlighted text stays readable.
                        Pdfium.FPDFPageObj_SetBlendMode(caleZona, CheieAscii("Multiply"));
                        Pdfium.FPDFPath_SetDrawMode(caleZona, 2, 0);
                        obiecte.Add(caleZona);
                    }
                    break;
                case TipAdnotare.Subliniere:
                case TipAdnotare.Taiere:
                    foreach (Rect zona in adnotare.Zone)
                    {
                        // Line thickness is one fourteenth of the zone height, with a minimum of
                        // 0.5; a 14-point zone gives 1.
                        double grosimeLinie = Math.Max(0.5, zona.Height / 14);
                        // Zone Y is its lower edge in page coordinates. For a 14-point zone, an
                        // underline sits at Y+1 and a strikeout at Y+5.6.
                        double y = adnotare.Tip == TipAdnotare.Subliniere
                                        ? zona.Y + grosimeLinie : zona.Y + zona.Height * 0.4;
                        nint caleLinie = CaleNoua(new Point(zona.X, y));
                        Pdfium.FPDFPath_LineTo(caleLinie, (float)zona.Right, (float)y);
                        SeteazaContur(caleLinie, adnotare.Culoare, adnotare.Opacitate, grosimeLinie, false);
                        // Each zone gets its own single-segment stroked path.
                        Pdfium.FPDFPath_SetDrawMode(caleLinie, 0, 1);
                        obiecte.Add(caleLinie);
                    }
                    break;
            }
            return obiecte;
        }

        /// <summary>Subtipul PDF al marcajului.</summary>
        private static int SubtipPdf(Adnotari.Adnotare adnotare) => adnotare.Tip switch
        {
            TipAdnotare.Cerneala or TipAdnotare.Linie or TipAdnotare.Sageata => 15,
            TipAdnotare.Dreptunghi or TipAdnotare.Acoperire => 5,
            TipAdnotare.Elipsa => 6,
            TipAdnotare.Evidentiere => 9,
            TipAdnotare.Subliniere => 10,
            TipAdnotare.Taiere => 12,
            TipAdnotare.Notita => 1,
            _ => 13,
        };

        public static string DataPdf(DateTime data)
        {
            // UTC values are converted to local time, and the offset is then taken for that local
            // moment. Values of kind Local or Unspecified are used as they are.
            DateTime locala = data.Kind == DateTimeKind.Utc ? data.ToLocalTime() : data;
            TimeSpan decalaj = TimeZoneInfo.Local.GetUtcOffset(locala);
            // The offset is written as a sign followed by hours and minutes; +02:00 becomes
            // "+02'00'", so a full value looks like D:20240101120000+02'00'.
            string semn = decalaj < TimeSpan.Zero ? "-" : "+";
            decalaj = decalaj.Duration();
            return $"D:{locala.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)}" +
                   $"{semn}{decalaj.Hours:00}'{decalaj.Minutes:00}'";
        }

        private static void SeteazaText(nint marcaj, string cheie, string valoare)
        {
            // Null or empty values are not written, so the key is left absent instead of holding
            // an empty string.
            if (!string.IsNullOrEmpty(valoare)) Pdfium.FPDFAnnot_SetStringValue(marcaj, CheieAscii(cheie), valoare);
        }

        public static void StergeAdnotari(nint pagina, IEnumerable<int> indici)
        {
            // Duplicate indices are dropped, and removal runs from the highest index down, so
            // removing one annotation does not shift the ones still to be removed. Indices outside
            // the current count are ignored.
            foreach (int index in indici.Distinct().OrderByDescending(i => i))
                if (index >= 0 && index < Pdfium.FPDFPage_GetAnnotCount(pagina)) Pdfium.FPDFPage_RemoveAnnot(pagina, index);
        }

        /// <summary>Scrie adnotările pe pagină. Cu desenul direct pe pagină,
        /// fiecare adnotare în afară de notiță devine obiecte de desen; altfel
        /// fiecare primește un marcaj propriu, iar la final fiecărui marcaj i se
        /// scrie reprezentarea JSON, cu cutia pe care o dă PDFium.</summary>
        public static void ScrieAdnotari(nint document, nint pagina, IReadOnlyList<Adnotari.Adnotare> adnotari, nint docAspecte,
            IReadOnlyDictionary<Adnotari.Adnotare, int> indexAspect, bool aplatizeaza)
        {
            // Records each created annotation with its page index, so the JSON can be written
            // after rendering.
            var marcaje = new List<(Adnotari.Adnotare, int)>();
            bool desenat = false;
            foreach (Adnotari.Adnotare adnotare in adnotari)
            {
                // Notes are always kept as annotations, even when flattening.
                if (aplatizeaza && adnotare.Tip != TipAdnotare.Notita)
                {
                    // Cutia de text și stampila vin din copia lor din documentul
                    // de pagini compozite.
                    List<nint> obiecte;
                    // A composite annotation with no page in indexAspect gives no objects, so it
                    // is skipped without an error.
                    if (!EsteCompusa(adnotare)) obiecte = ObiecteDesen(adnotare);
                    else if (!indexAspect.TryGetValue(adnotare, out int indexPagina)) obiecte = [];
                    else obiecte = [GrefeazaPagina(document, docAspecte, indexPagina, adnotare)];
                    foreach (nint obiect in obiecte)
                    {
                        // After a successful insert, the page owns the object. On failure the
                        // object is destroyed here before the exception, and objects inserted
                        // earlier stay on the page.
                        if (Pdfium.FPDFPage_InsertObject(pagina, obiect) == 0)
                        {
                            Pdfium.FPDFPageObj_Destroy(obiect);
                            throw new InvalidOperationException(
                                "PDFium nu a scris desenul adnotării.");
                        }
                        desenat = true;
                    }
                    // Flattened annotations get no annotation entry and no JSON.
                    continue;
                }

                // The close in the finally releases the handle even when filling the annotation
                // throws. The annotation itself stays on the page.
                nint marcaj = Pdfium.FPDFPage_CreateAnnot(pagina, SubtipPdf(adnotare));
                if (marcaj == nint.Zero)
                    throw new InvalidOperationException(
                        "PDFium nu a creat marcajul adnotării " + Adnotari.Adnotare.Nume(adnotare.Tip) + ".");
                try { CompleteazaMarcaj(document, marcaj, adnotare, docAspecte, indexAspect); }
                finally { Pdfium.FPDFPage_CloseAnnot(marcaj); }
                // Relies on the new annotation being the last one on the page, so its index is
                // count − 1.
                marcaje.Add((adnotare, Pdfium.FPDFPage_GetAnnotCount(pagina) - 1));
            }
            // Page content is regenerated only when objects were inserted, because inserted
            // objects are not part of the content stream until then.
            if (desenat && Pdfium.FPDFPage_GenerateContent(pagina) == 0)
                throw new InvalidOperationException(
                    "PDFium nu a reprezentat pagina-strat.");
            if (marcaje.Count == 0) return;

            // O redare cu adnotări pe un bitmap de 1×1, înainte de a citi
            // cutiile marcajelor.
            nint bitmap = Pdfium.FPDFBitmap_Create(1, 1, 0);
            // If the bitmap cannot be created, rendering is skipped, and rectangles are still read
            // as PDFium holds them.
            if (bitmap != nint.Zero)
            {
                Pdfium.FPDF_RenderPageBitmap(bitmap, pagina, 0, 0, 1, 1, 0, 1);
                Pdfium.FPDFBitmap_Destroy(bitmap);
            }
            foreach ((Adnotari.Adnotare adnotare, int index) in marcaje)
            {
                nint marcaj = Pdfium.FPDFPage_GetAnnot(pagina, index);
                if (marcaj != nint.Zero)
                    try
                    {
                        // When PDFium returns no rectangle, the annotation's own rectangle is
                        // stored in the JSON instead.
                        Rect cutie = Pdfium.FPDFAnnot_GetRect(marcaj, out FS_RECTF rect) != 0
                            ? Motor.AdnotariStraine.Dreptunghi(rect) : adnotare.Dreptunghi;
                        Pdfium.FPDFAnnot_SetStringValue(marcaj, CheieAscii(CheieDate), adnotare.CaJson(cutie));
                    }
                    finally { Pdfium.FPDFPage_CloseAnnot(marcaj); }
            }
        }

        /// <summary>Marcajul: cutia față de pagina lui, datele, culoarea și
        /// desenul propriu-zis.</summary>
        private static void CompleteazaMarcaj(nint document, nint marcaj, Adnotari.Adnotare adnotare, nint docAspecte,
            IReadOnlyDictionary<Adnotari.Adnotare, int> indexAspect)
        {
            // The rectangle is in PDF coordinates with y increasing upward, so Dreptunghi.Y is the
            // lower edge and Dreptunghi.Bottom the upper edge.
            var rect = new FS_RECTF()
            {
                Left = (float)adnotare.Dreptunghi.X,
                Bottom = (float)adnotare.Dreptunghi.Y,
                Right = (float)adnotare.Dreptunghi.Right,
                Top = (float)adnotare.Dreptunghi.Bottom
            };
            Pdfium.FPDFAnnot_SetRect(marcaj, ref rect);
            SeteazaText(marcaj, "VelviLinAdnotareID", adnotare.Id);
            SeteazaText(marcaj, "VelviLinAdnotareAutor", adnotare.Autor);
            SeteazaText(marcaj, "VelviLinAdnotareTip", Adnotari.Adnotare.Nume(adnotare.Tip));
            SeteazaText(marcaj, "Contents", adnotare.Text);
            SeteazaText(marcaj, "VelviLinAdnotareModificata", DataPdf(adnotare.Modificata));
            SeteazaText(marcaj, "VelviLinAdnotareCreata", DataPdf(adnotare.Creata));
            // Notes get no flags, and every other annotation type gets the same fixed flag value.
            Pdfium.FPDFAnnot_SetFlags(marcaj, adnotare.Tip == TipAdnotare.Notita ? 0 : 4);
            Color culoare = adnotare.Culoare;

            switch (adnotare.Tip)
            {
                case TipAdnotare.Cerneala:
                case TipAdnotare.Linie:
                case TipAdnotare.Sageata:
                    // Ink color is written fully opaque. Opacity reaches only the appearance
                    // objects, through ObiecteDesen.
                    Pdfium.FPDFAnnot_SetColor(marcaj, 0, culoare.R, culoare.G, culoare.B, 255);
                    Pdfium.FPDFAnnot_SetBorder(marcaj, 0, 0, (float)adnotare.Grosime);
                    foreach (Point[] traseu in adnotare.Trasee.Where(t => t.Length > 0))
                    {
                        FS_POINTF[] puncte = traseu.Select(p => new FS_POINTF() { X = (float)p.X, Y = (float)p.Y }).ToArray();
                        // Each non-empty stroke is also stored as an ink list, next to the drawn
                        // appearance.
                        Pdfium.FPDFAnnot_AddInkStroke(marcaj, puncte, (nuint)puncte.Length);
                    }
                    // The same path objects used when flattening become the annotation appearance.
                    // If one cannot be appended, it is destroyed and an exception follows.
                    foreach (nint obiect in ObiecteDesen(adnotare))
                        if (Pdfium.FPDFAnnot_AppendObject(marcaj, obiect) == 0)
                        {
                            Pdfium.FPDFPageObj_Destroy(obiect);
                            throw new InvalidOperationException(
                                "PDFium nu a desenat marcajul adnotării.");
                        }
                    break;
                case TipAdnotare.Dreptunghi:
                case TipAdnotare.Elipsa:
                    Pdfium.FPDFAnnot_SetColor(marcaj, 0, culoare.R, culoare.G, culoare.B, Alfa(adnotare.Opacitate));
                    // Color type 0 is the border and 1 is the interior; the interior is set only
                    // when a fill exists.
                    if (adnotare.Umplere is Color umplere) Pdfium.FPDFAnnot_SetColor(marcaj, 1, umplere.R, umplere.G, umplere.B, Alfa(adnotare.Opacitate));
                    Pdfium.FPDFAnnot_SetBorder(marcaj, 0, 0, (float)adnotare.Grosime);
                    break;
                case TipAdnotare.Acoperire:
                    // A cover uses a single color for border and interior, white when no fill is
                    // set, and has no border width.
                    Color culoareAcoperire = adnotare.Umplere ?? Colors.White;
                    Pdfium.FPDFAnnot_SetColor(marcaj, 0, culoareAcoperire.R, culoareAcoperire.G, culoareAcoperire.B, Alfa(adnotare.Opacitate));
                    Pdfium.FPDFAnnot_SetColor(marcaj, 1, culoareAcoperire.R, culoareAcoperire.G, culoareAcoperire.B, Alfa(adnotare.Opacitate));
                    Pdfium.FPDFAnnot_SetBorder(marcaj, 0, 0, 0);
                    break;
                case TipAdnotare.Evidentiere:
                case TipAdnotare.Subliniere:
                case TipAdnotare.Taiere:
                    // Zonele de pe rânduri devin punctele de atașare ale marcajului.
                    foreach (Rect zona in adnotare.Zone)
                    {
                        // The corners are listed top-left, top-right, bottom-left, bottom-right,
                        // with Bottom as the upper edge because y increases upward.
                        var colturi = new FS_QUADPOINTSF() { X1 = (float)zona.X, Y1 = (float)zona.Bottom, X2 = (float)zona.Right, Y2 = (float)zona.Bottom, X3 = (float)zona.X, Y3 = (float)zona.Y, X4 = (float)zona.Right, Y4 = (float)zona.Y };
                        Pdfium.FPDFAnnot_AppendAttachmentPoints(marcaj, ref colturi);
                    }
                    Pdfium.FPDFAnnot_SetColor(marcaj, 0, culoare.R, culoare.G, culoare.B, Alfa(adnotare.Opacitate));
                    break;
                case TipAdnotare.Notita:
                    // A note's color is always written fully opaque, whatever its opacity.
                    Pdfium.FPDFAnnot_SetColor(marcaj, 0, culoare.R, culoare.G, culoare.B, 255);
                    break;
                default:
                    // Adnotările compozite primesc pagina lor din documentul de
                    // copii, grefată în marcaj.
                    if (indexAspect.TryGetValue(adnotare, out int indexPagina))
                    {
                        // A composite annotation missing from indexAspect gets an annotation with
                        // its data but no drawing.
                        nint forma = GrefeazaPagina(document, docAspecte, indexPagina, adnotare);
                        if (Pdfium.FPDFAnnot_AppendObject(marcaj, forma) == 0)
                        {
                            Pdfium.FPDFPageObj_Destroy(forma);
                            throw new InvalidOperationException(
                                "PDFium nu a desenat adnotarea " + Adnotari.Adnotare.Nume(adnotare.Tip) + ".");
                        }
                    }
                    break;
            }
        }
    }
}
