using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using VelviLin.Core.Services;
using Microsoft.Win32;

namespace VelviLin;

/// <summary>
/// Imports the settings and data files an old install kept beside its exe
/// into per-user data. Files are COPIED, never moved: the old folder stays
/// untouched.
///
/// Two entry points:
///   - <see cref="RunAtStartup"/> imports once from every legacy folder found
///     through registered file associations, registry entries and shortcuts.
///   - <see cref="ImportFromMenu"/> imports one folder the user picked.
///
/// Without "replace existing", a file that already differs here is kept and
/// reported as a conflict; with it, the file here is backed up before being
/// overwritten.
/// </summary>
public static class LegacyInstallImport
{
    /// <summary>
    /// What the first automatic import of this run that copied or failed
    /// something did, for the status-bar message. Null when there is nothing
    /// to report.
    /// </summary>
    public static Report? LastAutomatic { get; private set; }

    private static string JournalPath => Path.Combine(AppPaths.UserDir, "legacy-import.json");

    private static void Log(string message) => AppPaths.Log("LegacyImport", message);

    /// <summary>
    /// Runs at startup: imports from every legacy folder not yet recorded in
    /// the journal. Shortcuts are only scanned until the journal has been
    /// checked once.
    /// </summary>
    public static void RunAtStartup()
    {
        try
        {
            var journal = Journal.Load(JournalPath);

            foreach (var folder in FindLegacyInstalls(
                         includeShortcuts: !journal.Checked))
            {
                // Matched ignoring case, the same way the candidate list is made distinct.
                if (journal.Imported.Contains(folder, StringComparer.OrdinalIgnoreCase))
                    continue;

                var report = Import(folder, AppPaths.InstallDir, AppPaths.UserDir,
                    replaceExisting: false);

                // Only a folder we actually copied out of is done with — one
                // locked at startup stays eligible for a later run.
                if (report.Failed.Count == 0)
                    journal.Imported.Add(folder);

                Log($"Automatic import from {folder}: {report.Copied.Count} copied, " +
                    $"{report.Conflicts.Count} kept as is, {report.Failed.Count} failed.");

                if (report.Copied.Count > 0 || report.Failed.Count > 0)
                    LastAutomatic ??= report;
                // Re-pointing is tried for every candidate folder, including ones with failures,
                // and it decides for itself whether to act.
                RepointAssociations(folder);
            }

            // Checked is set even when no folder was found, which ends shortcut scanning for later
            // starts.
            journal.Checked = true;
            journal.Save(JournalPath);
        }
        catch (Exception ex)
        {
            // Never block startup over an optional migration.
            Log("Automatic import failed: " + ex.GetType().Name + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Imports every known file from <paramref name="folder"/>, either
    /// overwriting what's here (true) or keeping anything that would be
    /// overwritten (false).
    /// </summary>
    public static Report ImportFromMenu(string folder, bool replaceExisting)
    {
        // The folder is made full and without a trailing separator, so it matches the normalized
        // entries that the automatic run writes to the journal.
        folder = Normalize(folder);
        var report = Import(folder, AppPaths.InstallDir, AppPaths.UserDir, replaceExisting);
        Log($"Manual import from {folder} (replace existing: {replaceExisting}): " +
            $"{report.Copied.Count} copied, {report.Conflicts.Count} kept, " +
            $"{report.Failed.Count} failed.");

        // Recorded so an automatic run later does not import this folder
        // again — the user already decided.
        try
        {
            var journal = Journal.Load(JournalPath);
            if (!journal.Imported.Contains(folder, StringComparer.OrdinalIgnoreCase))
                journal.Imported.Add(folder);
            // A manual import also counts as the first check, so later starts skip the shortcut
            // scan.
            journal.Checked = true;
            journal.Save(JournalPath);
        }
        catch (Exception ex)
        {
            Log("Journal not updated after manual import: " + ex.Message);
        }

        RepointAssociations(folder);

        return report;
    }

    /// <summary>
    /// Does <paramref name="folder"/> look like a GEO-CAD data folder? Used to
    /// reject a wrong pick in the menu instead of silently finding nothing.
    /// </summary>
    public static bool LooksLikeVelviLinFolder(string folder)
    {
        if (File.Exists(Path.Combine(folder, "UserConfiguration.xml"))) return true;
        return KnownUserFiles.Any(f => File.Exists(Path.Combine(folder, f.RelativePath)));
    }

    internal static Report Import(string source, string baseDir, string destBase,
        bool replaceExisting)
    {
        var report = new Report(source);

        // Known user files, each copied to its place under per-user data.
        var backupDir = Path.Combine(destBase, "import-backup",
            DateTime.Now.ToString("yyyyMMdd-HHmmss"));
        foreach (var (localPath, relativePath, fileName) in KnownUserFiles)
        {
            var source2 = Path.Combine(source, relativePath);
            if (File.Exists(source2))
                Copy(source2, Path.Combine(destBase, localPath), destBase,
                    fileName, report, replaceExisting, backupDir);
        }

        // Everything else under Data/, minus the known files handled above,
        // the files the install ships itself and the retired directories.
        var dataPath = Path.Combine(source, "Data");

        if (Directory.Exists(dataPath))
        {
            // Turns the known entries under Data into paths relative to Data, e.g. "Data\RadLib"
            // becomes "RadLib", so the general copy below does not handle them a second time.
            var knownRelative = KnownUserFiles
                .Where(f => f.RelativePath.StartsWith("Data" + Path.DirectorySeparatorChar,
                    StringComparison.OrdinalIgnoreCase))
                .Select(f => f.RelativePath["Data".Length..].TrimStart(Path.DirectorySeparatorChar))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Importing from the install folder itself takes its Data/ whole;
            // from anywhere else, files the install already has are left alone.
            var importingOwnInstall = Same(baseDir, source);

            IReadOnlyList<string> dataFiles;
            try
            {
                // Listed in full up front, so an error while enumerating fails the whole Data
                // folder before any file of it is copied.
                dataFiles = Directory.EnumerateFiles(dataPath, "*", SearchOption.AllDirectories).ToList();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Recorded as a failure, so an automatic run leaves the folder out of the journal
                // and tries it again next start.
                report.Add(report.Failed, "Data");
                dataFiles = Array.Empty<string>();
            }

            foreach (var file in dataFiles)
            {
                var relative = Path.GetRelativePath(dataPath, file);
                if (knownRelative.Contains(relative))
                    continue;
                // Matched on the path relative to Data, so only "Data\001-GOLD 1.jpg" is skipped;
                // a file of that name in a subfolder is still imported.
                if (ShippedDataFiles.Contains(relative, StringComparer.OrdinalIgnoreCase))
                    continue;

                // From a foreign folder, a file the running install already ships in its own Data
                // is left out, so an older copy never shadows it in per-user data.
                if (!importingOwnInstall && File.Exists(Path.Combine(baseDir, "Data", relative)))
                    continue;

                // Retired directories are never pulled back.
                var firstSegment = relative.Split(Path.DirectorySeparatorChar)[0];
                // A file lying directly in Data whose name equals a retired directory name is
                // still imported; only files inside such a directory are skipped.
                if (relative.Contains(Path.DirectorySeparatorChar)
                    && ObsoleteDataDirs.Contains(firstSegment, StringComparer.OrdinalIgnoreCase))
                    continue;

                // The report name is the top-level entry under Data, so every file in one
                // subfolder reports as one name, e.g. "Data\Symbols"; a file directly in Data
                // reports under its own name.
                Copy(file, Path.Combine(destBase, "Data", relative), destBase,
                    Path.Combine("Data", firstSegment), report, replaceExisting, backupDir);
            }
        }

        return report;
    }

    private static void Copy(string source, string dest, string destBase, string reportName,
        Report report, bool replaceExisting, string backupDir)
    {
        try
        {
            if (File.Exists(dest))
            {
                if (FilesMatch(source, dest))
                    return; // already identical, nothing to do

                // An empty or seed-only file here has nothing to lose, so it is overwritten even
                // without "replace existing", and it is still backed up first.
                if (!replaceExisting && !IsEmpty(dest))
                {
                    report.Add(report.Conflicts, reportName);
                    return;
                }

                // The file about to be overwritten is saved under the backup
                // folder, mirroring its path relative to the per-user data.
                var overwriteBackup = Path.Combine(backupDir,
                    Path.GetRelativePath(destBase, dest));
                Directory.CreateDirectory(Path.GetDirectoryName(overwriteBackup)!);
                File.Copy(dest, overwriteBackup, overwrite: true);
                report.BackupDir = backupDir;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            // Temp-then-move so a failed copy never leaves a half-written file
            // in our own directories for the next read to choke on.
            var temp = dest + ".tmp";
            // The temp name sits beside the destination, so the move stays on one volume; a
            // leftover ".tmp" from a failed earlier run is simply overwritten.
            File.Copy(source, temp, overwrite: true);
            // Carries over the source's timestamp so the copy keeps the age of the original data
            // rather than the time of import.
            File.SetLastWriteTimeUtc(temp, File.GetLastWriteTimeUtc(source));
            File.Move(temp, dest, overwrite: true);
            // A failure anywhere above, including in the backup, leaves the destination as it was
            // and reports the name as failed.
            report.Add(report.Copied, reportName);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log($"Could not copy {source}: {ex.Message}");
            report.Add(report.Failed, reportName);
        }
    }

    /// <summary>
    /// True for a file with nothing to lose: empty, a known empty seed, or
    /// small XML whose root has no elements and no text.
    /// </summary>
    internal static bool IsEmpty(string file)
    {
        var info = new FileInfo(file);
        if (info.Length == 0)
            return true;
        // Files over 4 KB are never read, and are treated as having content.
        if (info.Length > 4096)
            return false;

        // The byte-order mark is removed after trimming, so a file of only a BOM and whitespace
        // may keep trailing whitespace; the XML check below still handles that.
        var content = File.ReadAllText(file).Trim().TrimStart('\uFEFF');
        if (content == string.Empty || content == "<TemplateList/>" || content == "<ScriptList/>")
            return true;
        if (!content.StartsWith('<'))
            return false;

        try
        {
            var root = System.Xml.Linq.XDocument.Parse(content).Root;
            // A root with attributes but no children and no text still counts as empty.
            return root is { HasElements: false } && string.IsNullOrWhiteSpace(root.Value);
        }
        catch (System.Xml.XmlException)
        {
            return false;
        }
    }

    private static bool FilesMatch(string firstFile, string secondFile)
    {
        var first = new FileInfo(firstFile);
        var second = new FileInfo(secondFile);
        // Equal length is needed before comparing bytes; a different length means different
        // content without reading either file.
        if (first.Length != second.Length)
            return false;

        using var a = first.OpenRead();
        using var b = second.OpenRead();
        var bufferA = new byte[81920];
        var bufferB = new byte[81920];
        int read;
        while ((read = a.Read(bufferA, 0, bufferA.Length)) > 0)
        {
            // ReadExactly throws if the second file turns out shorter than its reported length,
            // for example when it changes mid-read; Copy catches that as an IOException and
            // reports a failure.
            b.ReadExactly(bufferB, 0, read);
            if (!bufferA.AsSpan(0, read).SequenceEqual(bufferB.AsSpan(0, read)))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Legacy install folders: the running install folder, the folders of the
    /// exes registered for file associations, the exes listed in the
    /// registry and — only when <paramref name="includeShortcuts"/> is set —
    /// the targets of Start-Menu/desktop shortcuts.
    /// </summary>
    public static List<string> FindLegacyInstalls(bool includeShortcuts)
    {
        // The running install folder is always a candidate; LooksLegacy rejects it when it carries
        // VelviLin.version.
        var candidates = new List<string> { AppPaths.InstallDir };
        candidates.AddRange(FileAssociationService.RegisteredExePaths()
            .Select(Path.GetDirectoryName)!);
        candidates.AddRange(ShellShortcutExeTargets().Select(Path.GetDirectoryName)!);

        if (includeShortcuts)
            candidates.AddRange(ScanStartMenuAndDesktop().Select(Path.GetDirectoryName)!);

        return candidates
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(Normalize)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(LooksLegacy)
            .ToList();
    }

    internal static bool LooksLegacy(string dir)
    {
        try
        {
            if (!File.Exists(Path.Combine(dir, "UserConfiguration.xml")))
                return false;
            if (File.Exists(Path.Combine(dir, "VelviLin.version")))
                return false; // same vintage as the running build — not legacy

            // A trailing separator is added so a folder named exactly "Install", "versions" or
            // "current" at the end of the path also matches.
            var lower = dir.Replace('/', '\\') + '\\';
            if (lower.Contains(@"\Install\", StringComparison.OrdinalIgnoreCase)) return false;
            if (lower.Contains(@"\versions\", StringComparison.OrdinalIgnoreCase) ||
                lower.Contains(@"\current\", StringComparison.OrdinalIgnoreCase)) return false;

            // UserConfiguration.xml alone is not enough; a known user file or a Data folder must
            // be there too.
            return KnownUserFiles.Any(f => File.Exists(Path.Combine(dir, f.RelativePath)))
                   || Directory.Exists(Path.Combine(dir, "Data"));
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Exe paths named by the shell open command of the subkeys of
    /// HKCU\Software\Classes.
    /// </summary>
    private static IEnumerable<string> ShellShortcutExeTargets()
    {
        var exes = new List<string>();
        RegistryKey? classesKey = null;
        try
        {
            classesKey = Registry.CurrentUser.OpenSubKey("Software\\Classes");
            if (classesKey is null)
                return exes;
            foreach (var subKeyName in classesKey.GetSubKeyNames())
            {
                using var commandKey = classesKey.OpenSubKey(subKeyName + "\\shell\\open\\command");
                if (commandKey?.GetValue(null) is not string command)
                    continue;

                // The exe is the command's first token, e.g. "C:\Old\geo.exe" "%1" gives
                // C:\Old\geo.exe.
                var target = command.StartsWith('"') ? command[1..].Split('"')[0] : command.Split(' ')[0];
                if (target.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    exes.Add(target);
            }
        }
        catch (Exception)
        {
            // Best effort — shell association scanning is not required.
        }
        finally
        {
            classesKey?.Dispose();
        }
        return exes;
    }

    private static IEnumerable<string> ScanStartMenuAndDesktop()
    {
        var roots = new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Microsoft\Windows\Start Menu"),
        };

        var lnkFiles = new List<string>();
        foreach (var root in roots.Where(Directory.Exists))
        {
            try
            {
                lnkFiles.AddRange(Directory.EnumerateFiles(root, "*.lnk",
                    new EnumerationOptions { RecurseSubdirectories = true, MaxRecursionDepth = 3,
                        IgnoreInaccessible = true }).Where(p => Path.GetFileName(p)
                        .Contains("GEO-CAD", StringComparison.OrdinalIgnoreCase)));
            }
            catch (Exception)
            {
            }
        }

        // With no matching shortcut, the COM shell object is never created.
        if (lnkFiles.Count == 0)
            return Array.Empty<string>();

        // Shortcut targets are read late-bound through WScript.Shell.
        var results = new List<string>();
        dynamic? shell = null;
        try
        {
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType is null)
                return results;

            shell = Activator.CreateInstance(shellType)!;
            foreach (var lnk in lnkFiles)
            {
                dynamic? link = null;
                try
                {
                    link = shell.CreateShortcut(lnk);
                    string target = link.TargetPath;
                    if (target.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                        results.Add(target);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Each shortcut object is released right away, so a long list does not pile up
                    // COM references until garbage collection.
                    if (link is not null && Marshal.IsComObject(link))
                        Marshal.FinalReleaseComObject(link);
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            if (shell is not null && Marshal.IsComObject(shell))
                Marshal.FinalReleaseComObject(shell);
        }
        return results;
    }

    /// <summary>
    /// Re-points the file associations to the running exe via
    /// FileAssociationService, but only when this build is a versioned
    /// install and one of the registered exes lives in the folder imported
    /// from.
    /// </summary>
    private static void RepointAssociations(string legacyDir)
    {
        try
        {
            // Only a build that carries VelviLin.version takes over the associations, so a legacy
            // build run from its own folder leaves them as they are.
            if (!File.Exists(Path.Combine(AppPaths.InstallDir, "VelviLin.version")))
                return;

            var exePath = Environment.ProcessPath;
            if (string.IsNullOrEmpty(exePath))
                return;

            bool belongsToLegacy = FileAssociationService.RegisteredExePaths()
                .Any(p => Same(Path.GetDirectoryName(p) ?? string.Empty, legacyDir));
            if (!belongsToLegacy)
                return;

            FileAssociationService.Repoint(exePath);
            Log("Repointed .geo/.geotpl/.geoscr associations from " + legacyDir + " to " + exePath);
        }
        catch (Exception ex)
        {
            Log("Re-pointing .geo/.geotpl/.geoscr associations failed: " + ex.Message);
        }
    }

    private static string Normalize(string path) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
    private static bool Same(string a, string b) => Normalize(a).Equals(Normalize(b), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Known user files: (path under per-user data, path under the old
    /// install folder, name shown in the report). Entries under Data/ are
    /// also excluded from the general Data/ copy.
    /// </summary>
    internal static readonly (string LocalPath, string RelativePath, string Name)[] KnownUserFiles =
    {
        ("UserConfiguration.xml", "UserConfiguration.xml", "UserConfiguration.xml"),
        (@"Logs\Les.log", @"Logs\Les.log", "Les.log"),
        (@"Logs\Histories.log", @"Logs\Histories.log", "Histories.log"),
        (@"Logs\Histories.csv", @"Logs\Histories.csv", "Histories.csv"),
        (@"Servers\bruTileServer.txt", @"Servers\bruTileServer.txt", "bruTileServer.txt"),
        ("Templates-ruUsedDwgTemplate", "Templates-ruUsedDwgTemplate", "UsedDwgTemplate"),
        ("RadLib", Path.Combine("Data", "RadLib"), "RadLib tables"),
        ("Catalog", Path.Combine("Data", "Catalog"), "Catalog tables"),
        ("bruUsedDwgTemplate", Path.Combine("Data", "bruUsedDwgTemplate"), "Şabloane"),
    };

    /// <summary>
    /// Files under Data/ that the install ships itself; never imported.
    /// </summary>
    private static readonly string[] ShippedDataFiles =
    {
        "001-GOLD 1.jpg",
    };

    /// <summary>
    /// Retired directories under Data/; files inside them are never imported.
    /// </summary>
    private static readonly string[] ObsoleteDataDirs =
    {
        "TileServer",
    };

    public sealed class Report
    {
        public Report(string folder) => Folder = folder;

        public string Folder { get; }
        public List<string> Copied { get; } = new();

        /// <summary>
        /// Present and different here and not overwritten. One per name, not
        /// per file.
        /// </summary>
        public List<string> Conflicts { get; } = new();

        public List<string> Failed { get; } = new();

        /// <summary>
        /// Where files overwritten in this run were saved first, or null if
        /// nothing was overwritten.
        /// </summary>
        public string? BackupDir { get; internal set; }

        internal void Add(List<string> list, string name)
        {
            // Names are kept unique, so counts in the logs and messages are counts of names, not
            // of files.
            if (!list.Contains(name))
                list.Add(name);
        }
    }

    /// <summary>
    /// Remembers which legacy folders were already imported and whether the
    /// first scan has run.
    /// </summary>
    private sealed class Journal
    {
        public bool Checked { get; set; }
        public List<string> Imported { get; set; } = new();

        public static Journal Load(string path)
        {
            try
            {
                if (File.Exists(path))
                    return JsonSerializer.Deserialize<Journal>(File.ReadAllText(path)) ?? new Journal();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                // Unreadable journal → act as if nothing was imported yet.
            }
            return new Journal();
        }

        public void Save(string path)
        {
            // Save does not catch errors; RunAtStartup and ImportFromMenu both wrap it in their
            // own try blocks.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(this,
                new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
