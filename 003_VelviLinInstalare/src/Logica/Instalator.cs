/*
 * Drives installing, changing and removing the program. A real install checks temp-disk space,
 * extracts the embedded setup into a unique temp folder, downloads and runs a .NET runtime
 * installer if needed, and runs the Velopack setup silently into the chosen root. It then checks
 * the installed version and writes shortcuts, file associations and extra uninstall values.
 * Progress is one 0–100 scale split into stage ranges, fed by byte counts, by polling the target
 * folder's size, or by a time curve while an outside process runs. PoateAnula drops before
 * system-changing steps and comes back in finally; the demo flag replaces each system-changing
 * path with timed simulations.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using VelviLin.Core.Services;
using Microsoft.Win32;

namespace VelviLin.Instalare.Logica
{
    /// <summary>
    /// Motorul installerului: instalează, modifică sau dezinstalează VelviLin.
    ///
    /// Installerul extrage <c>VelviLin-Velopack-Setup.exe</c> din pachetul încorporat, instalează
    /// runtime-ul .NET dacă lipsește și rulează setup-ul Velopack silențios în folderul ales.
    /// Jurnalul e scris în <c>%LocalAppData%\VelviLin\logs\instalare.log</c> și
    /// <c>instalare-velopack.log</c>.
    ///
    /// Dezinstalarea rulează <b>updatorul instalat</b> (<c>Update.exe --uninstall --silent</c>).
    /// </summary>
    internal sealed class Instalator
    {
        /// <summary>
        /// Lowercase extensions without the dot. Configureaza keeps the user's choices in this
        /// order, and LinieComanda rejects any --asocieri value that is not listed here.
        /// </summary>
        public static readonly string[] TipuriOferite = { "cgxml", "dxf", "pdf" };

        private const string DescriereScurtatura = "VelviLin — software pentru cadastru sistematic";

        private readonly ManifestPachet _manifest;
        /// <summary>
        /// May be null, and InstaleazaAsync then fails before creating anything on disk.
        /// </summary>
        private readonly PachetIncorporat _pachet;
        /// <summary>
        /// When true, each of the three public operations runs a timed simulation instead of
        /// extracting, starting processes or writing the registry.
        /// </summary>
        private readonly bool _demo;

        /// <summary>Butonul „Anulează" e vizibil doar în etapele ce se pot întrerupe în siguranță.</summary>
        public bool PoateAnula { get; private set; } = true;

        public Instalator(ManifestPachet manifest, PachetIncorporat pachet, bool demo)
        {
            _manifest = manifest;
            _pachet = pachet;
            _demo = demo;
        }

        /// <summary>
        /// Raised only when PoateAnula actually changes, on whichever thread called SetPoateAnula.
        /// </summary>
        public event System.Action? PoateAnulaSchimbat;

        private void SetPoateAnula(bool valoare)
        {
            if (PoateAnula == valoare)
            {
                return;
            }
            PoateAnula = valoare;
            PoateAnulaSchimbat?.Invoke();
        }

        /// <summary>
        /// Instalează (sau reinstalează peste una coruptă). <paramref name="progres"/> e
        /// raportat de pe orice fir (<see cref="Progress{T}"/>).
        /// </summary>
        public async Task<RezultatOperatie> InstaleazaAsync(
            Operatie operatie,
            OptiuniInstalare optiuni,
            IProgress<Progres> progres,
            CancellationToken anulare)
        {
            if (_demo)
            {
                return await DemoInstalareAsync(optiuni, progres, anulare).ConfigureAwait(true);
            }

            var radacina = optiuni.Radacina;
            Jurnal.Scrie($"=== {operatie} VelviLin {_manifest.Versiune} în {radacina}");

            // Returns before the try, so there is no temp folder to clean up yet.
            if (_pachet == null)
            {
                return RezultatOperatie.Esec(
                    "Installerul nu conține programul VelviLin (fișier incomplet). Descarcă-l din nou de pe produs.example.",
                    null);
            }

            // A null runtime means there is no runtime step. Otherwise the step runs only when
            // EsteInstalat reports the runtime missing.
            var runtime = RuntimeDotNet.DinCerinta(_manifest.Runtime);
            var runtimelipsa = runtime != null && !runtime.EsteInstalat();

            // Stage bounds on the bar. With a missing runtime, preparation takes 0–10 and the
            // runtime 10–38. Otherwise preparation takes 0–18 and the runtime range is empty, so
            // copying always starts at runtimeSfarsit.
            var pregatireSfarsit = runtimelipsa ? 10d : 18d;
            var runtimeSfarsit = runtimelipsa ? 38d : pregatireSfarsit;
            // A fresh folder for each run, named with 8 hex digits of a GUID so that runs share no
            // files; it is removed in finally.
            var temporar = Path.Combine(Path.GetTempPath(), "VelviLin-Instalare-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var rezultat = new RezultatOperatie { Radacina = radacina };

            try
            {
                SetPoateAnula(true);
                progres.Report(new Progres(Etapa.Pregatire, 0, "Se verifică pachetul de instalare…"));

                // SpatiuLiber gives -1 when the drive can't be queried, and the check is then
                // skipped. Otherwise the temp drive must hold the package plus 20 MB, e.g. a 150
                // MB package needs 170 MB free.
                var liber = SpatiuLiber(Path.GetTempPath());
                if (liber >= 0 && liber < _pachet.Lungime + 20L * 1024 * 1024)
                {
                    return RezultatOperatie.Esec(
                        $"Nu e destul spațiu pe discul fișierelor temporare ({Path.GetPathRoot(Path.GetTempPath())}): pregătirea are nevoie de {Marimi.Text(_pachet.Lungime)}, liber e {Marimi.Text(liber)}.",
                        null);
                }

                var setup = Path.Combine(temporar, "VelviLin-Velopack-Setup.exe");
                // Runs on the thread pool. f is used as a fraction of the package: with f = 0.5
                // and pregatireSfarsit = 10, the bar reads 5. An InvalidDataException from here is
                // reported as a damaged package.
                await Task.Run(
                    () => _pachet.Extrage(
                        setup,
                        f => progres.Report(new Progres(Etapa.Pregatire, f * pregatireSfarsit, "Se verifică pachetul de instalare…", Marimi.Text((long)(f * _pachet.Lungime)) + " din " + Marimi.Text(_pachet.Lungime))),
                        anulare),
                    anulare).ConfigureAwait(true);
                Jurnal.Scrie("Pachetul a fost extras și verificat (SHA-256).");

                if (runtimelipsa)
                {
                    progres.Report(new Progres(Etapa.Runtime, pregatireSfarsit, $"Se descarcă {runtime!.Nume} de la Microsoft…"));
                    string script;
                    try
                    {
                        // The download gets 70% of the runtime range and the install the other
                        // 30%. With 10–38 the download spans 10–29.6, so 50 of 100 MB reads 19.8.
                        // With an unknown total (0) the bar stays at pregatireSfarsit and only the
                        // bytes are shown.
                        var interval = (runtimeSfarsit - pregatireSfarsit) * 0.7;
                        script = await runtime!.DescarcaAsync(
                            temporar,
                            (gata, total) => progres.Report(new Progres(
                                Etapa.Runtime,
                                pregatireSfarsit + (total > 0 ? interval * gata / total : 0),
                                $"Se descarcă {runtime!.Nume} de la Microsoft…",
                                total > 0 ? Marimi.Text(gata) + " din " + Marimi.Text(total) : Marimi.Text(gata))),
                            anulare).ConfigureAwait(true);
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrown so cancellation reaches the caller instead of becoming a
                        // download failure.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Jurnal.Scrie($"Descărcarea .NET a eșuat: {ex}");
                        return RezultatOperatie.Esec(
                            $"{runtime!.Nume} nu a putut fi descărcat: {Mesaj(ex)}. Verifică legătura la internet și încearcă din nou, sau instalează-l de pe dotnet.microsoft.com.",
                            null);
                    }
                    SetPoateAnula(false);
                    // Same 70% split, so the install part starts where the download ended: 29.6
                    // with the 10–38 ranges.
                    var interval2 = (runtimeSfarsit - pregatireSfarsit) * 0.7;
                    var runtimeStart = pregatireSfarsit + interval2;
                    progres.Report(new Progres(Etapa.Runtime, runtimeStart, $"Se instalează {runtime!.Nume}…", "Dacă Windows cere confirmarea administratorului, alege „Da”."));
                    // Started before Asteapta so the time curve moves the bar while it runs. Its
                    // result is read afterwards, and a non-null string is the failure text.
                    var instalare = RuntimeDotNet.InstaleazaAsync(script);
                    await Asteapta(
                        instalare,
                        runtimeStart,
                        runtimeSfarsit,
                        Etapa.Runtime,
                        $"Se instalează {runtime!.Nume}…",
                        "Dacă Windows cere confirmarea administratorului, alege „Da”.",
                        progres).ConfigureAwait(true);
                    var esecRuntime = await instalare.ConfigureAwait(true);
                    if (esecRuntime != null)
                    {
                        return RezultatOperatie.Esec($"{runtime!.Nume} nu s-a instalat. {esecRuntime}", null);
                    }
                    // Instalatorul Microsoft poate cere repornire.
                    if (!runtime!.EsteInstalat())
                    {
                        // A run that reported success while the runtime still isn't detected
                        // counts as a pending restart, not a failure.
                        rezultat.NecesitaRepornire = true;
                    }
                }

                // The last point where the token is checked. Nothing after it consults anulare,
                // and cancelling stays off until finally.
                anulare.ThrowIfCancellationRequested();
                SetPoateAnula(false);
                progres.Report(new Progres(Etapa.Program, runtimeSfarsit, "Se copiază fișierele programului…"));
                var eroareVelopack = await RuleazaVelopackAsync(setup, radacina, runtimeSfarsit, 95, progres).ConfigureAwait(true);
                if (eroareVelopack != null)
                {
                    return eroareVelopack;
                }

                // Success is judged here, not only by the exit code. The chosen folder must yield
                // an installation whose version compares equal to the manifest's, or the error
                // carries the last 25 Velopack log lines.
                var instalata = InstalareExistenta.DinFolder(radacina, _manifest.PachetId, null);
                if (instalata == null || Versiuni.Compara(instalata.Versiune, _manifest.Versiune) != 0)
                {
                    return RezultatOperatie.Esec(
                        "Programul nu s-a instalat complet: în folderul ales lipsesc fișiere.",
                        Jurnal.Coada(Jurnal.FisierVelopack, 25));
                }
                Jurnal.Scrie($"Velopack a instalat VelviLin {instalata.Versiune} în {instalata.Radacina}.");

                progres.Report(new Progres(Etapa.Configurare, 95, "Se creează scurtăturile și asocierile de fișiere…"));
                // Shortcut and association errors are logged inside and don't fail the install.
                Configureaza(instalata, optiuni, rezultat);
                // Writes only if the uninstall key for the package id already exists.
                ComplecteazaIntrareaDeDezinstalare();

                progres.Report(new Progres(Etapa.Configurare, 100, "Gata."));
                rezultat.Reusit = true;
                return rezultat;
            }
            catch (OperationCanceledException)
            {
                // The message says "before copying" because the token is no longer checked once
                // copying starts.
                Jurnal.Scrie("Instalarea a fost anulată de utilizator (înainte de copierea programului).");
                throw;
            }
            catch (InvalidDataException ex)
            {
                Jurnal.Scrie("Pachet deteriorat: " + ex.Message);
                return RezultatOperatie.Esec(ex.Message + " Descarcă din nou installerul de pe produs.example.", null);
            }
            catch (Exception ex)
            {
                Jurnal.Scrie($"Eroare neașteptată: {ex}");
                return RezultatOperatie.Esec("Instalarea s-a oprit: " + Mesaj(ex), null);
            }
            finally
            {
                // Runs on every path, including failure and cancellation, so cancelling is
                // re-enabled and the extracted and downloaded files are deleted.
                SetPoateAnula(true);
                StergeFolder(temporar);
            }
        }

        /// <summary>
        /// Velopack cu progres: se urmărește mărimea folderului destinație, raportată la
        /// <c>MarimePachet + MarimeAplicatie</c>.
        /// </summary>
        private async Task<RezultatOperatie?> RuleazaVelopackAsync(
            string setup, string radacina, double de, double pana, IProgress<Progres> progres)
        {
            // Velopack writes its own log beside the installer's, and Jurnal.Coada reads that file
            // later for error details.
            var argumente = "--silent --installto \"" + radacina + "\" --log \"" + Jurnal.FisierVelopack + "\"";
            Jurnal.Scrie("Velopack: " + setup + " " + argumente);

            Process? proces;
            try
            {
                Directory.CreateDirectory(Jurnal.Folder);
                proces = Process.Start(new ProcessStartInfo(setup, argumente)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(setup),
                });
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Covers a setup that can't be launched. It becomes a failure result instead of
                // reaching the caller's generic catch.
                Jurnal.Scrie($"Installerul Velopack nu a pornit: {ex}");
                return RezultatOperatie.Esec(
                    "Copierea programului nu a putut începe (" + ex.Message + "). Dacă un antivirus a blocat installerul, permite-l și încearcă din nou.",
                    null);
            }

            using (proces)
            {
                // The bytes expected on disk when done, at least 1 so the division can't be by
                // zero.
                var asteptat = Math.Max(1L, _manifest.MarimePachet + _manifest.MarimeAplicatie);
                while (!proces!.HasExited)
                {
                    // Polls the folder size every 300 ms. With 18–95 and half the expected bytes
                    // present, the bar reads 56.5. The fraction is capped at 0.99, so the bar
                    // stops at 94.23 until the process exits, and the detail never exceeds the
                    // total.
                    var facut = await Task.Run(() => MarimeFolder(radacina)).ConfigureAwait(false);
                    var fractie = Math.Min(0.99, (double)facut / asteptat);
                    progres.Report(new Progres(
                        Etapa.Program,
                        de + ((pana - de) * fractie),
                        "Se copiază fișierele programului…",
                        Marimi.Text(Math.Min(facut, asteptat)) + " din " + Marimi.Text(asteptat)));
                    await Task.Delay(300).ConfigureAwait(false);
                }
                proces.WaitForExit();
                Jurnal.Scrie($"Velopack s-a încheiat cu codul {proces.ExitCode}.");
                // Only a non-zero exit code fails here. The version check in InstaleazaAsync
                // catches an incomplete copy.
                if (proces.ExitCode != 0)
                {
                    return RezultatOperatie.Esec(
                        "Copierea programului s-a oprit cu o eroare.",
                        Jurnal.Coada(Jurnal.FisierVelopack, 25));
                }
            }

            progres.Report(new Progres(Etapa.Program, pana, "Fișierele programului sunt la locul lor."));
            return null;
        }

        /// <summary>
        /// Reapplies shortcut and association options to an existing installation without running
        /// Velopack. In demo mode it only waits 900 ms.
        /// </summary>
        public async Task<RezultatOperatie> ModificaAsync(
            InstalareExistenta instalata, OptiuniInstalare optiuni, IProgress<Progres> progres)
        {
            Jurnal.Scrie($"=== Modificare opțiuni pentru VelviLin {instalata.Versiune} din {instalata.Radacina}");
            var rezultat = new RezultatOperatie { Radacina = instalata.Radacina };
            progres.Report(new Progres(Etapa.Configurare, 20, "Se actualizează scurtăturile și asocierile de fișiere…"));

            try
            {
                if (_demo)
                {
                    await Task.Delay(900).ConfigureAwait(true);
                }
                else
                {
                    await Task.Run(() => Configureaza(instalata, optiuni, rezultat)).ConfigureAwait(true);
                }
                progres.Report(new Progres(Etapa.Configurare, 100, "Gata."));
                rezultat.Reusit = true;
            }
            catch (Exception ex)
            {
                Jurnal.Scrie($"Modificarea opțiunilor a eșuat: {ex}");
                return RezultatOperatie.Esec("Opțiunile nu s-au putut aplica: " + Mesaj(ex), null);
            }
            return rezultat;
        }

        /// <summary>
        /// Desktop shortcuts are searched only at the top level, Start menu shortcuts in subfolders
        /// too. Each helper logs its own errors, so one failure doesn't stop the rest.
        /// </summary>
        private static void Configureaza(InstalareExistenta instalata, OptiuniInstalare optiuni, RezultatOperatie rezultat)
        {
            var exe = instalata.ExeAplicatie;
            var radacina = instalata.Radacina;

            AplicaScurtatura(Scurtaturi.FolderDesktop, subfoldere: false, optiuni.ScurtaturaDesktop, radacina, exe, instalata.Aumid);
            AplicaScurtatura(Scurtaturi.FolderMeniuStart, subfoldere: true, optiuni.ScurtaturaMeniuStart, radacina, exe, instalata.Aumid);

            try
            {
                // Chosen types keep TipuriOferite's order: Implicite {pdf, dxf} gives [dxf, pdf].
                // All offered types are registered with these as defaults, and each unchosen one
                // (here cgxml) gets SetDefault false.
                var alese = TipuriOferite.Where(optiuni.Implicite.Contains).ToList();
                FileAssociationService.Register(exe, TipuriOferite, alese);
                foreach (var neales in TipuriOferite.Except(alese))
                {
                    FileAssociationService.SetDefault(neales, false);
                }

                // Chosen types for which IsChosenElsewhere is true are recorded in
                // AsocieriPastrateDeWindows and logged as kept by Windows.
                foreach (var tip in alese.Where(FileAssociationService.IsChosenElsewhere))
                {
                    rezultat.AsocieriPastrateDeWindows.Add(tip);
                }

                Jurnal.Scrie(
                    "Asocieri: se deschid cu VelviLin " +
                    (alese.Count > 0 ? string.Join(", ", alese.Select(e => "." + e)) : "niciun tip") +
                    (rezultat.AsocieriPastrateDeWindows.Count > 0 ? "; Windows păstrează alegerea utilizatorului pentru " + string.Join(", ", rezultat.AsocieriPastrateDeWindows.Select(e => "." + e)) : ""));
            }
            catch (Exception ex)
            {
                // Only logged: the shortcuts are already applied and the operation still counts as
                // successful.
                Jurnal.Scrie($"Asocierile de fișiere nu s-au putut scrie: {ex}");
            }
        }

        private static void AplicaScurtatura(string folder, bool subfoldere, bool doresc, string radacina, string exe, string aumid)
        {
            try
            {
                // When no shortcut is wanted, every one found for this root in the folder is
                // deleted.
                var gasite = Scurtaturi.Gaseste(folder, subfoldere, radacina);
                if (!doresc)
                {
                    Scurtaturi.Sterge(gasite);
                    return;
                }
                // Existing shortcuts are left as they are, so repeated runs add no duplicates. A
                // new shortcut goes at the folder's top level.
                if (gasite.Count == 0)
                {
                    var link = Path.Combine(folder, "VelviLin.lnk");
                    Scurtaturi.Creeaza(link, exe, aumid, DescriereScurtatura);
                    Jurnal.Scrie("Scurtătură creată: " + link);
                }
            }
            catch (Exception ex)
            {
                Jurnal.Scrie($"Scurtătura din {folder} nu s-a putut actualiza: {ex.Message}");
            }
        }

        private void ComplecteazaIntrareaDeDezinstalare()
        {
            try
            {
                // Opens the current user's uninstall entry for this package id for writing. A
                // missing entry is not an error.
                using var cheie = Registry.CurrentUser.OpenSubKey(
                    InstalareExistenta.CheieDezinstalare + _manifest.PachetId, writable: true);
                if (cheie == null)
                {
                    return;
                }
                cheie.SetValue("URLInfoAbout", "https://produs.example");
                cheie.SetValue("HelpLink", "https://produs.example/resurse/manual-utilizare");
                cheie.SetValue("URLUpdateInfo", "https://produs.example/resurse/changelog");
            }
            catch (Exception ex)
            {
                Jurnal.Scrie($"Intrarea de dezinstalare nu s-a putut completa: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs the uninstall command and waits up to 10 minutes, removes the file associations,
        /// then confirms removal through the registry entry and Update.exe.
        /// </summary>
        public async Task<RezultatOperatie> DezinstaleazaAsync(InstalareExistenta instalata, IProgress<Progres> progres)
        {
            Jurnal.Scrie($"=== Dezinstalare VelviLin {instalata.Versiune} din {instalata.Radacina}");
            progres.Report(new Progres(Etapa.Dezinstalare, 5, "Se dezinstalează VelviLin…"));

            if (_demo)
            {
                // 20 steps of 120 ms; 5 + 20 × 4.75 reaches exactly 100.
                for (int pas = 1; pas <= 20; pas++)
                {
                    await Task.Delay(120).ConfigureAwait(true);
                    progres.Report(new Progres(Etapa.Dezinstalare, 5 + (pas * 4.75), "Se dezinstalează VelviLin…"));
                }
                return new RezultatOperatie { Reusit = true, Radacina = instalata.Radacina };
            }

            var (fisier, argumente) = ComandaDezinstalare(instalata);
            Jurnal.Scrie($"Dezinstalare: {fisier} {argumente}");
            try
            {
                // Uses the temp folder as working directory so the process doesn't run from inside
                // the folder it removes.
                using var proces = Process.Start(new ProcessStartInfo(fisier, argumente)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetTempPath(),
                });
                // WaitForExit returns false on timeout. Meanwhile Asteapta moves the bar toward 5
                // + 85 × 0.95 = 85.75.
                var asteptare = Task.Run(() => proces!.WaitForExit((int)TimeSpan.FromMinutes(10).TotalMilliseconds));
                await Asteapta(asteptare, 5, 90, Etapa.Dezinstalare, "Se dezinstalează VelviLin…",
                    "Se șterg programul și scurtăturile.", progres).ConfigureAwait(true);
                // A timeout fails the result. The exit code is only logged, because success is
                // judged by the registry check below.
                if (!await asteptare.ConfigureAwait(true))
                {
                    return RezultatOperatie.Esec("Dezinstalarea durează neobișnuit de mult. Încearcă din nou după repornirea calculatorului.", null);
                }
                Jurnal.Scrie($"Dezinstalarea Velopack s-a încheiat cu codul {proces!.ExitCode}.");
            }
            catch (Exception ex)
            {
                Jurnal.Scrie($"Dezinstalarea nu a pornit: {ex}");
                return RezultatOperatie.Esec("Dezinstalarea nu a putut porni: " + Mesaj(ex), null);
            }

            // Runs after the uninstaller whatever its exit code.
            FileAssociationService.Unregister();
            bool mai_exista;
            using (var cheie = Registry.CurrentUser.OpenSubKey(
                InstalareExistenta.CheieDezinstalare + _manifest.PachetId))
            {
                // Removal counts as incomplete only when the entry still exists, points at this
                // root, and Update.exe is still on disk. The root match ignores trailing
                // backslashes and case.
                mai_exista = cheie != null
                    && string.Equals(
                        ((cheie.GetValue("InstallLocation") as string) ?? "").TrimEnd('\\'),
                        instalata.Radacina,
                        StringComparison.OrdinalIgnoreCase);
            }
            if (mai_exista && File.Exists(instalata.UpdateExe))
            {
                return RezultatOperatie.Esec("VelviLin nu s-a dezinstalat complet. Închide VelviLin, dacă e deschis, și încearcă din nou.", null);
            }

            progres.Report(new Progres(Etapa.Dezinstalare, 100, "VelviLin a fost dezinstalat."));
            return new RezultatOperatie { Reusit = true, Radacina = instalata.Radacina };
        }

        /// <summary>
        /// Comanda de dezinstalare: executabilul din <c>QuietUninstallString</c>, dacă există pe disc;
        /// altfel <b>Update.exe din folderul instalat</b> cu <c>--uninstall --silent</c>.
        /// </summary>
        internal static (string Fisier, string Argumente) ComandaDezinstalare(InstalareExistenta instalata)
        {
            // Used only when the command starts with a quoted path: "<dir>\Update.exe" --uninstall
            // --silent splits into that path plus the trimmed rest. sfarsit > 1 rejects an empty
            // quoted path. A missing closing quote, an unquoted command or a missing file falls
            // back to Update.exe in the install folder.
            var qus = (instalata.DezinstalareSilentioasa ?? "").Trim();
            if (qus.StartsWith("\"", StringComparison.Ordinal))
            {
                var sfarsit = qus.IndexOf('"', 1);
                if (sfarsit > 1)
                {
                    var fisier = qus.Substring(1, sfarsit - 1);
                    if (File.Exists(fisier))
                    {
                        return (fisier, qus.Substring(sfarsit + 1).Trim());
                    }
                }
            }
            return (instalata.UpdateExe, "--uninstall --silent");
        }

        /// <summary>Bara se mișcă cu timpul, frânată, spre 95 % din interval, cât timp operația rulează.</summary>
        private static async Task Asteapta(
            Task operatie, double de, double pana, Etapa etapa, string text, string detaliu, IProgress<Progres> progres)
        {
            // The bar follows 1 − e^(−t/40) toward 95% of the range. After 40 s it covers 63%, so
            // with 29.6–38 it reads about 34.6. It wakes every 300 ms or when the task ends, and
            // never observes the task's exception.
            var cronometru = Stopwatch.StartNew();
            while (!operatie.IsCompleted)
            {
                var fractie = 1 - Math.Exp(-cronometru.Elapsed.TotalSeconds / 40.0);
                progres.Report(new Progres(etapa, de + ((pana - de) * .95 * fractie), text, detaliu));
                await Task.WhenAny(operatie, Task.Delay(300)).ConfigureAwait(false);
            }
        }

        private static long MarimeFolder(string folder)
        {
            // A missing folder gives 0, and a file whose length can't be read is skipped. An
            // enumeration failure returns the sum so far.
            long suma = 0;
            try
            {
                if (!Directory.Exists(folder))
                {
                    return 0;
                }
                foreach (var fisier in new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    try { suma += fisier.Length; }
                    catch (Exception) { /* în curs de creare */ }
                }
            }
            catch (Exception) { /* folderul nu e vizibil încă */ }
            return suma;
        }

        private static long SpatiuLiber(string folder)
        {
            try
            {
                // Free space on the drive that holds the folder, or -1 if it can't be determined.
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))!).AvailableFreeSpace;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static void StergeFolder(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, recursive: true);
                }
            }
            catch (Exception ex)
            {
                Jurnal.Scrie($"Folderul temporar {folder} nu s-a putut șterge: {ex.Message}");
            }
        }

        /// <summary>
        /// Unwraps an AggregateException with a single inner exception, then the inner cause of an
        /// HttpRequestException. Trailing periods are trimmed because callers add their own ". ".
        /// </summary>
        private static string Mesaj(Exception ex)
        {
            if (ex is AggregateException ag && ag.InnerExceptions.Count == 1)
            {
                ex = ag.InnerExceptions[0];
            }
            if (ex is HttpRequestException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex.Message.TrimEnd('.');
        }

        // --- Modul demonstrativ (--demo) ---

        private async Task<RezultatOperatie> DemoInstalareAsync(
            OptiuniInstalare optiuni, IProgress<Progres> progres, CancellationToken anulare)
        {
            // Mirrors the real ranges. Preparation takes 0–18 in 21 steps of 60 ms and can be
            // cancelled; copying takes 18–95 with cancelling off; then the bar shows 96 and 100.
            SetPoateAnula(true);
            for (int pas = 0; pas <= 20; pas++)
            {
                anulare.ThrowIfCancellationRequested();
                progres.Report(new Progres(
                    Etapa.Pregatire,
                    pas * 0.9,
                    "Se verifică pachetul de instalare…",
                    Marimi.Text(_manifest.MarimeSetup * pas / 20) + " din " + Marimi.Text(_manifest.MarimeSetup)));
                await Task.Delay(60, anulare).ConfigureAwait(true);
            }
            SetPoateAnula(false);

            var total = Math.Max(1L, _manifest.MarimePachet + _manifest.MarimeAplicatie);
            for (int pas = 0; pas <= 60; pas++)
            {
                progres.Report(new Progres(
                    Etapa.Program,
                    18 + (pas * 77d / 60d),
                    "Se copiază fișierele programului…",
                    Marimi.Text(total * pas / 60) + " din " + Marimi.Text(total)));
                await Task.Delay(70).ConfigureAwait(true);
            }

            progres.Report(new Progres(Etapa.Configurare, 96, "Se creează scurtăturile și asocierile de fișiere…"));
            await Task.Delay(700).ConfigureAwait(true);
            progres.Report(new Progres(Etapa.Configurare, 100, "Gata."));
            SetPoateAnula(true);
            return new RezultatOperatie { Reusit = true, Radacina = optiuni.Radacina };
        }
    }
}
