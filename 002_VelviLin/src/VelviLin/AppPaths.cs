/*
 * Works out where the app keeps its files: a roaming user folder for editable data, a local folder
 * for cache and logs, and the install folder for bundled data. UserFile gives each user a writable
 * copy, seeded from the bundled default on first use. DataPath prefers shipped data over user
 * data, and Log appends lines to log files that rotate by size.
 */
using System;
using System.IO;

namespace VelviLin
{
    public static class AppPaths
    {
        // Tabelul de șiruri cal, cum îl cheamă DocumentManager (AppPaths.cal.X()).
        internal class cal : baa.cal { }

        public static string InstallDir { get; } = AppContext.BaseDirectory;

        public static string UserDir { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "appaAsistent");

        public static string LocalDir { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "appaAsistent");

        public static string CacheDir => Path.Combine(LocalDir, "Cache");

        public static string UserDataDir => Path.Combine(UserDir, "Data");

        public static string LogsDir => Path.Combine(LocalDir, "Logs");

        // data file that lives under InstallDir but must be writable; first run copies
        // the bundled default into UserDir (legacyRelativePath = where that default sits).
        public static string UserFile(string fileName, string legacyRelativePath = null)
        {
            string dst = Path.Combine(UserDir, fileName);
            try
            {
                // The parent of dst is created rather than UserDir, so a fileName with subfolders
                // still works.
                Directory.CreateDirectory(Path.GetDirectoryName(dst));
                if (!File.Exists(dst))
                {
                    string src = Path.GetFullPath(Path.Combine(InstallDir, legacyRelativePath ?? fileName));
                    // The path check stops a file from being copied onto itself when UserDir and
                    // InstallDir resolve to the same place.
                    if (File.Exists(src) && !string.Equals(src, Path.GetFullPath(dst), StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(src, dst);
                        Log("migrare", src + " → " + dst);
                    }
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            // Copy or folder errors are swallowed, so the path comes back even if no file exists
            // there yet.
            return dst;
        }

        // read a reference data path: install copy first (data that ships in the package), then the user copy.
        public static string DataPath(string relative)
        {
            string install = Path.Combine(InstallDir, "Data", relative);
            if (File.Exists(install) || Directory.Exists(install)) return install;
            string user = Path.Combine(UserDataDir, relative);
            // When neither copy exists, the install path is returned, so callers' missing-file
            // errors point there.
            return File.Exists(user) || Directory.Exists(user) ? user : install;
        }

        public static string CacheFile(string fileName)
        {
            try { Directory.CreateDirectory(CacheDir); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            return Path.Combine(CacheDir, fileName);
        }

        public static void Log(string name, string message)
        {
            try
            {
                Directory.CreateDirectory(LogsDir);
                string path = Path.Combine(LogsDir, name + ".log");
                var fi = new FileInfo(path);
                // Past 1 MiB (1048576 bytes) the log is renamed to .old, replacing any earlier
                // .old, so at most two files are kept per name.
                if (fi.Exists && fi.Length > 1048576L) File.Move(path, path + ".old", true);
                File.AppendAllText(path, $"{DateTime.UtcNow:u} | {message}{Environment.NewLine}");
            }
            catch { }
        }
    }
}
