using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Velopack;

namespace VelviLin
{
    /// <summary>
    /// Asistent de actualizare bazat pe Velopack: verifica feed-ul de la
    /// <see cref="FeedUrl"/>, descarca versiunea noua si o aplica prin repornire.
    /// </summary>
    public sealed class UpdateService
    {
        /// <summary>Canal de distributie Velopack; setarea VELVILIN_UPDATE_FEED il poate inlocui.</summary>
        public static readonly string FeedUrl =
            Environment.GetEnvironmentVariable("VELVILIN_UPDATE_FEED") ?? "https://updates.example/releases";

        /// <summary>Setup-ul pentru instalarea de la zero, in acelasi canal.</summary>
        public static readonly string SetupUrl = FeedUrl + "/VelviLin-Setup.exe";

        /// <summary>
        /// Timpul maxim de asteptare a raspunsului la verificare; dupa el verificarea
        /// e tratata ca eroare de retea.
        /// </summary>
        private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(8);

        public enum Outcome
        {
            UpToDate,       // checked OK; no update
            Restarting,     // an update was staged/downloaded; app is about to restart into it
            Skipped,        // user clicked Continuă; download cancelled
            Failed,         // network/feed error, or the running install isn't Velopack-managed
            NotInstalled    // rulat ca release neinstalat (dev/publish); nimic de actualizat
        }

        /// <summary>
        /// Verifica daca exista o actualizare si, daca exista, o descarca
        /// (<paramref name="report"/> primeste textul si progresul 0..100) si reporneste
        /// aplicatia in noua versiune (<see cref="Outcome.Restarting"/>).
        /// <para>
        /// <paramref name="allowSkip"/> primeste <c>true</c> cat timp descarcarea poate fi
        /// anulata prin <paramref name="skip"/> si <c>false</c> dupa aceea.
        /// Dupa <see cref="Outcome.Restarting"/> apelantul trebuie sa iasa rapid.
        /// </para>
        /// </summary>
        public async Task<Outcome> CheckAndApplyAsync(
            Action<string, int> report,
            Action<bool> allowSkip,
            CancellationToken skip)
        {
            // Construction sits in its own try, so an init failure is logged separately from a
            // check or download failure.
            UpdateManager mgr;
            try
            {
                mgr = new UpdateManager(FeedUrl);
                if (!mgr.IsInstalled) return Outcome.NotInstalled;
            }
            catch (Exception ex)
            {
                Log($"Init Velopack eșuat: {ex.GetType().Name}: {ex.Message}");
                return Outcome.Failed;
            }

            try
            {
                // Un update deja estagiat de o rulare precedenta se aplica imediat.
                if (mgr.UpdatePendingRestart is { } staged)
                {
                    // A staged update is applied without checking the feed, and skipping is never
                    // offered on this path.
                    Log($"Update deja estagiat, repornire in v{staged.Version}");
                    report($"Se instalează v{staged.Version}…", 100);
                    mgr.ApplyUpdatesAndRestart(staged);
                    return Outcome.Restarting;
                }

                // Verificarea e plafonata la CheckTimeout; depasirea e tratata ca eroare de retea.
                var checkTask = mgr.CheckForUpdatesAsync();
                var done = await Task.WhenAny(checkTask, Task.Delay(CheckTimeout));
                // On timeout the check is abandoned, not cancelled, and may keep running in the
                // background.
                if (done != checkTask)
                {
                    Log($"Check timeout (no reply in {CheckTimeout.TotalSeconds:F0}s) — suspend.");
                    // Exceptia task-ului abandonat e observata, ca sa nu ramana neobservata.
                    _ = checkTask.ContinueWith(t => t.Exception,
                        TaskScheduler.Default);
                    return Outcome.Failed;
                }

                var info = await checkTask;
                // A null result means the feed has nothing newer than the running version.
                if (info is null) return Outcome.UpToDate;

                var target = info.TargetFullRelease;
                Log($"Update găsit: v{mgr.CurrentVersion} → v{target.Version}");

                // De aici descarcarea poate fi anulata cu butonul "Continuă".
                allowSkip(true);

                report($"Se descarcă v{target.Version}…", 0);
                await mgr.DownloadUpdatesAsync(info,
                    percent => report(
                        $"Se descarcă v{target.Version}… {percent}%",
                        percent),
                    skip);

                // From here on the update is applied and can no longer be cancelled, so skipping
                // is disabled before the final report and the restart.
                allowSkip(false);
                report($"Se instalează v{target.Version}.", 100);
                Log($"Download complet; repornire in v{target.Version}.");

                mgr.ApplyUpdatesAndRestart(target);
                return Outcome.Restarting;
            }
            catch (OperationCanceledException) when (skip.IsCancellationRequested)
            {
                Log("UpdateService executie anulata de user (Continuă) — pornim fara alerta.");
                return Outcome.Skipped;
            }
            catch (Exception ex)
            {
                Log($"Verificarea actualizării a eșuat: {ex.GetType().Name}: {ex.Message}");
                return Outcome.Failed;
            }
            finally
            {
                // Runs on every exit path, so the skip button is disabled again after a failure,
                // cancellation or early return, not only after a finished download.
                allowSkip(false);
            }
        }

        /// <summary>
        /// Adevarat cand aplicatia nu e gestionata de Velopack, dar in dosarul de
        /// instalare se afla VelviLin.exe sau Update.exe.
        /// </summary>
        public static bool IsLegacyArchiveInstall()
        {
            try
            {
                // Any Velopack error is ignored here, so the decision falls back to the file
                // checks.
                if (new UpdateManager(FeedUrl).IsInstalled) return false;
            }
            catch { }
            return File.Exists(Path.Combine(AppPaths.InstallDir, "VelviLin.exe"))
                   || File.Exists(Path.Combine(AppPaths.InstallDir, "Update.exe"));
        }

        /// <summary>
        /// Descarca setup-ul de la <see cref="SetupUrl"/> in dosarul temporar, raportand
        /// progresul, apoi il porneste. Intoarce false la anulare sau eroare.
        /// </summary>
        public static async Task<bool> DownloadAndRunSetupAsync(
            Action<string, int> report,
            System.Threading.CancellationToken cancel)
        {
            try
            {
                // A fixed name, so each run overwrites the setup left by an earlier run.
                var temp = Path.Combine(Path.GetTempPath(), "VelviLin-Setup.exe");
                using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(30) };
                // ResponseHeadersRead returns once the headers arrive, so the body can be read in
                // blocks while progress is reported.
                using var resp = await http.GetAsync(
                    SetupUrl, HttpCompletionOption.ResponseHeadersRead, cancel);
                resp.EnsureSuccessStatusCode();

                var total = resp.Content.Headers.ContentLength ?? 0L;
                await using var src = await resp.Content.ReadAsStreamAsync(cancel);
                await using var dst = new FileStream(temp, FileMode.Create,
                    FileAccess.Write, FileShare.None, 81920, useAsync: true);

                var buf = new byte[81920];
                long done = 0;
                int last = -1;
                int read;
                while ((read = await src.ReadAsync(buf, cancel)) > 0)
                {
                    await dst.WriteAsync(buf.AsMemory(0, read), cancel);
                    done += read;
                    // If the server sends no length, progress stays at 0 until the end. With a
                    // length of 50,000,000 bytes, 12,500,000 bytes read gives 25.
                    int pct = total > 0 ? (int)(done * 100 / total) : 0;
                    // Reports only when the whole percent changes, so there are at most about 101
                    // reports rather than one per 80 KB block.
                    if (pct != last)
                    {
                        last = pct;
                        report($"Se descarcă VelviLin-Setup… {pct}%", pct);
                    }
                }
                // The file is closed explicitly so the data is flushed and the lock released
                // before the installer is opened. The later disposal by the using declaration then
                // has nothing left to do.
                await dst.DisposeAsync();
                Log("Setup downloadat; pornim installer-ul.");
                Process.Start(new ProcessStartInfo(temp) { UseShellExecute = true });
                return true;
            }
            catch (OperationCanceledException)
            {
                Log("Setup-download anulat de user.");
                return false;
            }
            catch (Exception ex)
            {
                Log($"Download setup eșuat: {ex.GetType().Name}: {ex.Message}");
                return false;
            }
        }

        private static void Log(string msg) => AppPaths.Log("Update", msg);

        public static string? InstalledVersion
        {
            get
            {
                try
                {
                    var v = new UpdateManager(FeedUrl).CurrentVersion;
                    return v?.ToString();
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// Versiunea afisata: cea instalata prin Velopack; altfel InformationalVersion
        /// fara partea de dupa '+'; altfel versiunea assembly-ului (major.minor.patch).
        /// </summary>
        public static string DisplayVersion
        {
            get
            {
                var live = InstalledVersion;
                // A null or empty value falls through to the assembly version.
                if (live is { Length: > 0 }) return live;

                var asm = typeof(UpdateService).Assembly;
                // InformationalVersion poate avea forma "1.4.10.0+<commitHash>"; luam textul pana la '+'.
                var info = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrWhiteSpace(info))
                {
                    return info.Split('+')[0];
                }
                var fallback = asm.GetName().Version;
                return fallback?.ToString(3) ?? "0.0.0";
            }
        }
    }
}
