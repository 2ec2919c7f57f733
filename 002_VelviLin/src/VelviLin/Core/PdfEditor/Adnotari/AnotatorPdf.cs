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
        public static byte[] CheieAscii(string z) => System.Text.Encoding.ASCII.GetBytes(z + (char)0);

        /// <summary>Adnotările compozite, desenate cu PdfSharp pe o pagină proprie.</summary>
        public static bool EsteCompusa(Adnotari.Adnotare z) =>
            z.Tip is TipAdnotare.CasetaText or TipAdnotare.Stampila
                or TipAdnotare.Imagine or TipAdnotare.Semnatura;

        /// <summary>Un PDF cu câte o pagină, de mărimea cadrului, pentru fiecare
        /// adnotare compozită; indicele paginii ei intră în dicționar.</summary>
        public static byte[] PaginiCompuse(IEnumerable<Adnotare> z, Dictionary<Adnotare, int> aa)
        {
            // Only composite annotations get a page. With none, the result is null and the
            // dictionary is left unchanged.
            var ab = z.Where(EsteCompusa).ToList();
            if (ab.Count == 0) return null;

            // This is set before any font is created on the pages below.
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            using (var ac = new PdfDocument())
            {
                foreach (Adnotari.Adnotare af in ab)
                {
                    Size ag = af.MarimeCadru;
                    PdfPage al = ac.AddPage();
                    // Each side is at least 1 point, so an empty frame still gives a valid page.
                    al.Width = XUnit.FromPoint(Math.Max(1, ag.Width));
                    al.Height = XUnit.FromPoint(Math.Max(1, ag.Height));
                    using (XGraphics ah = XGraphics.FromPdfPage(al))
                        DeseneazaCompusa(ah, af, ag);
                    // The page index is recorded per annotation and later used to graft that page
                    // into the annotation's frame.
                    aa[af] = ac.PageCount - 1;
                }

                using var ad = new MemoryStream();
                ac.Save(ad, false);
                return ad.ToArray();
            }
        }

        /// <summary>Culoarea cu alfa înmulțit cu opacitatea.</summary>
        private static XColor LaXColor(Color z, double aa = 1)
            => XColor.FromArgb((int)Math.Round(z.A * aa), z.R, z.G, z.B);

        /// <summary>Fontul adnotării, cu aldine și cursive; la un font care nu se
        /// poate crea, fontul implicit.</summary>
        private static XFont FontPentru(Adnotari.Adnotare z, double aa)
        {
            XFontStyleEx ab = z.Aldin
                ? (z.Cursiv ? XFontStyleEx.BoldItalic : XFontStyleEx.Bold)
                : (z.Cursiv ? XFontStyleEx.Italic : XFontStyleEx.Regular);
            // The size is at least 0.5. A font family that cannot be created falls back to the
            // configured PDF font with the same style.
            try { return new XFont(z.Font, Math.Max(0.5, aa), ab); }
            catch (Exception) { return new XFont(ConfigurariManager.FontPdf, Math.Max(0.5, aa), ab); }
        }

        /// <summary>Conținutul adnotărilor compozite: cutia cu textul ei, stampila
        /// cu rândurile ei și imaginea, exact cum le arată ecranul.</summary>
        private static void DeseneazaCompusa(XGraphics z, Adnotari.Adnotare aa, Size ab)
        {
            switch (aa.Tip)
            {
                case TipAdnotare.CasetaText:
                    {
                        var ad = new XRect(0, 0, ab.Width, ab.Height);
                        XPen ae = aa.CuloareChenar is Color af && aa.Grosime > 0
                            ? new XPen(LaXColor(af), aa.Grosime) : null;
                        // With a border, the box moves in by half the border width so the stroke
                        // stays inside the frame.
                        if (ae != null) ad.Inflate(-aa.Grosime / 2, -aa.Grosime / 2);
                        if (aa.Umplere is Color ag && ae != null)
                            z.DrawRectangle(ae, new XSolidBrush(LaXColor(ag)), ad);
                        else if (aa.Umplere is Color ah)
                            z.DrawRectangle(new XSolidBrush(LaXColor(ah)), ad);
                        else if (ae != null) z.DrawRectangle(ae, ad);
                        DeseneazaRanduri(z, aa, AsezareText.Caseta(aa, ab.Width), aa.MarimeFont);
                        break;
                    }
                case TipAdnotare.Stampila:
                    var (aj, ak, al, am) = DesenatorAdnotari.ChenarStampila(ab);
                    z.DrawRoundedRectangle(
                        new XPen(LaXColor(aa.Culoare, aa.Opacitate), al),
                        new XRect(aj.X, aj.Y, aj.Width, aj.Height),
                        new XSize(2 * am, 2 * am));
                    z.DrawRoundedRectangle(
                        new XPen(LaXColor(aa.Culoare, aa.Opacitate), al / 2),
                        new XRect(ak.X, ak.Y, ak.Width, ak.Height),
                        new XSize(1.4 * am, 1.4 * am));
                    (List<RandText> an, double ao) = AsezareText.Stampila(aa, ab);
                    DeseneazaRanduri(z, aa, an, ao);
                    break;
                case TipAdnotare.Imagine:
                case TipAdnotare.Semnatura:
                    byte[] ap = aa.Imagine;
                    // A missing or empty image leaves the page blank.
                    if (ap?.Length > 0)
                    {
                        using var aq = new MemoryStream(ap);
                        using XImage ar = XImage.FromStream(aq);
                        z.DrawImage(ar, 0, 0, ab.Width, ab.Height);
                    }
                    break;
            }
        }

        private static void DeseneazaRanduri(XGraphics z, Adnotari.Adnotare aa, List<RandText> ab, double ac)
        {
            XFont ad = FontPentru(aa, ac);
            var ae = new XSolidBrush(LaXColor(
                aa.Culoare,
                aa.Tip == TipAdnotare.Stampila ? aa.Opacitate : 1));
            foreach (RandText af in ab)
            {
                // Empty lines are skipped, but they keep their place because each line carries its
                // own baseline.
                if (af.Text.Length == 0) continue;
                z.DrawString(af.Text, ad, ae,
                    new XPoint(af.X, af.Baza),
                    XStringFormats.BaseLineLeft);
            }
        }

        private static FS_MATRIX MatriceCadru(Adnotari.Adnotare z)
        {
            Matrix aa = z.CadruLaPdf();
            double ab = z.MarimeCadru.Height;
            // The frame uses y pointing down while the page uses y pointing up. The second column
            // is negated and the offset is moved by the frame height. For the identity matrix and
            // a height of 100, this gives A=1, D=-1, F=100, so frame y=0 lands at page y=100.
            return new FS_MATRIX
            {
                A = (float)aa.M11, B = (float)aa.M12,
                C = (float)-aa.M21, D = (float)-aa.M22,
                E = (float)(aa.OffsetX + ab * aa.M21),
                F = (float)(aa.OffsetY + ab * aa.M22)
            };
        }

        /// <summary>Pagina adnotării compozite din documentul de copii, adusă ca
        /// obiect Form XObject și așezată pe cadrul adnotării.</summary>
        private static nint GrefeazaPagina(nint z, nint aa, int ab, Adnotari.Adnotare ac)
        {
            nint ad = Pdfium.FPDF_NewXObjectFromPage(z, aa, ab);
            if (ad == nint.Zero)
                throw new InvalidOperationException(
                    "PDFium nu a desenat adnotarea " + Adnotari.Adnotare.Nume(ac.Tip) + ".");
            nint ae;
            try { ae = Pdfium.FPDF_NewFormObjectFromXObject(ad); }
            finally { Pdfium.FPDF_CloseXObject(ad); }
            if (ae == nint.Zero)
                throw new InvalidOperationException(
                    "PDFium nu a desenat adnotarea " + Adnotari.Adnotare.Nume(ac.Tip) + ".");
            FS_MATRIX af = MatriceCadru(ac);
            Pdfium.FPDFPageObj_SetMatrix(ae, ref af);
            return ae;
        }

        /// <summary>Un nivel de alfa, cu plafonare silențioasă.</summary>
        private static uint Alfa(double z) => (uint)Math.Clamp(Math.Round(255 * z), 0, 255);

        private static nint CaleNoua(Point z)
        {
            nint aa = Pdfium.FPDFPageObj_CreateNewPath((float)z.X, (float)z.Y);
            if (aa == nint.Zero)
                throw new InvalidOperationException("PDFium nu îți pune pe pagină desenul.");
            return aa;
        }

        private static void SeteazaContur(nint z, Color aa, double ab, double ac, bool ad)
        {
            Pdfium.FPDFPageObj_SetStrokeColor(z, aa.R, aa.G, aa.B, Alfa(ab));
            // The width is at least 0.1, so a zero or negative width still draws.
            Pdfium.FPDFPageObj_SetStrokeWidth(z, (float)Math.Max(0.1, ac));
            if (ad)
            {
                // A join and cap of 1 give round joins and ends, used only for freehand and line
                // strokes.
                Pdfium.FPDFPageObj_SetLineJoin(z, 1);
                Pdfium.FPDFPageObj_SetLineCap(z, 1);
            }
        }

        private static void TraseazaElipsa(nint z, Rect aa)
        {
            double ab = aa.X + aa.Width / 2, ac = aa.Y + aa.Height / 2,
                   ad = aa.Width / 2, ae = aa.Height / 2;
            Pdfium.FPDFPath_MoveTo(z, (float)(ab + ad), (float)ac);
            // The four cubic curves use the standard 0.5522847498 factor to approximate each
            // quarter of the ellipse.
            Pdfium.FPDFPath_BezierTo(z, (float)(ab + ad), (float)(ac + 0.5522847498 * ae), (float)(ab + 0.5522847498 * ad), (float)(ac + ae), (float)ab, (float)(ac + ae));
            Pdfium.FPDFPath_BezierTo(z, (float)(ab - 0.5522847498 * ad), (float)(ac + ae), (float)(ab - ad), (float)(ac + 0.5522847498 * ae), (float)(ab - ad), (float)ac);
            Pdfium.FPDFPath_BezierTo(z, (float)(ab - ad), (float)(ac - 0.5522847498 * ae), (float)(ab - 0.5522847498 * ad), (float)(ac - ae), (float)ab, (float)(ac - ae));
            Pdfium.FPDFPath_BezierTo(z, (float)(ab + 0.5522847498 * ad), (float)(ac - ae), (float)(ab + ad), (float)(ac - 0.5522847498 * ae), (float)(ab + ad), (float)ac);
            Pdfium.FPDFPath_Close(z);
        }

        private static void TraseazaDreptunghi(nint z, Rect aa)
        {
            Pdfium.FPDFPath_MoveTo(z, (float)aa.X, (float)aa.Y);
            Pdfium.FPDFPath_LineTo(z, (float)aa.Right, (float)aa.Y);
            Pdfium.FPDFPath_LineTo(z, (float)aa.Right, (float)aa.Bottom);
            Pdfium.FPDFPath_LineTo(z, (float)aa.X, (float)aa.Bottom);
            Pdfium.FPDFPath_Close(z);
        }

        /// <summary>Obiectele de desen PDFium ale adnotării, în coordonatele
        /// paginii. Pentru notiță și pentru adnotările compozite nu întoarce
        /// nimic.</summary>
        public static List<nint> ObiecteDesen(Adnotari.Adnotare z)
        {
            var aa = new List<nint>();
            switch (z.Tip)
            {
                case TipAdnotare.Cerneala:
                case TipAdnotare.Linie:
                case TipAdnotare.Sageata:
                    List<Point[]> ac = z.Trasee.Where(ab => ab.Length > 0).ToList();
                    if (ac.Count == 0) break;
                    // All strokes share one path, so the whole annotation gets one stroke colour
                    // and width.
                    nint ad = CaleNoua(ac[0][0]);
                    foreach (Point[] af in ac)
                    {
                        Point[] ag = af;
                        if (z.Tip == TipAdnotare.Sageata && af.Length == 2)
                        {
                            Vector ah = af[1] - af[0];
                            if (ah.Length > 1e-6)
                                ag = [af[0], af[1] - ah / ah.Length * Math.Min(ah.Length, z.LungimeVarf * 0.8)];
                        }
                        Pdfium.FPDFPath_MoveTo(ad, (float)ag[0].X, (float)ag[0].Y);
                        if (ag.Length == 1)
                            Pdfium.FPDFPath_LineTo(ad, (float)(ag[0].X + 0.01), (float)ag[0].Y);
                        foreach (Point ai in ag.Skip(1))
                            Pdfium.FPDFPath_LineTo(ad, (float)ai.X, (float)ai.Y);
                    }
                    SeteazaContur(ad, z.Culoare, z.Opacitate, z.Grosime, true);
                    Pdfium.FPDFPath_SetDrawMode(ad, 0, 1);
                    aa.Add(ad);
                    // Only the first stroke gets a head, and only when it has exactly two points.
                    if (z.Tip == TipAdnotare.Sageata && z.Trasee.Count > 0 && z.Trasee[0].Length == 2)
                    {
                        Point[] aj = DesenatorAdnotari.PuncteVarf(z, z.Trasee[0][0], z.Trasee[0][1]);
                        nint ak = CaleNoua(aj[0]);
                        Pdfium.FPDFPath_LineTo(ak, (float)aj[1].X, (float)aj[1].Y);
                        Pdfium.FPDFPath_LineTo(ak, (float)aj[2].X, (float)aj[2].Y);
                        Pdfium.FPDFPath_Close(ak);
                        Pdfium.FPDFPageObj_SetFillColor(ak, z.Culoare.R, z.Culoare.G, z.Culoare.B, Alfa(z.Opacitate));
                        Pdfium.FPDFPath_SetDrawMode(ak, 2, 0);
                        aa.Add(ak);
                    }
                    break;
                case TipAdnotare.Dreptunghi:
                case TipAdnotare.Elipsa:
                case TipAdnotare.Acoperire:
                    Rect al = z.Dreptunghi;
                    double am = z.Tip == TipAdnotare.Acoperire ? 0 : z.Grosime;
                    // Moving the edges in by half the width keeps the stroke inside the rectangle.
                    // A 10×10 box with a width of 4 draws a 6×6 path at offset 2. If the box
                    // collapses, the unshrunk rectangle is used.
                    if (am > 0) al.Inflate(-am / 2, -am / 2);
                    if (al.Width <= 0 || al.Height <= 0) al = z.Dreptunghi;
                    // The cover shape is always filled, white unless a fill is set, and has no
                    // border.
                    Color? ap = z.Tip == TipAdnotare.Acoperire
                        ? z.Umplere ?? Colors.White : z.Umplere;
                    if (ap != null || am > 0)
                    {
                        nint aq = CaleNoua(al.TopLeft);
                        if (z.Tip == TipAdnotare.Elipsa) TraseazaElipsa(aq, al);
                        else TraseazaDreptunghi(aq, al);
                        if (ap is Color ar)
                            Pdfium.FPDFPageObj_SetFillColor(aq, ar.R, ar.G, ar.B, Alfa(z.Opacitate));
                        if (am > 0)
                            SeteazaContur(aq, z.Culoare, z.Opacitate, am, false);
                        // Fill mode 2 fills only when there is a fill colour, and the stroke is
                        // drawn only when the width is positive.
                        Pdfium.FPDFPath_SetDrawMode(aq, ap.HasValue ? 2 : 0, am > 0 ? 1 : 0);
                        aa.Add(aq);
                    }
                    break;
                case TipAdnotare.Evidentiere:
                    foreach (Rect as_ in z.Zone)
                    {
                        nint at = CaleNoua(as_.TopLeft);
                        TraseazaDreptunghi(at, as_);
                        Pdfium.FPDFPageObj_SetFillColor(at, z.Culoare.R, z.Culoare.G, z.Culoare.B, Alfa(z.Opacitate));
                        Pdfium.FPDFPageObj_SetBlendMode(at, CheieAscii("Multiply"));
                        Pdfium.FPDFPath_SetDrawMode(at, 2, 0);
                        aa.Add(at);
                    }
                    break;
                case TipAdnotare.Subliniere:
                case TipAdnotare.Taiere:
                    foreach (Rect au in z.Zone)
                    {
                        // The line thickness is one fourteenth of the line height, at least 0.5.
                        // For a height of 14 it is 1. The underline sits that far above the bottom
                        // edge, and the strike-through at 40% of the height.
                        double av = Math.Max(0.5, au.Height / 14);
                        double aw = z.Tip == TipAdnotare.Subliniere
                                        ? au.Y + av : au.Y + au.Height * 0.4;
                        nint ax = CaleNoua(new Point(au.X, aw));
                        Pdfium.FPDFPath_LineTo(ax, (float)au.Right, (float)aw);
                        SeteazaContur(ax, z.Culoare, z.Opacitate, av, false);
                        Pdfium.FPDFPath_SetDrawMode(ax, 0, 1);
                        aa.Add(ax);
                    }
                    break;
            }
            return aa;
        }

        /// <summary>Subtipul PDF al marcajului.</summary>
        private static int SubtipPdf(Adnotari.Adnotare z) => z.Tip switch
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

        public static string DataPdf(DateTime z)
        {
            // A UTC time is converted to local first, so the offset written matches the time
            // shown. An offset of −5 hours gives the suffix "-05'00'".
            DateTime aa = z.Kind == DateTimeKind.Utc ? z.ToLocalTime() : z;
            TimeSpan ab = TimeZoneInfo.Local.GetUtcOffset(aa);
            string ac = ab < TimeSpan.Zero ? "-" : "+";
            ab = ab.Duration();
            return $"D:{aa.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)}" +
                   $"{ac}{ab.Hours:00}'{ab.Minutes:00}'";
        }

        private static void SeteazaText(nint z, string aa, string valoare)
        {
            // Null or empty values are not written, so the key is absent instead of empty.
            if (!string.IsNullOrEmpty(valoare)) Pdfium.FPDFAnnot_SetStringValue(z, CheieAscii(aa), valoare);
        }

        public static void StergeAdnotari(nint z, IEnumerable<int> aa)
        {
            // Indices are removed from highest to lowest so each removal leaves the lower indices
            // still pointing at the same annotations. Duplicates are dropped first, and the count
            // is read again on each pass, so out-of-range indices are skipped instead of throwing.
            foreach (int ac in aa.Distinct().OrderByDescending(ab => ab))
                if (ac >= 0 && ac < Pdfium.FPDFPage_GetAnnotCount(z)) Pdfium.FPDFPage_RemoveAnnot(z, ac);
        }

        /// <summary>Scrie adnotările pe pagină. Cu desenul direct pe pagină,
        /// fiecare adnotare în afară de notiță devine obiecte de desen; altfel
        /// fiecare primește un marcaj propriu, iar la final fiecărui marcaj i se
        /// scrie reprezentarea JSON, cu cutia pe care o dă PDFium.</summary>
        public static void ScrieAdnotari(nint z, nint aa, IReadOnlyList<Adnotari.Adnotare> ab, nint ac,
            IReadOnlyDictionary<Adnotari.Adnotare, int> ad, bool ae)
        {
            var af = new List<(Adnotari.Adnotare, int)>();
            bool ag = false;
            foreach (Adnotari.Adnotare aj in ab)
            {
                // Notes always stay real annotations, even when drawing directly on the page.
                if (ae && aj.Tip != TipAdnotare.Notita)
                {
                    // Cutia de text și stampila vin din copia lor din documentul
                    // de pagini compozite.
                    List<nint> ap;
                    if (!EsteCompusa(aj)) ap = ObiecteDesen(aj);
                    else if (!ad.TryGetValue(aj, out int ar)) ap = [];
                    else ap = [GrefeazaPagina(z, ac, ar, aj)];
                    foreach (nint al in ap)
                    {
                        // An object that fails to insert is still owned by the caller, so it is
                        // destroyed before throwing. Objects already inserted stay on the page.
                        if (Pdfium.FPDFPage_InsertObject(aa, al) == 0)
                        {
                            Pdfium.FPDFPageObj_Destroy(al);
                            throw new InvalidOperationException(
                                "PDFium nu a scris desenul adnotării.");
                        }
                        ag = true;
                    }
                    continue;
                }

                nint am = Pdfium.FPDFPage_CreateAnnot(aa, SubtipPdf(aj));
                if (am == nint.Zero)
                    throw new InvalidOperationException(
                        "PDFium nu a creat marcajul adnotării " + Adnotari.Adnotare.Nume(aj.Tip) + ".");
                try { CompleteazaMarcaj(z, am, aj, ac, ad); }
                finally { Pdfium.FPDFPage_CloseAnnot(am); }
                // A new annotation is appended last, so its index is the count minus one. This
                // index is read right after creating it, before another annotation can be added.
                af.Add((aj, Pdfium.FPDFPage_GetAnnotCount(aa) - 1));
            }
            // Page content is regenerated only when at least one object was inserted. Without it,
            // inserted objects are not written into the page stream.
            if (ag && Pdfium.FPDFPage_GenerateContent(aa) == 0)
                throw new InvalidOperationException(
                    "PDFium nu a reprezentat pagina-strat.");
            if (af.Count == 0) return;

            // O redare cu adnotări pe un bitmap de 1×1, înainte de a citi
            // cutiile marcajelor.
            nint ah = Pdfium.FPDFBitmap_Create(1, 1, 0);
            if (ah != nint.Zero)
            {
                // The render uses the annotations flag. The boxes are read only after it, and each
                // JSON copy is written with the box PDFium reports, not the one that was set.
                Pdfium.FPDF_RenderPageBitmap(ah, aa, 0, 0, 1, 1, 0, 1);
                Pdfium.FPDFBitmap_Destroy(ah);
            }
            foreach ((Adnotari.Adnotare ap, int aq) in af)
            {
                nint as_ = Pdfium.FPDFPage_GetAnnot(aa, aq);
                if (as_ != nint.Zero)
                    try
                    {
                        // If PDFium cannot report a box, the annotation's own rectangle is stored
                        // instead, so the JSON is still written.
                        Rect at = Pdfium.FPDFAnnot_GetRect(as_, out FS_RECTF au) != 0
                            ? Motor.AdnotariStraine.Dreptunghi(au) : ap.Dreptunghi;
                        Pdfium.FPDFAnnot_SetStringValue(as_, CheieAscii(CheieDate), ap.CaJson(at));
                    }
                    finally { Pdfium.FPDFPage_CloseAnnot(as_); }
            }
        }

        /// <summary>Marcajul: cutia față de pagina lui, datele, culoarea și
        /// desenul propriu-zis.</summary>
        private static void CompleteazaMarcaj(nint z, nint aa, Adnotari.Adnotare ab, nint ac,
            IReadOnlyDictionary<Adnotari.Adnotare, int> ad)
        {
            // Rect is in page units with y pointing up, so Rect.Bottom (Y + Height) is the upper
            // edge.
            var ae = new FS_RECTF()
            {
                Left = (float)ab.Dreptunghi.X,
                Bottom = (float)ab.Dreptunghi.Y,
                Right = (float)ab.Dreptunghi.Right,
                Top = (float)ab.Dreptunghi.Bottom
            };
            Pdfium.FPDFAnnot_SetRect(aa, ref ae);
            SeteazaText(aa, "VelviLinAdnotareID", ab.Id);
            SeteazaText(aa, "VelviLinAdnotareAutor", ab.Autor);
            SeteazaText(aa, "VelviLinAdnotareTip", Adnotari.Adnotare.Nume(ab.Tip));
            SeteazaText(aa, "Contents", ab.Text);
            SeteazaText(aa, "VelviLinAdnotareModificata", DataPdf(ab.Modificata));
            SeteazaText(aa, "VelviLinAdnotareCreata", DataPdf(ab.Creata));
            // Flag 4 marks the annotation for printing. Notes get no flags.
            Pdfium.FPDFAnnot_SetFlags(aa, ab.Tip == TipAdnotare.Notita ? 0 : 4);
            Color af = ab.Culoare;

            switch (ab.Tip)
            {
                case TipAdnotare.Cerneala:
                case TipAdnotare.Linie:
                case TipAdnotare.Sageata:
                    Pdfium.FPDFAnnot_SetColor(aa, 0, af.R, af.G, af.B, 255);
                    Pdfium.FPDFAnnot_SetBorder(aa, 0, 0, (float)ab.Grosime);
                    foreach (Point[] ai in ab.Trasee.Where(aj => aj.Length > 0))
                    {
                        FS_POINTF[] ak = ai.Select(ax => new FS_POINTF() { X = (float)ax.X, Y = (float)ax.Y }).ToArray();
                        Pdfium.FPDFAnnot_AddInkStroke(aa, ak, (nuint)ak.Length);
                    }
                    // Besides the ink strokes, the same path objects are added as the annotation's
                    // own drawing. An object that fails to attach is destroyed before throwing.
                    foreach (nint an in ObiecteDesen(ab))
                        if (Pdfium.FPDFAnnot_AppendObject(aa, an) == 0)
                        {
                            Pdfium.FPDFPageObj_Destroy(an);
                            throw new InvalidOperationException(
                                "PDFium nu a desenat marcajul adnotării.");
                        }
                    break;
                case TipAdnotare.Dreptunghi:
                case TipAdnotare.Elipsa:
                    Pdfium.FPDFAnnot_SetColor(aa, 0, af.R, af.G, af.B, Alfa(ab.Opacitate));
                    if (ab.Umplere is Color ag) Pdfium.FPDFAnnot_SetColor(aa, 1, ag.R, ag.G, ag.B, Alfa(ab.Opacitate));
                    Pdfium.FPDFAnnot_SetBorder(aa, 0, 0, (float)ab.Grosime);
                    break;
                case TipAdnotare.Acoperire:
                    Color ah = ab.Umplere ?? Colors.White;
                    Pdfium.FPDFAnnot_SetColor(aa, 0, ah.R, ah.G, ah.B, Alfa(ab.Opacitate));
                    // Both the stroke and fill colours get the cover colour, so the border and
                    // interior match.
                    Pdfium.FPDFAnnot_SetColor(aa, 1, ah.R, ah.G, ah.B, Alfa(ab.Opacitate));
                    Pdfium.FPDFAnnot_SetBorder(aa, 0, 0, 0);
                    break;
                case TipAdnotare.Evidentiere:
                case TipAdnotare.Subliniere:
                case TipAdnotare.Taiere:
                    // Zonele de pe rânduri devin punctele de atașare ale marcajului.
                    foreach (Rect aj in ab.Zone)
                    {
                        // The points go top-left, top-right, bottom-left, bottom-right, with the
                        // upper edge at Rect.Bottom.
                        var at = new FS_QUADPOINTSF() { X1 = (float)aj.X, Y1 = (float)aj.Bottom, X2 = (float)aj.Right, Y2 = (float)aj.Bottom, X3 = (float)aj.X, Y3 = (float)aj.Y, X4 = (float)aj.Right, Y4 = (float)aj.Y };
                        Pdfium.FPDFAnnot_AppendAttachmentPoints(aa, ref at);
                    }
                    Pdfium.FPDFAnnot_SetColor(aa, 0, af.R, af.G, af.B, Alfa(ab.Opacitate));
                    break;
                case TipAdnotare.Notita:
                    Pdfium.FPDFAnnot_SetColor(aa, 0, af.R, af.G, af.B, 255);
                    break;
                default:
                    // Adnotările compozite primesc pagina lor din documentul de
                    // copii, grefată în marcaj.
                    if (ad.TryGetValue(ab, out int al))
                    {
                        nint am = GrefeazaPagina(z, ac, al, ab);
                        if (Pdfium.FPDFAnnot_AppendObject(aa, am) == 0)
                        {
                            Pdfium.FPDFPageObj_Destroy(am);
                            throw new InvalidOperationException(
                                "PDFium nu a desenat adnotarea " + Adnotari.Adnotare.Nume(ab.Tip) + ".");
                        }
                    }
                    break;
            }
        }
    }
}
