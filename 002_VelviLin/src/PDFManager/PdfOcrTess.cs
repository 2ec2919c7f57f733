/*
 * Finds the PDF pages whose top-left region contains a given text, using Tesseract OCR with
 * Romanian language data and a fuzzy score. A single instance is created by Initialize and reached
 * through Instance. DetectTextFromPDF copies the PdfSharp document into PdfiumViewer and renders
 * every other page in parallel. Each page is cropped and run through OCR, then its text and the
 * target both go through NormalizeText before ComputeFuzzyScore compares them. ComputeFuzzyScore
 * blends a sliding-window Levenshtein similarity, word Jaccard and character trigram overlap, and
 * pages at or above the threshold are returned in ascending order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading.Tasks;
using VelviLin.Helpers;
using PdfSharp.Pdf;
using Tesseract;

namespace PDFManager
{
    public class PdfOcrTess
    {
        /// <summary>
        /// Stays null until Initialize runs, and the private constructor means Initialize is the
        /// only way to fill it.
        /// </summary>
        private static PdfOcrTess? _instance;

        private PdfOcrTess() { }

        /// <summary>
        /// Must be called before Instance is used; calling it again replaces the previous instance.
        /// </summary>
        public static void Initialize()
        {
            _instance = new PdfOcrTess();
        }

        /// <summary>
        /// Does not create the instance lazily: before Initialize it reports a red status message
        /// and still returns null, so callers must check the result.
        /// </summary>
        public static PdfOcrTess? Instance
        {
            get
            {
                if (_instance == null)
                {
                    MessageManager.SendStatus("PdfOcrTess nu a fost initializat", System.Windows.Media.Brushes.Red);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Cauta textul in paginile alternative (pageIndex % 2 == 0) ale PDF-ului (zero-based index).
        /// - Normalizeaza diacritice (Ă/Â/Î/Ș/Ş/Ț/Ţ devin A/I/S/T).
        /// - Calculeaza un fuzzy matching robust (contains, fereastra alunecatoare, levenshtein, jaccard, ngram).
        /// Parametri:
        ///  - textCautat: textul tinta
        ///  - pdfDocument: documentul PDF
        ///  - x1,y1: neutilizate
        ///  - width,height: zona de crop din coltul stanga-sus (ca fractie intre 0..1)
        ///  - threshold: pragul acceptat pentru consideram o potrivire (default 0.70)
        /// Returneaza lista zero-based a paginilor detectate.
        /// </summary>
        public async Task<List<int>> DetectTextFromPDF(string textCautat, PdfDocument pdfDocument, int x1, int y1, double width, double height, double threshold = 0.70)
        {
            // A concurrent bag is needed because several parallel workers add page indexes at the
            // same time.
            var detectedPages = new ConcurrentBag<int>();
            string normalizedTarget = NormalizeText(textCautat);
            // A target that normalizes to nothing, such as only punctuation, would match nothing
            // useful, so the search stops before any rendering.
            if (string.IsNullOrWhiteSpace(normalizedTarget)) { MessageManager.SendStatus("Target gol dupa normalizare.", System.Windows.Media.Brushes.Yellow); return new List<int>(); }

            // verificam tessdata
            string tessDataPath = Path.Combine(ConfigLoader.Config.dataPath, "tessdata");
            // The Tesseract engines below load their language data from this folder, so a missing
            // folder ends the search with an empty list.
            if (!Directory.Exists(tessDataPath)) { MessageManager.SendStatus($"Folder tessdata nu exista ({tessDataPath})", System.Windows.Media.Brushes.Red); return new List<int>(); }

            // OCR runs on a thread-pool task so the caller can await it without blocking.
            return await Task.Run(() =>
            {
                try
                {
                    // incarcam documentul PDF intr-un memory stream o singura data
                    using (var ms = new MemoryStream())
                    {
                        // Saving into memory and rewinding the stream lets PdfiumViewer load the
                        // same content that the PdfSharp object holds, without a temporary file.
                        pdfDocument.Save(ms, false);
                        ms.Position = 0;
                        using (var pdfium = PdfiumViewer.PdfDocument.Load(ms))
                        {
                            int totalPages = pdfium.PageCount;
                            // Only even zero-based indexes are scanned; for a 5-page document that
                            // is pages 0, 2 and 4, the 1st, 3rd and 5th pages.
                            int[] pagesToProcess = Enumerable.Range(0, totalPages).Where(i => i % 2 == 0).ToArray(); // zero-based: pagini 0,2,4...
                            if (pagesToProcess.Length == 0) { MessageManager.SendStatus("Nu sunt pagini de procesat.", System.Windows.Media.Brushes.Yellow); return new List<int>(); }

                            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
                            // localInit creates one engine per worker and passes it from page to
                            // page through the body's return value; localFinally disposes it once
                            // that worker has finished.
                            Parallel.ForEach(pagesToProcess, parallelOptions,
                                localInit: () => new TesseractEngine(tessDataPath, "ron", EngineMode.Default),
                                body: (i, state, engine) =>
                                {
                                    try
                                    {
                                        // render pagina la 300 DPI
                                        using (var bitmapFull = pdfium.Render(i, 300, 300, true) as Bitmap)
                                        {
                                            if (bitmapFull == null) throw new InvalidOperationException("Render nu a returnat Bitmap valid.");
                                            // The crop always starts at the top-left corner and
                                            // covers the given fractions; a 2480x3508 render with
                                            // width 0.5 and height 0.2 yields a 1240x701
                                            // rectangle.
                                            var rect = new Rectangle(0, 0, (int)(bitmapFull.Width * width), Math.Max(1, (int)(bitmapFull.Height * height)));

                                            // Cloning to 24bpp RGB gives a fixed pixel format
                                            // before the crop is encoded as PNG for Leptonica.
                                            using (var bitmapCrop = bitmapFull.Clone(rect, PixelFormat.Format24bppRgb))
                                            {
                                                using (var ms = new MemoryStream())
                                                {
                                                    bitmapCrop.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                                    ms.Position = 0;
                                                    // Pix.LoadFromMemory takes bytes, so the PNG stream
                                                    // is copied to an array here.
                                                    using (var pix = Pix.LoadFromMemory(ms.ToArray()))
                                                    using (var page = engine.Process(pix, PageSegMode.Auto))
                                                    {
                                                        string ocrText = page.GetText() ?? string.Empty;
                                                        string normalizedOcr = NormalizeText(ocrText);

                                                        // calculeaza scor de potrivire (0.0 - 1.0)
                                                        double score = ComputeFuzzyScore(normalizedOcr, normalizedTarget);

                                                        // Pages are kept when their score reaches the
                                                        // threshold; with the default 0.70, a score of
                                                        // exactly 0.70 counts.
                                                        if (score >= threshold)
                                                        {
                                                            detectedPages.Add(i);
                                                            MessageManager.SendMessage($"Pagina {i + 1}/{pdfium.PageCount}: text detectat (scor {score:F2})", System.Windows.Media.Brushes.LimeGreen);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exPage)
                                    {
                                        // A failure on one page is reported and swallowed, so the
                                        // other pages continue to be scanned.
                                        MessageManager.SendStatus($"Eroare OCR pagina {i + 1}: {exPage.Message}", System.Windows.Media.Brushes.Red);
                                    }
                                    // Returning the engine hands it to this worker's next page.
                                    return engine;
                                },
                                localFinally: (engine) =>
                                {
                                    // Errors during disposal are ignored so cleanup cannot
                                    // interrupt the loop's completion.
                                    try { engine.Dispose(); } catch { }
                                }
                            );
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On a general failure the pages detected before the error are still returned
                    // below.
                    MessageManager.SendStatus("Eroare OCR general: " + ex.Message, System.Windows.Media.Brushes.Red);
                }

                var outList = new List<int>(detectedPages);
                // Parallel workers add pages in no fixed order, so sorting gives callers ascending
                // page indexes.
                outList.Sort();
                return outList;
            });
        }

        #region Normalizare & fuzzy helper methods

        /// <summary>
        /// Brings OCR output and the target to one comparable form: uppercase ASCII letters, digits
        /// and single spaces. For example, "Ștefan-cel Mare, 12" becomes "STEFAN CEL MARE 12". Null
        /// or whitespace input gives an empty string.
        /// </summary>
        private string NormalizeText(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return string.Empty;

            // 1) Upper invariant
            var s = input.ToUpperInvariant();

            // 2) Explicitly replace common problematic Romanian letters with ASCII-friendly equivalents
            //    Note: some fonts or OCR produce S/T with comma below (U+0218 / U+021A) or S/T with cedilla (U+015E / U+0162)
            s = s.Replace('Ă', 'A')
                 .Replace('Â', 'A')
                 .Replace('Î', 'I')
                 .Replace('Ș', 'S') // latin capital S with comma below (U+0218) — normalize to plain S
                 .Replace('Ş', 'S') // cedilla-based S (U+015E) also normalized
                 .Replace('Ț', 'T') // latin capital T with comma below (U+021A)
                 .Replace('Ţ', 'T'); // cedilla-based T (U+0162)

            // 3) Remove combining diacritics by decomposing (FormD) and removing NonSpacingMark
            string formD = s.Normalize(NormalizationForm.FormD);
            // FormD splits accented letters into a base letter plus combining marks, and dropping
            // the marks leaves the base letter.
            var sb = new StringBuilder();
            foreach (char c in formD)
            {
                var uc = CharUnicodeInfo.GetUnicodeCategory(c);
                if (uc != UnicodeCategory.NonSpacingMark) // skip combining marks
                {
                    sb.Append(c);
                }
            }

            // Any character left outside A-Z, 0-9 and whitespace, such as punctuation or letters
            // without a decomposition, is replaced with a space in the next step.
            string withoutDiacritics = sb.ToString().Normalize(System.Text.NormalizationForm.FormC);

            // 4) Remove unwanted characters (keep A-Z, 0-9 and whitespace)
            string cleaned = Regex.Replace(withoutDiacritics, @"[^A-Z0-9\s]", " ");

            // 5) Collapse multiple spaces into one and trim
            string collapsed = Regex.Replace(cleaned, @"\s+", " ").Trim();

            return collapsed;
        }

        /// <summary>
        /// Classic edit distance that counts insertions, deletions and substitutions, for example 1
        /// for "CASA" and "CAZA". If either string is empty, the result is the other string's
        /// length.
        /// </summary>
        private int LevenshteinDistance(string a, string b)
        {
            int n = a.Length;
            int m = b.Length;
            if (n == 0) return m;
            if (m == 0) return n;

            // Only two rows of the table are kept, so memory grows with the length of b rather
            // than with both lengths.
            var prev = new int[m + 1];
            var curr = new int[m + 1];

            for (int j = 0; j <= m; j++) prev[j] = j;

            for (int i = 1; i <= n; i++)
            {
                curr[0] = i;
                for (int j = 1; j <= m; j++)
                {
                    int cost = (a[i - 1] == b[j - 1]) ? 0 : 1;
                    curr[j] = Math.Min(Math.Min(curr[j - 1] + 1, prev[j] + 1), prev[j - 1] + cost);
                }
                // After the swap, prev holds the row just computed; after the last iteration,
                // prev[m] is the final distance.
                var tmp = prev; prev = curr; curr = tmp;
            }

            return prev[m];
        }

        /// <summary>
        /// Turns the distance into a value from 0 to 1 using the longer length; "CASA" against
        /// "CAZA" gives 1 - 1/4 = 0.75.
        /// </summary>
        private double SimilarityLevenshtein(string a, string b)
        {
            if (string.IsNullOrWhiteSpace(a) && string.IsNullOrWhiteSpace(b)) return 1.0;
            if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b)) return 0.0;

            int dist = LevenshteinDistance(a, b);
            int maxLen = Math.Max(a.Length, b.Length);
            return 1.0 - ((double)dist / (double)maxLen);
        }

        /// <summary>
        /// Finds the OCR fragment closest to the target, so that surrounding page text does not
        /// lower the score. It first slides a window of as many OCR words as the target has words.
        /// If that scores below 0.90, it slides a character window.
        /// </summary>
        private double BestSimilarityWindow(string ocr, string target)
        {
            if (string.IsNullOrWhiteSpace(ocr) || string.IsNullOrWhiteSpace(target)) return 0.0;

            // 1) explore word-based windows
            var ocrWords = ocr.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var tgtWords = target.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            int windowLen = Math.Max(1, tgtWords.Length);
            double best = 0.0;
            // When the OCR text has fewer words than the target, this loop does not run and best
            // stays 0.
            for (int start = 0; start + windowLen <= ocrWords.Length; start++)
            {
                string window = string.Join(' ', ocrWords, start, windowLen);
                double sim = SimilarityLevenshtein(window, target);
                if (sim > best) best = sim;
                // A near-perfect score cannot be meaningfully improved, so scanning stops early.
                if (best >= 0.99) break;
            }

            if (best < 0.90)
            {
                // Character windows catch targets whose word boundaries OCR lost or merged. For an
                // 11-character target the window is 11 long and moves 5 characters at a time;
                // targets shorter than 3 still use 3-character windows.
                int charWindow = Math.Max(3, target.Length);
                for (int pos = 0; pos + charWindow <= ocr.Length; pos += Math.Max(1, charWindow / 2))
                {
                    string window = ocr.Substring(pos, charWindow);
                    double sim = SimilarityLevenshtein(window, target);
                    if (sim > best) best = sim;
                    if (best >= 0.99) break;
                }
            }
            return best;
        }

        /// <summary>
        /// Compares sets of distinct words, so repeated words and word order do not matter; "A B C"
        /// against "B C D" gives 2/4 = 0.5.
        /// </summary>
        private double JaccardWords(string a, string b)
        {
            var sa = new HashSet<string>(a.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            var sb = new HashSet<string>(b.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            int inter = sa.Intersect(sb).Count();
            int uni = sa.Union(sb).Count();
            // Two empty inputs score 0 rather than 1.
            if (uni == 0) return 0.0;
            return (double)inter / (double)uni;
        }

        /// <summary>
        /// Spaces are removed first, so trigram overlap tolerates words that OCR split or joined
        /// wrongly.
        /// </summary>
        private double NGramOverlap(string a, string b, int n = 3)
        {
            var na = GetCharNGrams(a, n);
            var nb = GetCharNGrams(b, n);
            // A string with fewer than n non-space characters has no n-grams and scores 0.
            if (na.Count == 0 || nb.Count == 0) return 0.0;
            int inter = na.Intersect(nb).Count();
            int uni = na.Union(nb).Count();
            return (double)inter / (double)uni;
        }

        private HashSet<string> GetCharNGrams(string s, int n)
        {
            var set = new HashSet<string>();
            if (string.IsNullOrWhiteSpace(s)) return set;
            var normalized = s.Replace(" ", "");
            for (int i = 0; i + n <= normalized.Length; i++)
            {
                set.Add(normalized.Substring(i, n));
            }
            return set;
        }

        /// <summary>
        /// Counts non-overlapping ordinal matches; "AAAA" with pattern "AA" gives 2.
        /// </summary>
        private int CountOccurrences(string text, string pattern)
        {
            if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(pattern)) return 0;
            int count = 0;
            int idx = 0;
            while ((idx = text.IndexOf(pattern, idx, StringComparison.Ordinal)) >= 0)
            {
                count++;
                idx += Math.Max(1, pattern.Length);
            }
            return count;
        }

        /// <summary>
        /// Blank input scores 0. An exact substring match scores 1.0 immediately, and any other
        /// case gets a weighted blend.
        /// </summary>
        private double ComputeFuzzyScore(string normalizedOcr, string normalizedTarget)
        {
            if (string.IsNullOrWhiteSpace(normalizedOcr) || string.IsNullOrWhiteSpace(normalizedTarget)) return 0.0;

            if (normalizedOcr.Contains(normalizedTarget)) return 1.0;

            double simWindow = BestSimilarityWindow(normalizedOcr, normalizedTarget);

            double jaccard = JaccardWords(normalizedOcr, normalizedTarget);

            double ngram = NGramOverlap(normalizedOcr, normalizedTarget, 3);

            // The weights add up to 1, so the blend stays within 0 to 1. With a window score of
            // 0.8, Jaccard of 0.5 and trigram overlap of 0.6, the score is 0.52 + 0.10 + 0.09 =
            // 0.71, which passes the default 0.70 threshold.
            double combined = 0.65 * simWindow + 0.20 * jaccard + 0.15 * ngram;

            int occ = CountOccurrences(normalizedOcr, normalizedTarget);
            if (occ > 1) combined = Math.Min(1.0, combined + 0.08 * (occ - 1));

            return combined;
        }

        #endregion
    }
}
