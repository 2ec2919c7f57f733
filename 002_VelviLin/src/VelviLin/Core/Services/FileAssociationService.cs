/*
 * Registers and unregisters this program as a handler for a fixed set of file types by writing
 * keys under the current user's registry hive. It can make the program the default for a type
 * while remembering the previous default, and restore that default later. All paths are built from
 * RegistryBase and values from baa.cal. FindType and FindTypes turn caller-supplied extensions
 * into KnownTypes entries. ApplyDefault does the default swapping for Register, SetDefault and
 * Unregister. Query methods read the stored keys or ask shlwapi which program actually opens an
 * extension, and each registry change ends with NotifyShell.
 */
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace VelviLin.Core.Services;

public static class FileAssociationService
{
    #region Types

    /// <summary>
    /// Only this assembly can create instances, so every FileType in use is one of the KnownTypes
    /// entries and can be compared by reference.
    /// </summary>
    public sealed class FileType
    {
        internal FileType(string extension, string description)
        {
            Extension = extension;
            Description = description;
        }

        public string Extension { get; }
        public string Description { get; }
        /// <summary>
        /// Computed on each access by joining a value from baa.cal with the extension, so it always
        /// follows Extension.
        /// </summary>
        public string ProgId => baa.cal.azx() + Extension;
    }

    /// <summary>
    /// Four entries; RegisteredClassesBases, Repoint and Unregister walk them in this order, and
    /// FindType searches them case-insensitively.
    /// </summary>
    public static readonly IReadOnlyList<FileType> KnownTypes = new[]
    {
        new FileType(baa.cal.aAt(), baa.cal.acy()),
        new FileType(baa.cal.aam(), baa.cal.acZ()),
        new FileType(baa.cal.aaj(), baa.cal.acz()),
        new FileType(baa.cal.aaN(), baa.cal.aDA()),
    };

    /// <summary>
    /// Every path below is rebuilt from this property when it is read, so assigning it redirects
    /// all later calls, including Unregister.
    /// </summary>
    internal static string RegistryBase { get; set; } = baa.cal.aDa();
    private const string AppKeyName = "VelviLin.exe";
    private const string AppName = "VelviLin";
    private const string AppDescription = "Software pentru cadastru sistematic";

    /// <summary>
    /// These are getters rather than stored fields, so each one reflects the current RegistryBase.
    /// </summary>
    private static string Classes => RegistryBase + baa.cal.ack();
    private static string CapabilitiesPath => RegistryBase + baa.cal.acL();
    private static string PreviousDefaultsPath => RegistryBase + baa.cal.acl();
    private static string RegisteredApplicationsPath => RegistryBase + baa.cal.acM();

    #endregion

    #region Registered Applications

    /// <summary>
    /// Înregistrează aplicația ca program de deschidere pentru extensiile date
    /// (clase ProgID + Capabilities + RegisteredApplications) și o face
    /// implicită pentru extensiile din <paramref name="defaults"/>, memorând
    /// programul implicit anterior.
    /// </summary>
    public static void Register(string exePath, IEnumerable<string> extensions, IEnumerable<string> defaults)
    {
        // Null and empty paths are rejected before any key is written, so a bad call leaves the
        // registry unchanged.
        if (string.IsNullOrEmpty(exePath))
        {
            throw new ArgumentException(baa.cal.aAT(), nameof(exePath));
        }

        // Unknown extensions and duplicates are silently dropped; an empty or all-unknown list
        // still writes the application and Capabilities keys.
        var types = FindTypes(extensions);
        // Defaults are matched only inside the loop over types, so an extension listed in defaults
        // but not in extensions is never made default.
        var defaultSet = new HashSet<string>(FindTypes(defaults).Select(t => t.Extension), StringComparer.OrdinalIgnoreCase);
        // Register and Repoint build this command string the same way, so both store identical
        // command values for one path.
        var openCommand = baa.cal.ED() + exePath + baa.cal.acN();
        var iconPath = exePath + baa.cal.acn();

        // Programul însuși: comanda de deschidere și lista de tipuri.
        using (var exe = Registry.CurrentUser.CreateSubKey(Classes + AppKeyName))
        {
            exe.SetValue(baa.cal.aco(), AppName);
            using (var command = exe.CreateSubKey(baa.cal.acP()))
            {
                command.SetValue(baa.cal.v(), openCommand);
            }
            using (var openVerb = exe.CreateSubKey(baa.cal.acp()))
            {
                foreach (var type in types)
                {
                    // Each supported extension becomes a value name on this key, so the list grows
                    // or shrinks with the extensions passed in.
                    openVerb.SetValue(baa.cal.az() + type.Extension, baa.cal.v());
                }
            }
        }

        // Capabilities — fără ea programul nu apare în Settings → Default Apps.
        using (var caps = Registry.CurrentUser.CreateSubKey(CapabilitiesPath))
        {
            caps.SetValue(baa.cal.acQ(), AppName);
            caps.SetValue(baa.cal.acq(), AppDescription);
            caps.SetValue(baa.cal.acr(), iconPath);
            using (var assoc = caps.CreateSubKey(baa.cal.acS()))
            {
                foreach (var type in types)
                {
                    // Maps each extension to its ProgId, the same ProgId whose class key is
                    // written in the loop below.
                    assoc.SetValue(baa.cal.az() + type.Extension, type.ProgId);
                }
            }
        }

        using (var reg = Registry.CurrentUser.CreateSubKey(RegisteredApplicationsPath))
        {
            // The stored data is the Capabilities path relative to the current-user hive, and it
            // must match CapabilitiesPath for the pair to link.
            reg.SetValue(AppName, CapabilitiesPath);
        }

        foreach (var type in types)
        {
            // Clasă: comanda de deschidere și pictograma proprie.
            using (var clazz = Registry.CurrentUser.CreateSubKey(Classes + type.ProgId))
            {
                clazz.SetValue(baa.cal.v(), type.Description);
                using (var icon = clazz.CreateSubKey(baa.cal.acs()))
                {
                    icon.SetValue(baa.cal.v(), iconPath);
                }
                using (var shell = clazz.CreateSubKey(baa.cal.acP()))
                {
                    shell.SetValue(baa.cal.v(), openCommand);
                }
            }

            // Extensie: program deschis + stare scoasă de Windows din alegere.
            using (var ext = Registry.CurrentUser.CreateSubKey(Classes + baa.cal.az() + type.Extension))
            {
                using (var openWith = ext.CreateSubKey(baa.cal.acT()))
                {
                    // The ProgId is stored as a value name carrying no data; only the name
                    // matters, and Unregister later deletes it by that name.
                    openWith.SetValue(type.ProgId, Array.Empty<byte>(), RegistryValueKind.None);
                }
                // Opened writable and only if it exists, so a missing key is skipped through the
                // null-conditional call.
                using (var withList = ext.OpenSubKey(baa.cal.act(), true))
                {
                    withList?.DeleteSubKeyTree(baa.cal.YO(), false);
                }
            }

            // Extensia cerută ca implicită primește clasa programului.
            if (defaultSet.Contains(type.Extension))
            {
                // Runs after the class key and its command exist, so the new default never points
                // at a class without a command.
                ApplyDefault(type, true);
            }
        }

        // A single shell notification is sent for the whole batch instead of one per type.
        NotifyShell();
    }

    /// <summary>
    /// Face sau nu aplicația programul implicit al clasei pentru o extensie;
    /// la revocare se revine la programul anterior. Tipurile neînregistrate
    /// nu pot deveni implicite.
    /// </summary>
    public static void SetDefault(string extension, bool isDefault)
    {
        // An unknown extension is ignored without error, both for setting and for clearing.
        var type = FindType(extension);
        if (type is null)
        {
            return;
        }
        // Clearing is allowed even when the command is gone, so a stale default can still be
        // reverted.
        if (isDefault && !IsRegistered(type))
        {
            return;
        }
        ApplyDefault(type, isDefault);
        NotifyShell();
    }

    private static void ApplyDefault(FileType type, bool makeDefault)
    {
        var extensionKey = baa.cal.az() + type.Extension;
        if (makeDefault)
        {
            // CreateSubKey opens or creates the key, so an extension with no key yet still gets
            // one.
            using var ext = Registry.CurrentUser.CreateSubKey(Classes + extensionKey);
            var current = ext.GetValue(baa.cal.v()) as string;
            // Returning here keeps an earlier saved default from being overwritten with our own
            // ProgId. For example, if the saved value is X and the current value is already our
            // ProgId, X stays saved.
            if (string.Equals(current, type.ProgId, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // Memorează programul implicit clasic, pentru întoarcere.
            using (var previous = Registry.CurrentUser.CreateSubKey(PreviousDefaultsPath))
            {
                // When there is no current value, the fallback from baa.cal.v() is saved instead.
                previous.SetValue(extensionKey, current ?? baa.cal.v());
            }
            ext.SetValue(baa.cal.v(), type.ProgId);
        }
        else
        {
            string previous;
            // The saved entry is read and deleted before any checks, so it is consumed even when
            // no restore happens below.
            using (var reg = Registry.CurrentUser.OpenSubKey(PreviousDefaultsPath, true))
            {
                previous = reg?.GetValue(extensionKey) as string;
                reg?.DeleteValue(extensionKey, false);
            }
            using var ext = Registry.CurrentUser.OpenSubKey(Classes + extensionKey, true);
            // The extension is restored only while it still points at our ProgId.
            if (ext is null || !string.Equals(ext.GetValue(baa.cal.v()) as string, type.ProgId, StringComparison.OrdinalIgnoreCase))
            {
                return; // utilizatorul a ales între timp alt program
            }
            // An empty saved value removes the default entirely instead of writing an empty
            // string.
            if (!string.IsNullOrEmpty(previous))
            {
                ext.SetValue(baa.cal.v(), previous);
            }
            else
            {
                ext.DeleteValue(baa.cal.v(), false);
            }
        }
    }

    /// <summary>Clasa extensiei are comanda de deschidere înregistrată.</summary>
    public static bool IsRegistered(string extension)
    {
        var type = FindType(extension);
        return type is not null && IsRegistered(type);
    }

    private static bool IsRegistered(FileType type)
    {
        // A type counts as registered only when the subkey under its ProgId holds a string default
        // value; a key that exists without one does not count.
        using var progId = Registry.CurrentUser.OpenSubKey(Classes + type.ProgId + baa.cal.acU());
        return progId?.GetValue(baa.cal.v()) is string;
    }

    /// <summary>Este VelviLin programul implicit al clasei pentru această extensie?</summary>
    public static bool IsDefault(string extension)
    {
        var type = FindType(extension);
        if (type is null)
        {
            return false;
        }
        using var ext = Registry.CurrentUser.OpenSubKey(Classes + baa.cal.az() + type.Extension);
        // Compares only the classic class default and ignores any UserChoice override, which
        // UserChoice and IsChosenElsewhere handle.
        return string.Equals(ext?.GetValue(baa.cal.v()) as string, type.ProgId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Programul ales de utilizator în Windows (UserChoice) pentru extensie,
    /// sau null dacă nu există alegere.
    /// </summary>
    public static string? UserChoice(string extension)
    {
        // All leading dots are stripped because the paths below add their own text around the bare
        // extension.
        var ext = extension.TrimStart('.');
        // Two locations are tried in order, and the first non-empty ProgId found wins.
        foreach (var hash in new[] { baa.cal.acu(), baa.cal.acV() })
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(baa.cal.acv() + ext + baa.cal.Yr() + hash);
                var progId = key?.GetValue(baa.cal.acW()) as string;
                if (!string.IsNullOrEmpty(progId))
                {
                    return progId;
                }
            }
            catch (Exception)
            {
                // alegere inaccesibilă: fără verificare
            }
        }
        return null;
    }

    /// <summary>Un alt program are alegerea proprie pentru extensie.</summary>
    public static bool IsChosenElsewhere(string extension)
    {
        // With no user choice recorded, nothing can override our class default, so the answer is
        // false.
        var choice = UserChoice(extension);
        if (choice is null)
        {
            return false;
        }
        var type = FindType(extension);
        // True only when the choice is neither our ProgId nor the value from baa.cal.acO(); for an
        // unknown extension only the second test applies.
        return (type is null || !string.Equals(choice, type.ProgId, StringComparison.OrdinalIgnoreCase))
            && !string.Equals(choice, baa.cal.acO(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Numele, ce poate fi arătat utilizatorului, al programului care deschide
    /// efectiv extensia. Null dacă nu există program sau acesta e VelviLin.
    /// </summary>
    public static string? CurrentAppName(string extension)
    {
        // This returns null when the resolved executable is VelviLin itself, so callers only see
        // names of other programs.
        if (CurrentExecutable(extension) is null)
        {
            return null;
        }
        // A blank name from the shell is normalized to null, so callers test a single case.
        var name = AssocString(extension, AssocStrFriendlyAppName);
        return string.IsNullOrWhiteSpace(name) ? null : name;
    }

    /// <summary>
    /// Calea programului care deschide efectiv extensia; null dacă nu există
    /// sau este VelviLin.
    /// </summary>
    public static string? CurrentExecutable(string extension)
    {
        // Null covers both a failed lookup and an empty result.
        var exe = AssocString(extension, AssocStrExecutable);
        if (string.IsNullOrWhiteSpace(exe))
        {
            return null;
        }
        // Only the file name is compared, so a copy of this program at any path counts as VelviLin.
        return Path.GetFileName(exe).Equals(baa.cal.acw(), StringComparison.OrdinalIgnoreCase) ? null : exe;
    }

    /// <summary>Programele executabile la care trimit comenzile înregistrate ale VelviLin.</summary>
    public static IReadOnlyList<string> RegisteredExePaths()
    {
        // A list instead of a set keeps the paths in the order they were found while skipping
        // case-insensitive duplicates.
        var exes = new List<string>();
        foreach (var baseKey in RegisteredClassesBases())
        {
            // Each key is read in its own try, so one unreadable key does not hide the others.
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(baseKey);
                if (key?.GetValue(baa.cal.v()) is not string command)
                {
                    continue;
                }
                var exe = ExePathFromCommand(command);
                if (exe is not null && !exes.Contains(exe, StringComparer.OrdinalIgnoreCase))
                {
                    exes.Add(exe);
                }
            }
            catch (Exception)
            {
                // cheie inaccesibilă: se sare peste ea
            }
        }
        return exes;
    }

    /// <summary>Repunctează comenzile și pictogramele la un nou executabil.</summary>
    public static void Repoint(string exePath)
    {
        // Rebuilt the same way as in Register, so repointed commands match freshly registered
        // ones.
        var command = baa.cal.ED() + exePath + baa.cal.acN();
        var changed = false;
        foreach (var baseKey in RegisteredClassesBases())
        {
            using var key = Registry.CurrentUser.OpenSubKey(baseKey, true);
            if (key?.GetValue(baa.cal.v()) is not string existing)
            {
                continue;
            }
            var exe = ExePathFromCommand(existing);
            // Commands whose executable cannot be parsed, or that already point at exePath, are
            // left untouched, so running this twice changes nothing the second time.
            if (exe is not null && !string.Equals(exe, exePath, StringComparison.OrdinalIgnoreCase))
            {
                key.SetValue(baa.cal.v(), command);
                changed = true;
            }
        }
        // Pictograma fiecărui tip.
        foreach (var type in KnownTypes)
        {
            using var iconKey = Registry.CurrentUser.OpenSubKey(Classes + type.ProgId + baa.cal.acX(), true);
            // Only an existing string value is rewritten, so this never creates icon keys for
            // types that were never registered.
            if (iconKey?.GetValue(baa.cal.v()) is string)
            {
                iconKey.SetValue(baa.cal.v(), exePath + baa.cal.acn());
            }
        }
        // Pictograma din Capabilities și Settings → Default Apps.
        using (var caps = Registry.CurrentUser.OpenSubKey(CapabilitiesPath, true))
        {
            if (caps?.GetValue(baa.cal.acr()) is string)
            {
                caps.SetValue(baa.cal.acr(), exePath + baa.cal.acn());
            }
        }

        // Only command changes set this flag, so a call that updates icons alone does not notify
        // the shell.
        if (changed)
        {
            NotifyShell();
        }
    }

    /// <summary>
    /// Lazy sequence: the application key first, then one key per known type, which gives five
    /// paths for the four known types.
    /// </summary>
    private static IEnumerable<string> RegisteredClassesBases()
    {
        yield return Classes + baa.cal.azY();
        foreach (var type in KnownTypes)
        {
            yield return Classes + type.ProgId + baa.cal.acU();
        }
    }

    private static string? ExePathFromCommand(string command)
    {
        command = command.Trim();
        string exe;
        // Prefixed form: the path is taken from index 1 up to the next '"'; if none follows, or it
        // sits right at index 1, everything after the first character is used.
        if (command.StartsWith(baa.cal.ED(), StringComparison.Ordinal))
        {
            var end = command.IndexOf('"', 1);
            exe = end > 1 ? command.Substring(1, end - 1) : command.Substring(1);
        }
        else
        {
            // Without the prefix the path ends at the first space, so "C:\tools\app.exe %1" gives
            // "C:\tools\app.exe".
            exe = command.Split(' ')[0];
        }
        // Anything not ending in the baa.cal.acx() suffix yields null, and callers then skip it.
        return exe.EndsWith(baa.cal.acx(), StringComparison.OrdinalIgnoreCase) ? exe : null;
    }

    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int AssocQueryString(int flags, int type, string assoc, string? extra, System.Text.StringBuilder? outStr, ref uint outLen);

    private const int AssocStrExecutable = 2;
    private const int AssocStrFriendlyAppName = 4;

    private static string? AssocString(string extension, int type)
    {
        try
        {
            // Capacity and the in/out length start at 1024 characters; a longer result makes the
            // call fail and return null.
            uint length = 1024;
            var builder = new System.Text.StringBuilder((int)length);
            var result = AssocQueryString(0, type, baa.cal.az() + extension.TrimStart('.'), baa.cal.acY(), builder, ref length);
            // Only a zero result counts as success; every other return value, and any exception
            // thrown by the native call, gives null.
            return result == 0 ? builder.ToString() : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, uint flags, IntPtr item1, IntPtr item2);

    private const int SHCNE_ASSOCCHANGED = 0x08000000;
    private const uint SHCNF_IDLIST = 0x0000;

    private static void NotifyShell()
    {
        // Tells the shell that associations changed so it refreshes its cached handlers and icons;
        // no item is passed.
        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
    }

    #endregion

    #region Dezinstalare

    /// <summary>
    /// Șterge tot ce a fost înregistrat (clase + ProgID-uri + RegisteredApplications).
    /// Tipurile pe care VelviLin era implicit revin la programul dinainte.
    /// </summary>
    public static void Unregister()
    {
        try
        {
            // Each type is cleared fully before the next one, and any exception ends all remaining
            // steps, including the shell notification.
            foreach (var type in KnownTypes)
            {
                // înainte de ștergerea comenzii, revenirea la programul clasic
                ApplyDefault(type, false);

                // Scoate clasa din lista de deschidere a extensiei.
                using (var ext = Registry.CurrentUser.OpenSubKey(Classes + baa.cal.az() + type.Extension, true))
                {
                    if (ext is not null)
                    {
                        using var openWith = ext.OpenSubKey(baa.cal.acT(), true);
                        // Only our ProgId is removed from this list; other programs' entries stay.
                        openWith?.DeleteValue(type.ProgId, false);
                        using var withList = ext.OpenSubKey(baa.cal.act(), true);
                        withList?.DeleteSubKeyTree(baa.cal.YO(), false);
                    }
                }
                // Passing false means a missing tree is not an error, so repeated calls are
                // harmless.
                Registry.CurrentUser.DeleteSubKeyTree(Classes + type.ProgId, false);
            }

            // Înregistrarea proprie a programului (comanda și tipurile suportate).
            Registry.CurrentUser.DeleteSubKeyTree(Classes + AppKeyName, false);

            // Capabilities + RegisteredApplications + memoria defaulturilor
            using (var reg = Registry.CurrentUser.OpenSubKey(RegisteredApplicationsPath, true))
            {
                reg?.DeleteValue(AppName, false);
            }
            Registry.CurrentUser.DeleteSubKeyTree(CapabilitiesPath, false);
            Registry.CurrentUser.DeleteSubKeyTree(PreviousDefaultsPath, false);
            // cheia-familie doar dacă a rămas goală
            using (var fam = Registry.CurrentUser.OpenSubKey(RegistryBase + AppName))
            {
                // The key is deleted only when it has no subkeys and no values, because
                // DeleteSubKey fails on a key that still has subkeys.
                if (fam is not null && fam.SubKeyCount == 0 && fam.ValueCount == 0)
                {
                    // The read handle is closed before the key itself is deleted.
                    fam.Close();
                    Registry.CurrentUser.DeleteSubKey(RegistryBase + AppName, false);
                }
            }
            NotifyShell();
        }
        catch (Exception)
        {
            // best effort la dezinstalare
        }
    }

    #endregion

    #region Helpers

    private static FileType? FindType(string extension)
    {
        // Null becomes empty, whitespace and all leading dots are stripped, and matching ignores
        // case, so " ..Foo " matches an extension stored as "foo".
        var ext = (extension ?? string.Empty).Trim().TrimStart('.');
        return KnownTypes.FirstOrDefault(t => string.Equals(t.Extension, ext, StringComparison.OrdinalIgnoreCase));
    }

    private static List<FileType> FindTypes(IEnumerable<string> extensions)
    {
        // Distinct removes repeats because FindType returns the same FileType instance for equal
        // extensions, for example ".foo" and "FOO".
        return extensions.Select(FindType).Where(t => t is not null).Cast<FileType>().Distinct().ToList();
    }

    #endregion
}
