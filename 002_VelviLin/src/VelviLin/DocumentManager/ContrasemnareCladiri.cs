/*
 * Sorts numerically named building PDFs by whether their document needs a countersignature, merges
 * two PDFs into one package, counts signed fields and prints a report. ActConstitutiv holds the
 * act number and date and parses them from "number / dd.MM.yyyy" text. EsteContrasemnabila looks
 * for a registration whose deed matches that act and points at one of the document's buildings.
 * Clasifica pairs each PDF with the document whose ID equals its file name and fills the four
 * lists of RezultatContrasemnare. GenereazaRaport prints those lists through local helpers that
 * share one vertical cursor and one graphics object, and start a new page when needed.
 */
using DxfClasses;
using VelviLin.Core.PdfEditor.Semnare;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VelviLin.Contrasemnare
{
    /// <summary>
    /// Nr. + data actului constitutiv.
    /// </summary>
    internal sealed record ActConstitutiv(string Numar, DateTime Data)
    {
        /// <summary>
        /// Writes the same shape IncearcaParsare reads back, e.g. "12 / 05.03.2020", which parses
        /// to number "12" and 5 March 2020.
        /// </summary>
        public override string ToString() => $"{Numar} / {Data:dd.MM.yyyy}";

        public static bool IncearcaParsare(string valoare, out ActConstitutiv act)
        {
            act = null;
            if (string.IsNullOrWhiteSpace(valoare))
            {
                return false;
            }

            // The last slash is the split, so a number may contain slashes: "A/12 / 05.03.2020"
            // gives number "A/12". A result of -1 (no slash) or 0 (empty number) fails.
            int pozitie = valoare.LastIndexOf('/');
            if (pozitie <= 0)
            {
                return false;
            }

            var numar = valoare.Substring(0, pozitie).Trim();
            // Both parts are trimmed. The date must match dd.MM.yyyy under the invariant culture.
            // On any failure act stays null.
            if (numar.Length == 0 || !DateTime.TryParseExact(valoare[(pozitie + 1)..].Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var data))
            {
                return false;
            }

            act = new ActConstitutiv(numar, data);
            return true;
        }
    }

    /// <summary>
    /// Rezultatul împărțirii PDF-urilor pe proprietăți.
    /// </summary>
    internal sealed class RezultatContrasemnare
    {
        /// <summary>
        /// Countersignable documents that have a matched PDF, as ID and full path. Clasifica fills
        /// this and the FaraNevoie and FaraPdf lists in ascending ID order. It fills Necorelate
        /// with bare file names in input order.
        /// </summary>
        public List<(int ID, string Pdf)> DeCompletat { get; } = new List<(int ID, string Pdf)>();

        public List<int> FaraNevoie { get; } = new List<int>();

        public List<string> Necorelate { get; } = new List<string>();

        public List<int> FaraPdf { get; } = new List<int>();
    }

    /// <summary>
    /// Logica contrasemnării clădirilor: condiția, împărțirea PDF-urilor, unirea lor și raportul.
    /// </summary>
    internal static class ContrasemnareCladiri
    {
        public const string NumeRaport = "raport_contrasemnare_cladiri.pdf";

        /// <summary>
        /// Compared case-sensitively with RegistrationXEntity.type.
        /// </summary>
        private const string TipEntitateCladire = "BUILDING";

        /// <summary>
        /// Condiția: o înscriere cu actul constitutiv (nr. + data pe Deed) care privește cel puțin
        /// o clădire din document.
        /// </summary>
        public static bool EsteContrasemnabila(global::DocumentManager.CGXmlDoc doc, ActConstitutiv act)
        {
            // A document with no registrations or no buildings can never qualify.
            if (doc.registrations == null || doc.buildings == null || doc.buildings.Count == 0)
            {
                return false;
            }

            // An entity counts only if its reffrId names a building of this same document.
            var cladiri = doc.buildings.Select((DxfClasses.Building b) => b.buildingId).ToHashSet();

            // A registration with a null entity list is treated as having no entities.
            return doc.registrations.Any(r =>
                ActCorespunde(r.deed, act)
                && (r.registrationXEntities ?? new List<RegistrationXEntity>())
                    .Any(e => e.type == TipEntitateCladire && cladiri.Contains(e.reffrId)));
        }

        private static bool ActCorespunde(Deed deed, ActConstitutiv act) =>
            deed != null
            // Matching pe nr. + data; numărul se compară fără să țină cont de majuscule.
            && string.Equals(deed.DeedNumber?.Trim(), act.Numar, StringComparison.OrdinalIgnoreCase)
            && ParseazaData(deed.DeedDate) is DateTime data
            && data == act.Data.Date;

        /// <summary>
        /// DateTimeOffset parsing accepts text with or without an offset, and only the calendar day
        /// is kept, so "2020-03-05T10:00:00+02:00" gives 5 March 2020. Empty or unparseable text
        /// gives null, and ActCorespunde then reports no match.
        /// </summary>
        private static DateTime? ParseazaData(string text) =>
            string.IsNullOrWhiteSpace(text) || !DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data) ? null : data.Date;

        /// <summary>ID-ul clădirii = numele PDF-ului; null dacă nu e număr.</summary>
        public static int? IdDinNumeFisier(string cale)
        {
            // The name without extension is trimmed, and NumberStyles.None then allows digits
            // only. "0042.pdf" gives 42, while "-5.pdf", "12a.pdf" and values beyond int range
            // give null.
            if (!int.TryParse(Path.GetFileNameWithoutExtension(cale).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var id))
            {
                return null;
            }

            return id;
        }

        /// <summary>PDF-urile împărțite în rezultatele contrasemnării. Pur — testabil.</summary>
        public static RezultatContrasemnare Clasifica(IEnumerable<string> pdfuri, IReadOnlyDictionary<int, global::DocumentManager.CGXmlDoc> documente, ActConstitutiv act)
        {
            var rezultat = new RezultatContrasemnare();
            // Primul PDF cu un ID ține slotul (ordinea e a listei, deterministă); duplicatele merg în Necorelate.
            var pdfPeId = new Dictionary<int, string>();
            foreach (var pdf in pdfuri)
            {
                var idPdf = IdDinNumeFisier(pdf);
                // A PDF is unmatched if its name is not a number, no document has that ID, or an
                // earlier PDF already holds the ID. For example, "7.pdf" then "007.pdf" leaves the
                // second unmatched.
                if (idPdf is not int id || !documente.ContainsKey(id) || !pdfPeId.TryAdd(id, pdf))
                {
                    rezultat.Necorelate.Add(Path.GetFileName(pdf));
                }
            }

            // A document that is neither countersignable nor has a PDF lands in no list.
            foreach (var (id, doc) in documente.OrderBy(b => b.Key))
            {
                var contrasemnabila = EsteContrasemnabila(doc, act);
                var arePdf = pdfPeId.TryGetValue(id, out var pdf);
                if (contrasemnabila && arePdf)
                {
                    rezultat.DeCompletat.Add((id, pdf));
                }
                else if (contrasemnabila)
                {
                    rezultat.FaraPdf.Add(id);
                }
                else if (arePdf)
                {
                    rezultat.FaraNevoie.Add(id);
                }
            }

            return rezultat;
        }

        /// <summary>Unește cele două PDF-uri în fișierul destinație.</summary>
        public static void Combina(string primul, string alDoilea, string destinatie)
        {
            // Import mode is what lets the pages be added to the new document below.
            using var ac = PdfSharp.Pdf.IO.PdfReader.Open(primul, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            using var ad = PdfSharp.Pdf.IO.PdfReader.Open(alDoilea, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            using var ae = new PdfSharp.Pdf.PdfDocument();
            for (int af = 0; af < ac.PageCount; af++)
            {
                ae.AddPage(ac.Pages[af]);
            }

            for (int ag = 0; ag < ad.PageCount; ag++)
            {
                ae.AddPage(ad.Pages[ag]);
            }

            // Numărul de pagini e făcut par: se adaugă o pagină goală de aceeași mărime.
            if (ae.PageCount % 2 != 0)
            {
                // The blank page copies the last page's size, so a 3-page result gets a fourth
                // page sized like page 3.
                var ah = ae.Pages[ae.PageCount - 1];
                var ai = ae.AddPage();
                ai.Width = ah.Width;
                ai.Height = ah.Height;
            }

            ae.Save(destinatie);
        }

        /// <summary>Numărul câmpurilor de semnătură care au valoare pusă.</summary>
        public static int NumarSemnaturi(string cale)
        {
            try
            {
                // Signature fields with no value are not counted, so an unsigned form with empty
                // fields returns 0.
                return StructuraPdf.Citeste(File.ReadAllBytes(cale)).CampuriSemnatura().Count(b => b.Valoare != null);
            }
            catch (Exception)
            {
                // Un PDF care nu poate fi citit e considerat nesemnat.
                return 0;
            }
        }

        /// <summary>
        /// Raportul PDF al contrasemnării.
        /// </summary>
        public static void GenereazaRaport(string cale, RezultatContrasemnare rezultat, IReadOnlyCollection<int> deContrasemnat, ActConstitutiv act, string intabulare, string detalii)
        {
            // This is a process-wide PdfSharp setting, not one scoped to this report.
            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            var title = new PdfSharp.Drawing.XFont("Consolas", 16, PdfSharp.Drawing.XFontStyleEx.Bold);
            var sectionFont = new PdfSharp.Drawing.XFont("Consolas", 11, PdfSharp.Drawing.XFontStyleEx.Bold);
            var lineFont = new PdfSharp.Drawing.XFont("Consolas", 10);
            var rule = new PdfSharp.Drawing.XPen(PdfSharp.Drawing.XColor.FromArgb(120, 120, 120), 0.8);
            var mutedBrush = new PdfSharp.Drawing.XSolidBrush(PdfSharp.Drawing.XColor.FromArgb(110, 110, 110));
            using var pdfDoc = new PdfSharp.Pdf.PdfDocument();
            var page = pdfDoc.AddPage();
            var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
            double pageWidth = page.Width.Point;
            double pageHeight = page.Height.Point;
            // y is the top of the next 16-point line slot, in points from the page top. The
            // 50-point value matches the side margins and the bottom limit used by Spatiu.
            double y = 50;

            gfx.DrawString("Raport contrasemnare clădiri", title,
                PdfSharp.Drawing.XBrushes.Black,
                new PdfSharp.Drawing.XRect(0, y, pageWidth, title.GetHeight() + 4),
                PdfSharp.Drawing.XStringFormats.TopCenter);
            y += title.GetHeight() + 10;
            gfx.DrawLine(rule, 50, y, pageWidth - 50, y);
            y += 10;

            Linie("Intabulare " + intabulare + ", " + detalii, lineFont, PdfSharp.Drawing.XBrushes.Black);
            Linie($"Act constitutiv: {act}", lineFont, PdfSharp.Drawing.XBrushes.Black);
            // The month name follows the current culture.
            Linie($"Generat: {DateTime.Now:d MMMM yyyy, HH:mm}", lineFont, mutedBrush);
            Titlu($"Pachete pentru contrasemnare prin semnătură electronică: {deContrasemnat.Count}.");
            Liste(deContrasemnat);

            if (rezultat.FaraPdf.Count > 0)
            {
                Titlu($"Proprietăți contrasemnabile fără pachet PDF: {rezultat.FaraPdf.Count}.");
                Liste(rezultat.FaraPdf);
            }

            // Lists packages that were built for IDs not in deContrasemnat. With DeCompletat 3, 5,
            // 8 and deContrasemnat {3, 8}, only 5 is printed.
            var inPlus = rezultat.DeCompletat.Select(d => d.ID).Except(deContrasemnat).ToList();
            if (inPlus.Count > 0)
            {
                Titlu($"Pachete cu gaură lăsată în plus față de cerință: {inPlus.Count}.");
                Liste(inPlus);
            }

            if (rezultat.Necorelate.Count > 0)
            {
                Titlu($"PDF-uri necorelate (ignorate): {rezultat.Necorelate.Count}.");
                Linie(string.Join(", ", rezultat.Necorelate), lineFont, PdfSharp.Drawing.XBrushes.Black);
            }

            // Only the current page's graphics remain open here, because Spatiu disposes the
            // earlier ones when it switches pages.
            gfx.Dispose();
            pdfDoc.Save(cale);

            // Numerele se tipăresc pe coloane de lățime fixă.
            void Liste(IReadOnlyCollection<int> liste)
            {
                if (liste.Count == 0)
                {
                    Linie("(niciunul)", lineFont, mutedBrush);
                    return;
                }

                // Each column is the widest number plus an 18-point gap, and there is at least one
                // column. On a 595-point page with a widest number of 24 points, 495 / 42 gives 11
                // columns.
                double pas = liste.Max(Latime) + 18;
                int col = Math.Max(1, (int)((pageWidth - 100) / pas));
                foreach (var rand in liste.Chunk(col))
                {
                    // The space check runs once per row, so a full row moves to the next page
                    // rather than splitting.
                    Spatiu(16);
                    for (int j = 0; j < rand.Length; j++)
                    {
                        // The baseline sits one font height below y, so the text falls inside the
                        // current slot.
                        gfx.DrawString(rand[j].ToString(), lineFont, PdfSharp.Drawing.XBrushes.Black,
                            new PdfSharp.Drawing.XPoint(50 + j * pas, y + lineFont.GetHeight()));
                    }

                    y += 16;
                }
            }

            double Latime(int v) => gfx.MeasureString(v.ToString(), lineFont).Width;

            void Linie(string linie, PdfSharp.Drawing.XFont f, PdfSharp.Drawing.XBrush b)
            {
                // Wrapping uses the same 50-point margins on each side as the rest of the report.
                foreach (var bucata in VelviLin.Core.FunctionLibrary.PdfLib.WrapText(gfx, linie, f, pageWidth - 100))
                {
                    // Linia nu se tipărește în jumătăți: dacă nu încape, pagina nouă începe de
                    // aici — nimic nu iese din cadru.
                    Spatiu(16);
                    gfx.DrawString(bucata, f, b, new PdfSharp.Drawing.XPoint(50, y + f.GetHeight()));
                    y += 16;
                }
            }

            void Titlu(string t)
            {
                y += 8;
                // Reserving 32 points (the heading plus one line) keeps a heading from ending up
                // alone at the bottom of a page.
                Spatiu(32);
                Linie(t, sectionFont, PdfSharp.Drawing.XBrushes.Black);
            }

            void Spatiu(double cat)
            {
                // A slot fits while its bottom stays within 50 points of the page end. On an
                // 842-point page, y = 770 with 16 fits because 786 ≤ 792, but y = 780 does not.
                if (y + cat <= pageHeight - 50)
                {
                    return;
                }

                // page, gfx and y are captured variables, so every helper draws on the new page
                // from this point on.
                gfx.Dispose();
                page = pdfDoc.AddPage();
                gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                y = 50;
            }
        }
    }
}
