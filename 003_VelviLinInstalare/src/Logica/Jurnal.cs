/*
 * Appends timestamped lines to the installer's log under the user's local app data and passes each
 * line to RandNou subscribers. It also reads back the tail of any log file for error dialogs. File
 * errors are swallowed, so logging can never stop an operation.
 */
using System;
using System.IO;

namespace VelviLin.Instalare.Logica
{
    /// <summary>
    /// Jurnalul installerului: <c>%LocalAppData%\VelviLin\logs\instalare.log</c> (toate comenzile
    /// Velopack și rezultatele lor). Peste 1 MB de date se mută vechiul în <c>instalare.log.old</c>
    /// (<see cref="System.IO.File.Copy(string, string, bool)"/> peste, apoi ștergerea celui curent).
    /// </summary>
    internal static class Jurnal
    {
        private static readonly object _blocare = new();

        public static string Folder { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelviLin", "logs");

        public static string Fisier => Path.Combine(Folder, "instalare.log");

        public static string FisierVelopack => Path.Combine(Folder, "instalare-velopack.log");

        public static event Action<string>? RandNou;

        public static void Scrie(string mesaj)
        {
            var rand = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {mesaj}";
            // The lock serializes appends and the size rotation across threads. After rotation
            // only one older file remains.
            lock (_blocare)
            {
                try
                {
                    Directory.CreateDirectory(Folder);
                    var info = new FileInfo(Fisier);
                    if (info.Exists && info.Length > 1024 * 1024)
                    {
                        File.Copy(Fisier, Fisier + ".old", overwrite: true);
                        File.Delete(Fisier);
                    }
                    File.AppendAllText(Fisier, rand + Environment.NewLine);
                }
                catch (Exception)
                {
                    /* niciodată să nu oprească operația din cauza jurnalului */
                }
            }
            // Raised outside the lock, even when the write failed. A throwing handler is ignored.
            try { RandNou?.Invoke(rand); } catch (Exception) { }
        }

        /// <summary>Ultimele rânduri dintr-un jurnal (pentru dialogul de eroare).</summary>
        public static string Coada(string fisier, int randuri)
        {
            try
            {
                // Shared read, write and delete access lets it read a log that another process
                // still has open.
                using var flux = new FileStream(fisier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var citeste = new StreamReader(flux);
                var linii = citeste.ReadToEnd().Replace("\r", "").Split('\n');
                // The extra -1 accounts for the empty element left after a trailing newline. A
                // file of 100 lines gives 101 elements, so with 25 requested it starts at 75 and
                // returns the last 25 lines once trimmed.
                var inceput = Math.Max(0, linii.Length - randuri - 1);
                return string.Join(Environment.NewLine, linii, inceput, linii.Length - inceput).Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
