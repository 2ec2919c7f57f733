// Stands in for the EasyOcrSharp package (EasyOcrService, its result and its lines), which no
// registry here serves. Only the members EasyOcrIDReader calls. The OCR is handed on to the
// `tesseract` program (Debian: tesseract-ocr, tesseract-ocr-ron), read back as TSV.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace EasyOcrSharp.Services
{
    public class OcrLine
    {
        public string Text { get; set; }

        /// <summary>Mean word confidence, 0..1.</summary>
        public double Confidence { get; set; }
    }

    public class OcrResult
    {
        public List<OcrLine> Lines { get; } = new List<OcrLine>();
    }

    public class EasyOcrService : IDisposable
    {
        private static readonly Dictionary<string, string> LanguageCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ro", "ron" }, { "en", "eng" }
        };

        public async Task<OcrResult> ExtractTextFromImage(string imagePath, string[] languages)
        {
            var psi = new ProcessStartInfo("tesseract")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            psi.ArgumentList.Add(imagePath);
            psi.ArgumentList.Add("stdout");
            psi.ArgumentList.Add("-l");
            psi.ArgumentList.Add(string.Join("+", languages.Select(l => LanguageCodes.TryGetValue(l, out var t) ? t : l)));
            psi.ArgumentList.Add("tsv");
            // One OpenMP thread per tesseract, so that several running at once do not fight for the CPU.
            psi.Environment["OMP_THREAD_LIMIT"] = "1";

            using var process = Process.Start(psi);
            var output = process.StandardOutput.ReadToEndAsync();
            var errors = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            if (process.ExitCode != 0)
                throw new InvalidOperationException("tesseract: " + (await errors).Trim());

            // TSV columns: level page block par line word left top width height conf text.
            // Words (level 5) are joined into their line; the line's confidence is their mean.
            var result = new OcrResult();
            var words = (await output).Split('\n')
                .Skip(1)
                .Select(r => r.TrimEnd('\r').Split('\t'))
                .Where(c => c.Length >= 12 && c[0] == "5" && c[11].Trim().Length > 0);
            foreach (var line in words.GroupBy(c => (c[2], c[3], c[4])))
            {
                result.Lines.Add(new OcrLine
                {
                    Text = string.Join(" ", line.Select(c => c[11].Trim())),
                    Confidence = line.Average(c => double.Parse(c[10], CultureInfo.InvariantCulture)) / 100.0
                });
            }
            return result;
        }

        public void Dispose()
        {
        }
    }
}
