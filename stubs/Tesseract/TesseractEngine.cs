// Stand-in for the Tesseract package's TesseractEngine: hands each image on to the tesseract program
// (Debian packages tesseract-ocr and tesseract-ocr-<language>) and reads the text it prints.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Tesseract
{
    public sealed class TesseractEngine : IDisposable
    {
        private const string Program = "tesseract";

        private readonly string _dateDir;
        private readonly string _limba;
        private readonly EngineMode _mod;

        public TesseractEngine(string datapath, string language, EngineMode engineMode)
        {
            if (string.IsNullOrWhiteSpace(language)) throw new ArgumentException("Limba lipsește.", nameof(language));
            // The folder is used when it holds the language's data; otherwise the program's own installed data serves.
            _dateDir = !string.IsNullOrEmpty(datapath) && File.Exists(Path.Combine(datapath, language + ".traineddata")) ? datapath : null;
            _limba = language;
            _mod = engineMode;
        }

        public Page Process(Pix image, PageSegMode pageSegMode)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));

            var psi = new ProcessStartInfo(Program)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            // One OpenMP thread per tesseract, so that several running at once do not fight for the CPU.
            psi.Environment["OMP_THREAD_LIMIT"] = "1";
            // The image goes in on standard input and the text comes back on standard output.
            foreach (string arg in new[] { "stdin", "stdout", "-l", _limba, "--oem", ((int)_mod).ToString(), "--psm", ((int)pageSegMode).ToString() })
                psi.ArgumentList.Add(arg);
            if (_dateDir != null)
            {
                psi.ArgumentList.Add("--tessdata-dir");
                psi.ArgumentList.Add(_dateDir);
            }

            Process proces;
            try
            {
                proces = System.Diagnostics.Process.Start(psi);
            }
            catch (Win32Exception ex)
            {
                throw new InvalidOperationException($"Programul {Program} nu a putut fi pornit: {ex.Message}", ex);
            }

            using (proces)
            {
                Task<string> text = proces.StandardOutput.ReadToEndAsync();
                Task<string> erori = proces.StandardError.ReadToEndAsync();
                try
                {
                    proces.StandardInput.BaseStream.Write(image.Octeti, 0, image.Octeti.Length);
                    proces.StandardInput.Close();
                }
                catch (IOException)
                {
                    // The program stopped before reading the whole image: its exit code and messages say why.
                }
                proces.WaitForExit();
                if (proces.ExitCode != 0)
                    throw new InvalidOperationException($"{Program} a ieșit cu codul {proces.ExitCode}: {erori.Result.Trim()}");
                return new Page(text.Result);
            }
        }

        public void Dispose()
        {
        }
    }
}
