/*
 * Runs as a console updater: it waits for running copies of the main executable to exit, downloads
 * a zip, extracts it into a destination folder, deletes the zip, writes a timestamp into a version
 * file, and then restarts the main executable. Main runs these steps in a fixed order. It returns
 * 1 at the first failure that blocks the update, pausing for a key press so the message stays on
 * screen. Download and extraction both report through DrawProgressBar, which keeps rewriting the
 * current console line. Log echoes each message to the console and appends it to a file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelviLinUpdater;

internal class Program
{
    /// <summary>
    /// Resolved against the executable's base directory rather than the working directory, so every
    /// run appends to the same file beside the updater.
    /// </summary>
    static string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update_log.txt");
    /// <summary>
    /// Bar width in characters; the count of filled cells is scaled from it.
    /// </summary>
    static int progressBarWidth = 50;

    static void Log(string message)
    {
        Console.WriteLine(message);
        // Each line gets a UTC timestamp prefix, and any failure to append is swallowed so logging
        // cannot abort the update.
        try { File.AppendAllText(logFile, $"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}"); } catch { }
    }

    static void DrawProgressBar(int progress, string status = "")
    {
        // Clamping keeps the filled and empty counts between 0 and the bar width, so neither
        // repeat count can go negative.
        progress = Math.Clamp(progress, 0, 100);
        // Example: progress 37 gives 0.37 * 50 = 18.5, truncated to 18 filled and 32 empty cells.
        int filled = (int)((progress / 100.0) * progressBarWidth);
        int empty = progressBarWidth - filled;

        // Returning to column 0 makes each call overwrite the previous bar on the same line;
        // callers finish with Console.WriteLine once the bar is complete.
        Console.CursorLeft = 0;
        Console.Write($"[");
        Console.ForegroundColor = ConsoleColor.Green;
        Console.Write(new string('█', filled));
        Console.ResetColor();
        Console.Write(new string('░', empty));
        // The width specifier right-aligns the percentage in three characters so it does not shift
        // as the value grows.
        Console.Write($"] {progress,3}%");

        if (!string.IsNullOrEmpty(status))
        {
            Console.Write($" - {status}");
        }

        // Padding to clear previous line
        Console.Write(new string(' ', Math.Max(0, Console.WindowWidth - Console.CursorLeft - 1)));
    }

    /// <summary>
    /// Blanks the current console line and puts the cursor back at its start.
    /// </summary>
    static void ClearProgressLine()
    {
        Console.CursorLeft = 0;
        Console.Write(new string(' ', Console.WindowWidth - 1));
        Console.CursorLeft = 0;
    }

    /// <summary>
    /// Follows at most five redirects, allows ten minutes per request, and asks for binary content
    /// with any type as fallback; each download creates and disposes its own client.
    /// </summary>
    static HttpClient CreateSafeHttpClient()
    {
        var handler = new HttpClientHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 5
        };

        var client = new HttpClient(handler)
        {
            Timeout = TimeSpan.FromMinutes(10)
        };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("VelviLinUpdater/1.0 (Windows; .NET)");
        client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/octet-stream"));
        client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("*/*"));
        return client;
    }

    static async Task DownloadFileWithProgressAsync(string url, string destination)
    {
        using (var client = CreateSafeHttpClient())
        using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
        {
            // A non-success status throws here, before the temp file exists, so the caller's
            // handler reports it and nothing is left on disk.
            response.EnsureSuccessStatusCode();

            // A missing Content-Length becomes -1, which turns off percentage reporting below.
            var totalBytes = response.Content.Headers.ContentLength ?? -1L;
            var canReportProgress = totalBytes > 0;

            // Data is written to destination plus ".tmp" and renamed only after the stream ends,
            // so a partial download never sits at the destination path.
            var tempFile = destination + ".tmp";
            
            try
            {
                using (var contentStream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    var buffer = new byte[8192];
                    long totalRead = 0;
                    int bytesRead;
                    int lastProgress = -1;

                    while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        totalRead += bytesRead;

                        if (canReportProgress)
                        {
                            // Multiplying before dividing keeps integer precision: 3145728 bytes
                            // of 12582912 gives 314572800 / 12582912 = 25.
                            var progress = (int)((totalRead * 100) / totalBytes);
                            // Redraws only when the whole percentage changes, so a large file
                            // triggers at most about a hundred redraws.
                            if (progress != lastProgress)
                            {
                                lastProgress = progress;
                                var mbRead = totalRead / 1024.0 / 1024.0;
                                var mbTotal = totalBytes / 1024.0 / 1024.0;
                                var status = $"{mbRead:F2} MB / {mbTotal:F2} MB";
                                DrawProgressBar(progress, status);
                            }
                        }
                        else
                        {
                            var mbRead = totalRead / 1024.0 / 1024.0;
                            var status = $"{mbRead:F2} MB descarcate";
                            // With no known length, the bar stays at half and only the byte count
                            // changes, redrawn after every chunk.
                            DrawProgressBar(50, status);
                        }
                    }

                    DrawProgressBar(100, "Descarcare completa");
                    Console.WriteLine();
                }
            }
            catch
            {
                // On any read or write failure, the partial temp file is removed, errors from that
                // removal are ignored, and the original exception is rethrown.
                if (File.Exists(tempFile))
                {
                    try { File.Delete(tempFile); } catch { }
                }
                throw;
            }

            // Rename temp to final destination
            if (File.Exists(destination)) File.Delete(destination);
            // The delete just above is needed because this File.Move overload throws when the
            // target already exists.
            File.Move(tempFile, destination);
        }
    }

    static void ExtractWithProgress(string zipPath, string extractPath)
    {
        using (var archive = ZipFile.OpenRead(zipPath))
        {
            var entryCount = archive.Entries.Count;
            var extracted = 0;

            foreach (var entry in archive.Entries)
            {
                extracted++;
                // Progress counts entries, not bytes. For example, the 3rd of 8 entries gives 300
                // / 8 = 37.5, shown as 37. An empty archive never enters the loop, so there is no
                // division by zero.
                var progress = (int)((extracted * 100.0) / entryCount);
                // Names longer than 30 characters are cut to 30 and followed by "...".
                DrawProgressBar(progress, $"{(entry.Name.Length > 30 ? entry.Name.Substring(0, 30) + "..." : entry.Name)}");

                // GetFullPath resolves any ".." segments in the entry path, so the result can be
                // compared against the extraction root.
                var destinationPath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));

                // Entries whose resolved path is not under the extraction root are skipped, though
                // they still count toward progress. The appended separator stops a sibling folder
                // that shares the root's prefix from matching, and the comparison ignores case.
                if (!destinationPath.StartsWith(Path.TrimEndingDirectorySeparator(Path.GetFullPath(extractPath)) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    continue;

                // An empty Name marks a directory entry, so only the folder is created.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(destinationPath);
                    continue;
                }

                // Parent folders are created first, and existing files are overwritten.
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
                entry.ExtractToFile(destinationPath, overwrite: true);
            }

            DrawProgressBar(100, "Extragere completa");
            Console.WriteLine();
        }
    }

    static async Task<int> Main(string[] args)
    {
        try
        {
            Console.Title = "VelviLin Updater";
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("╔══════════════════════════════════════════════════════════════╗");
            Console.WriteLine("║                    VelviLin Updater v1.0                        ║");
            Console.WriteLine("╚══════════════════════════════════════════════════════════════╝");
            Console.ResetColor();
            Console.WriteLine();

            // Needs four arguments in order: zip path, destination folder, version file, date
            // string. Any extra arguments are ignored.
            if (args.Length < 4)
            {
                Log("Utilizare: VelviLinUpdater.exe <cale_zip> <cale_destinatie> <cale_version.txt> <data_update>");
                Console.ReadKey();
                return 1;
            }

            // The download address comes from an environment variable, with a built-in fallback.
            // The first argument is where the download is saved, not a source file.
            string updateUrl = Environment.GetEnvironmentVariable("VELVILIN_UPDATE_URL") ?? "https://update.example/VelviLin.zip";
            string zipPath = args[0];
            string extractPath = args[1];
            string versionFile = args[2];
            string remoteDateStr = args[3];
            // The main executable is expected directly inside the destination folder, and its name
            // without extension is also used to find running processes.
            string mainAppPath = Path.Combine(extractPath, "VelviLin.exe");

            Log("Start update...");

            // Așteaptă ca aplicația să se închidă
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("► Verificare procese active...");
            Console.ResetColor();
            
            bool inchise = true;
            // Waits up to five seconds per matching process, and any that has not exited clears
            // the flag. If waiting throws, the error is logged but the flag is left unchanged.
            foreach (var proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(mainAppPath)))
            {
                try
                {
                    Log($"  Astept inchiderea procesului {proc.ProcessName}...");
                    inchise &= proc.WaitForExit(5000);
                }
                catch (Exception ex)
                {
                    Log($"  Eroare la asteptarea procesului: {ex.Message}");
                }
            }
            if (!inchise)
            {
                Log("Aplicatia VelviLin ruleaza inca; actualizarea nu poate continua.");
                Console.ReadKey();
                return 1;
            }

            // Download
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("► Se descarca actualizarea...");
            Console.ResetColor();
            
            try
            {
                // Overwrites whatever already exists at the zip path.
                await DownloadFileWithProgressAsync(updateUrl, zipPath);
            }
            catch (Exception ex)
            {
                Log($"Eroare la descarcare: {ex.Message}");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine($"✗ Eroare la descarcare: {ex.Message}");
                Console.ResetColor();
                Console.ReadKey();
                return 1;
            }

            // Re-checks the file after the rename before extraction is attempted.
            if (!File.Exists(zipPath))
            {
                Log($"Fisierul zip nu exista: {zipPath}");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("✗ Fisierul zip nu exista!");
                Console.ResetColor();
                Console.ReadKey();
                return 1;
            }

            // Extragere
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("► Se extrag fisierele...");
            Console.ResetColor();
            
            try
            {
                // A failure partway through leaves the entries already extracted in place.
                ExtractWithProgress(zipPath, extractPath);
                Log("Actualizare finalizata cu succes!");
            }
            catch (Exception ex)
            {
                Log($"Eroare la extragerea zip-ului: {ex.Message}");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine($"✗ Eroare la extragere: {ex.Message}");
                Console.ResetColor();
                Console.ReadKey();
                return 1;
            }

            try
            {
                // Failing to delete the zip is only logged, and the update carries on.
                File.Delete(zipPath);
                Log("Fisierul zip a fost sters.");
            }
            catch (Exception ex)
            {
                Log($"Nu s-a putut sterge zip-ul: {ex.Message}");
            }

            // Actualizează version.txt cu data primită de la utilitar
            if (!DateTime.TryParse(remoteDateStr, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime utcTime))
            {
                Log($"Data remote nu este valida: {remoteDateStr}");
                // AdjustToUniversal converts the parsed time to UTC. An unparsable date is logged
                // and replaced with the current UTC time.
                utcTime = DateTime.UtcNow;
            }
            
            try
            {
                // The "o" round-trip format writes an ISO 8601 timestamp. A failed write is only
                // logged.
                File.WriteAllText(versionFile, utcTime.ToString("o"));
                Log("Fisierul version.txt a fost actualizat.");
            }
            catch (Exception ex)
            {
                Log($"Nu s-a putut actualiza version.txt: {ex.Message}");
            }

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("╔══════════════════════════════════════════════════════════════╗");
            Console.WriteLine("║              ✓ Actualizare finalizata cu succes!             ║");
            Console.WriteLine("╚══════════════════════════════════════════════════════════════╝");
            Console.ResetColor();

            // Repornește aplicația principală
            if (File.Exists(mainAppPath))
            {
                Console.WriteLine();
                Console.ForegroundColor = ConsoleColor.Cyan;
                Console.WriteLine("► Se reporneste aplicatia VelviLin...");
                Console.ResetColor();
                
                try
                {
                    // Shell execution starts the app as its own process, and the updater does not
                    // wait for it.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = mainAppPath,
                        UseShellExecute = true
                    });
                    Log("Aplicatia VelviLin a fost repornita.");
                }
                catch (Exception ex)
                {
                    Log($"Nu s-a putut reporni VelviLin.exe: {ex.Message}");
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine($"✗ Nu s-a putut reporni VelviLin.exe: {ex.Message}");
                    Console.ResetColor();
                }
            }
            else
            {
                // A missing executable is reported, but the run still ends with code 0.
                Log("Aplicatia VelviLin.exe nu a fost gasita pentru repornire!");
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine($"⚠ Aplicatia VelviLin.exe nu a fost gasita pentru repornire!");
                Console.ResetColor();
            }

            // Returns 0 even if deleting the zip, writing the version file or restarting the app
            // failed.
            Log("Update finalizat.");
            return 0;
        }
        catch (Exception ex)
        {
            // Catches anything the inner handlers do not cover, such as console errors, and
            // returns 1 after a key press.
            Log($"Eroare la update: {ex.Message}");
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"✗ Eroare neasteptata: {ex.Message}");
            Console.ResetColor();
            Console.ReadKey();
            return 1;
        }
    }
}
