using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace VelviLin.Core.Services
{
    /// <summary>
    /// Asociază VelviLin-ul cu tipurile de fișier pe care le stăpânește — <c>.cgxml</c>,
    /// <c>.dxf</c>, <c>.pdf</c>, <c>.dwg</c>.
    /// <para>
    /// Modificarea nu cere drepturi de administrator, așa că întreaga structură — ProgId-urile,
    /// <c>Capabilities</c>, <c>OpenWithProgids</c> — e scrisă în <c>HKCU\Software\Classes</c>
    /// și <c>HKCU\Software</c>.
    /// </para>
    /// </summary>
    public static class FileAssociationService
    {
        public sealed class FileType
        {
            internal FileType(string extension, string description)
            {
                Extension = extension;
                Description = description;
            }

            /// <summary>Fără punct: <c>cgxml</c>, nu <c>.cgxml</c>.</summary>
            public string Extension { get; }

            /// <summary>Denumirea tipului, scrisă ca valoare implicită a ProgId-ului.</summary>
            public string Description { get; }

            /// <summary>Identificatorul tipului (ProgId).</summary>
            public string ProgId => "VelviLin." + Extension;
        }

        public static readonly IReadOnlyList<FileType> KnownTypes = new[]
        {
            new FileType("cgxml", "Document CGXml VelviLin"),
            new FileType("dxf",   "Desen DXF"),
            new FileType("pdf",   "Document PDF"),
            new FileType("dwg",   "Desen DWG")
        };

        /// <summary>
        /// Rădăcina de registru de sub CurrentUser în care scriem.
        /// </summary>
        internal static string RegistryBase { get; set; } = @"Software\";

        // ------------------------------------------------------------------ căi

        private static string Classes => RegistryBase + @"Classes\";
        private static string CapabilitiesPath => RegistryBase + @"VelviLin\Capabilities";
        private static string PreviousDefaultsPath => RegistryBase + @"VelviLin\Asocieri";
        private static string RegisteredApplicationsPath => RegistryBase + @"RegisteredApplications";

        // ------------------------------------------------------------------ instalare

        /// <summary>
        /// Înregistrează VelviLin pentru tipurile din <paramref name="extensions"/>; pentru cele din
        /// <paramref name="defaults"/> îl face și aplicația implicită.
        /// </summary>
        public static void Register(string exePath, IEnumerable<string> extensions, IEnumerable<string> defaults)
        {
            // Both the open command and the icon path are built from this value, so an empty path
            // would register commands that start nothing.
            if (string.IsNullOrEmpty(exePath))
                throw new ArgumentException("Nu s-a putut determina calea executabilului VelviLin.", nameof(exePath));
            // Resolve drops unknown extensions and duplicates, so callers may pass any mix. The
            // defaults are resolved the same way, which means a type listed only in defaults and
            // not in extensions is never made default.
            var selectie = Resolve(extensions);
            var implicite = new HashSet<string>(Resolve(defaults).Select(t => t.Extension), StringComparer.OrdinalIgnoreCase);

            // This produces a command such as "C:\P\VelviLin.exe" "%1". The quotes keep paths that
            // contain spaces as one argument, and ExeFromCommand depends on this quoted form.
            var comanda = $"\"{exePath}\" \"%1\"";
            // ",0" selects the first icon resource inside the executable.
            var pictograma = $"{exePath},0";

            // Intrarea aplicației pentru „Deschide cu”; SupportedTypes listează tipurile acceptate.
            using (var application = Registry.CurrentUser.CreateSubKey(Classes + @"Applications\" + AppKeyName))
            {
                application.SetValue("FriendlyAppName", AppName);
                using (var command = application.CreateSubKey(@"shell\open\command"))
                    command.SetValue("", comanda);
                using (var supported = application.CreateSubKey("SupportedTypes"))
                    foreach (var type in selectie)
                        supported.SetValue("." + type.Extension, "");
            }

            // Capabilities descrie ce tipuri stăpânește aplicația; RegisteredApplications e indexul
            // după care o găsește Default Apps.
            using (var caps = Registry.CurrentUser.CreateSubKey(CapabilitiesPath))
            {
                caps.SetValue("ApplicationName", AppName);
                caps.SetValue("ApplicationDescription", AppDescription);
                caps.SetValue("ApplicationIcon", pictograma);
                using (var fileAssociations = caps.CreateSubKey("FileAssociations"))
                    foreach (var type in selectie)
                        fileAssociations.SetValue("." + type.Extension, type.ProgId);
            }

            // The value points at the Capabilities path relative to the same hive, so it must
            // change together with CapabilitiesPath.
            using (var registered = Registry.CurrentUser.CreateSubKey(RegisteredApplicationsPath))
                registered.SetValue(AppName, CapabilitiesPath);

            // The shell is told about the change only once, after the loop, not for each type.
            foreach (var type in selectie)
            {
                // ProgId-ul tipului, cu pictogramă și comanda de deschidere.
                using (var progId = Registry.CurrentUser.CreateSubKey(Classes + type.ProgId))
                {
                    progId.SetValue("", type.Description);
                    using (var icon = progId.CreateSubKey("DefaultIcon"))
                        icon.SetValue("", pictograma);
                    using (var command = progId.CreateSubKey(@"shell\open\command"))
                        command.SetValue("", comanda);
                }

                // OpenWithProgids: VelviLin apare în „Deschide cu” pentru extensie.
                using (var ext = Registry.CurrentUser.CreateSubKey(Classes + "." + type.Extension))
                using (var progIds = ext.CreateSubKey("OpenWithProgids"))
                    progIds.SetValue(type.ProgId, new byte[0], RegistryValueKind.None);

                // Curăță intrarea rămasă în OpenWithList.
                using (var ext = Registry.CurrentUser.CreateSubKey(Classes + "." + type.Extension))
                using (var list = ext.OpenSubKey("OpenWithList", writable: true))
                    list?.DeleteSubKeyTree(AppKeyName, throwOnMissingSubKey: false);

                // Devine implicit doar pentru tipurile cerute.
                if (implicite.Contains(type.Extension))
                    SetDefaultCore(type, makeDefault: true);
            }

            NotifyShellOfChange();
        }

        // ------------------------------------------------------------------ alegerea

        /// <summary>
        /// Face VelviLin aplicația implicită pentru extensie sau îi retrage acest rol, punând înapoi
        /// ProgId-ul reținut anterior. Nu face nimic pentru tipuri necunoscute sau neînregistrate.
        /// </summary>
        public static void SetDefault(string extension, bool isDefault)
        {
            var type = Find(extension);
            // Taking the default role requires our ProgId to have an open command. Giving the role
            // up is always allowed, so that a leftover default can still be undone.
            if (type == null || (isDefault && !IsRegistered(type)))
                return;
            SetDefaultCore(type, isDefault);
            NotifyShellOfChange();
        }

        /// <summary>
        /// Scrie sau retrage ProgId-ul nostru ca valoare implicită a cheii extensiei.
        /// </summary>
        private static void SetDefaultCore(FileType type, bool makeDefault)
        {
            // The remembered value is stored under the name ".ext", with the dot, and the
            // unregister path reads it back under the same name.
            var key = @"." + type.Extension;
            if (makeDefault)
            {
                using (var ext = Registry.CurrentUser.CreateSubKey(Classes + key))
                {
                    // This can be null when the extension key has no default value. It is stored
                    // below as an empty string, which the undo path treats as "nothing to restore"
                    // and so deletes the value.
                    var previous = ext.GetValue("") as string;
                    // This check keeps a second call from overwriting the remembered ProgId with
                    // our own. Without it, a later undo would put back VelviLin instead of the
                    // previous owner.
                    if (string.Equals(previous, type.ProgId, StringComparison.OrdinalIgnoreCase))
                        return; // deja al nostru — nu scriem nimic

                    // Ținem minte ProgId-ul anterior ca să-l putem pune înapoi.
                    using (var memory = Registry.CurrentUser.CreateSubKey(PreviousDefaultsPath))
                        memory.SetValue(key, previous ?? "");
                    // The ProgId is written only after the previous owner has been saved, so an
                    // undo always has something to restore.
                    ext.SetValue("", type.ProgId);
                }
                return;
            }

            // The memory entry is removed before the extension key is checked, so a stale entry
            // never survives. It is dropped even when the restore below is skipped.
            string remembered;
            using (var memory = Registry.CurrentUser.OpenSubKey(PreviousDefaultsPath, writable: true))
            {
                remembered = memory?.GetValue(key) as string;
                memory?.DeleteValue(key, throwOnMissingValue: false);
            }
            using (var ext = Registry.CurrentUser.OpenSubKey(Classes + key, writable: true))
            {
                // The default is restored only if it still points to our ProgId. If something else
                // has taken the extension since, that choice is left untouched.
                if (ext == null || !string.Equals(ext.GetValue("") as string, type.ProgId, StringComparison.OrdinalIgnoreCase))
                    return; // altcineva a schimbat alegerea între timp
                // An empty or missing memory means there was no earlier owner, so the default
                // value is deleted rather than set to an empty string.
                if (!string.IsNullOrEmpty(remembered))
                    ext.SetValue("", remembered);
                else
                    ext.DeleteValue("", throwOnMissingValue: false);
            }
        }

        /// <summary>
        /// Are ProgId-ul nostru pentru această extensie o comandă de deschidere?
        /// </summary>
        public static bool IsRegistered(string extension)
        {
            var type = Find(extension);
            return type != null && IsRegistered(type);
        }

        private static bool IsRegistered(FileType type)
        {
            using (var command = Registry.CurrentUser.OpenSubKey(Classes + type.ProgId + @"\shell\open\command"))
                return command?.GetValue("") is string;
        }

        public static bool IsDefault(string extension)
        {
            var type = Find(extension);
            if (type == null)
                return false;
            using (var ext = Registry.CurrentUser.OpenSubKey(Classes + "." + type.Extension))
                return string.Equals(ext?.GetValue("") as string, type.ProgId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ProgId-ul din UserChoiceLatest sau UserChoice al lui Explorer pentru extensie,
        /// sau null când nu există.
        /// </summary>
        public static string UserChoice(string extension)
        {
            // Unlike Find, this accepts any extension, not only the known types.
            var ext = extension.TrimStart('.');
            foreach (var valueName in new[] { "UserChoiceLatest", "UserChoice" })
            {
                // A failure on one key falls through to the next name, and null is returned only
                // if neither key yields a ProgId.
                try
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(
                        $@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.{ext}\{valueName}"))
                    {
                        var progId = key?.GetValue("ProgId") as string;
                        if (!string.IsNullOrEmpty(progId))
                            return progId;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Adevărat când UserChoice indică pentru extensie altă aplicație decât VelviLin.
        /// </summary>
        public static bool IsChosenElsewhere(string extension)
        {
            var aleasa = UserChoice(extension);
            if (aleasa == null)
                return false;
            var al_nostru = Find(extension);
            // Both our ProgId and the Applications\VelviLin.exe form count as VelviLin, since Explorer
            // can record either one. A missing UserChoice counts as not elsewhere.
            return (al_nostru == null || !string.Equals(aleasa, al_nostru.ProgId, StringComparison.OrdinalIgnoreCase))
                   && !string.Equals(aleasa, @"Applications\" + AppKeyName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Numele aplicației care deschide acum <paramref name="extension"/>, sau null.
        /// </summary>
        public static string CurrentAppName(string extension)
        {
            // When the handler is missing or is OpenWith.exe, null is returned even if a friendly
            // name exists.
            if (CurrentExecutable(extension) == null)
                return null;
            var prietenos = AssocQuery(extension, assocStrFriendlyAppName);
            if (!string.IsNullOrWhiteSpace(prietenos))
                return prietenos;
            return null;
        }

        /// <summary>
        /// Executabilul care deschide acum extensia; null dacă nu există sau e OpenWith.exe.
        /// </summary>
        public static string CurrentExecutable(string extension)
        {
            var exe = AssocQuery(extension, assocStrExecutable);
            if (string.IsNullOrWhiteSpace(exe))
                return null;
            // OpenWith.exe means no real handler is set; Windows would only show the chooser.
            if (string.Equals(Path.GetFileName(exe), "OpenWith.exe", StringComparison.OrdinalIgnoreCase))
                return null;
            return exe;
        }

        // ------------------------------------------------------------------ reparare

        /// <summary>
        /// Căile executabilelor din comenzile de deschidere înregistrate de noi.
        /// </summary>
        public static IReadOnlyList<string> RegisteredExePaths()
        {
            var exes = new List<string>();
            foreach (var key in CommandKeys())
            {
                try
                {
                    using (var command = Registry.CurrentUser.OpenSubKey(key))
                    {
                        var commandLine = command?.GetValue("") as string;
                        if (commandLine == null)
                            continue;
                        var exe = ExeFromCommand(commandLine);
                        // Duplicates are skipped case-insensitively, because several command keys
                        // usually point to the same executable.
                        if (exe != null && !exes.Contains(exe, StringComparer.OrdinalIgnoreCase))
                            exes.Add(exe);
                    }
                }
                catch (Exception) { }
            }
            return exes;
        }

        /// <summary>
        /// Mută spre <paramref name="exePath"/> comenzile noastre care indică alt executabil,
        /// precum și pictogramele deja înregistrate.
        /// </summary>
        public static void Repoint(string exePath)
        {
            // Only commands whose executable differs are rewritten. Arguments other than "%1" in
            // those commands are replaced by the standard form.
            var comanda = $"\"{exePath}\" \"%1\"";
            var set = false;
            foreach (var key in CommandKeys())
            {
                using (var command = Registry.CurrentUser.OpenSubKey(key, writable: true))
                {
                    var commandLine = command?.GetValue("") as string;
                    if (commandLine == null)
                        continue;
                    var exe = ExeFromCommand(commandLine);
                    if (exe == null || string.Equals(exe, exePath, StringComparison.OrdinalIgnoreCase))
                        continue;
                    command.SetValue("", comanda);
                    set = true;
                }
            }

            // Icons are rewritten only where a value already exists. Types that were never
            // registered do not gain a DefaultIcon key.
            foreach (var type in KnownTypes)
            {
                using (var icon = Registry.CurrentUser.OpenSubKey(Classes + type.ProgId + @"\DefaultIcon", writable: true))
                    if (icon?.GetValue("") is string)
                        icon.SetValue("", $"{exePath},0");
            }
            using (var caps = Registry.CurrentUser.OpenSubKey(CapabilitiesPath, writable: true))
                if (caps?.GetValue("ApplicationIcon") is string)
                    caps.SetValue("ApplicationIcon", $"{exePath},0");

            // Only a change to a command triggers the notification; icon-only changes do not.
            if (set)
                NotifyShellOfChange();
        }

        /// <summary>
        /// The Applications entry comes first, then one key per known type, whether or not that
        /// type was registered.
        /// </summary>
        private static IEnumerable<string> CommandKeys()
        {
            yield return Classes + @"Applications\" + AppKeyName + @"\shell\open\command";
            foreach (var type in KnownTypes)
                yield return Classes + type.ProgId + @"\shell\open\command";
        }

        private static string ExeFromCommand(string command)
        {
            command = command.Trim();
            // For a quoted path, the text up to the next quote is taken; with no closing quote,
            // the rest of the string is used. For example, "C:\A B\g.exe" "%1" gives C:\A B\g.exe.
            // Unquoted input is split at the first space.
            var exe = command.StartsWith("\"", StringComparison.Ordinal)
                ? command.Substring(1, command.IndexOf('"', 1) > 1 ? command.IndexOf('"', 1) - 1 : command.Length - 1)
                : command.Split(' ')[0];
            // Anything not ending in .exe, such as a rundll or script host command, yields null
            // and is left alone by Repoint.
            return exe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? exe : null;
        }

        /// <summary>
        /// Elimină tot ce am scris în registru, inclusiv rolul de aplicație implicită.
        /// </summary>
        public static void Unregister()
        {
            // Every failure is swallowed, so removal is best-effort. An error partway through
            // leaves the remaining keys in place.
            try
            {
                foreach (var type in KnownTypes)
                {
                    // The previous default must be restored before PreviousDefaultsPath is deleted
                    // below, because that key holds the values being restored.
                    SetDefaultCore(type, makeDefault: false);
                    using (var ext = Registry.CurrentUser.OpenSubKey(Classes + "." + type.Extension, writable: true))
                    {
                        if (ext == null)
                            continue;
                        using (var progIds = ext.OpenSubKey("OpenWithProgids", writable: true))
                            progIds?.DeleteValue(type.ProgId, throwOnMissingValue: false);
                        using (var list = ext.OpenSubKey("OpenWithList", writable: true))
                            list?.DeleteSubKeyTree(AppKeyName, throwOnMissingSubKey: false);
                    }
                    // The ProgId tree is deleted after the default has been handed back, so the
                    // extension never points at a deleted ProgId.
                    Registry.CurrentUser.DeleteSubKeyTree(Classes + type.ProgId, throwOnMissingSubKey: false);
                }
                Registry.CurrentUser.DeleteSubKeyTree(
                    Classes + @"Applications\" + AppKeyName, throwOnMissingSubKey: false);
                using (var registered = Registry.CurrentUser.OpenSubKey(RegisteredApplicationsPath, writable: true))
                    registered?.DeleteValue(AppName, throwOnMissingValue: false);
                Registry.CurrentUser.DeleteSubKeyTree(CapabilitiesPath, throwOnMissingSubKey: false);
                Registry.CurrentUser.DeleteSubKeyTree(PreviousDefaultsPath, throwOnMissingSubKey: false);

                // Cheia aplicației se șterge doar dacă a rămas goală.
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryBase + AppName))
                {
                    if (key != null && key.SubKeyCount == 0 && key.ValueCount == 0)
                    {
                        // The handle is closed before deletion. DeleteSubKey only removes an empty
                        // key, and the checks above confirm that it is empty.
                        key.Close();
                        Registry.CurrentUser.DeleteSubKey(RegistryBase + AppName, throwOnMissingSubKey: false);
                    }
                }

                NotifyShellOfChange();
            }
            catch (Exception)
            {
            }
        }

        // ------------------------------------------------------------------ intern

        private const string AppKeyName = "VelviLin.exe";

        private const string AppName = "VelviLin";
        private const string AppDescription = "Software pentru cadastru sistematic";

        private static FileType Find(string extension)
        {
            var ext = (extension ?? "").Trim().TrimStart('.');
            return KnownTypes.FirstOrDefault(t => string.Equals(t.Extension, ext, StringComparison.OrdinalIgnoreCase));
        }

        private static List<FileType> Resolve(IEnumerable<string> extensions)
            => extensions.Select(Find).Where(t => t != null).Distinct().ToList();

        private const int assocStrExecutable = 2;
        private const int assocStrFriendlyAppName = 4;

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int AssocQueryString(int flags, int str, string pszAssoc, string pszExtra,
            StringBuilder pszOut, ref uint pcchOut);

        /// <returns>Valoarea cerută pentru verbul „open” al extensiei, sau null.</returns>
        private static string AssocQuery(string extension, int what)
        {
            try
            {
                // The buffer holds 1024 characters. A longer result makes the call return
                // non-zero, and null is returned.
                uint dimensiune = 1024;
                var valoare = new StringBuilder((int)dimensiune);
                // Zero (S_OK) is the only success code accepted here. The flags are 0 and the verb
                // is "open".
                return AssocQueryString(0, what, "." + extension.TrimStart('.'), "open", valoare, ref dimensiune) == 0
                    ? valoare.ToString()
                    : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_IDLIST = 0;

        private static void NotifyShellOfChange() =>
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
    }
}
