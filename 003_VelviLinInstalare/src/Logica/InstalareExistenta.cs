using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;

namespace VelviLin.Instalare.Logica;

/// <summary>Starea găsită pe mașina asta: unde e VelviLin și care e versiunea. Sursa e registrul (cheia de
/// dezinstalare), apoi folderul implicit din %LOCALAPPDATA%.</summary>
internal sealed class InstalareExistenta
{
    /// <summary>Cheia de dezinstalare a pachetului - o scrie installerul la instalare.</summary>
    public const string CheieDezinstalare = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

    private InstalareExistenta(string radacina, string versiune, string? aumid, string? dezinstalareSilentioasa)
    {
        Radacina = radacina;
        Versiune = versiune;
        Aumid    = aumid;
        DezinstalareSilentioasa = dezinstalareSilentioasa;
    }

    public string  Radacina { get; }
    public string  Versiune { get; }   // din current\sq.version

    /// <summary>AUMID-ul scurtăturilor, din sq.version (shortcutAumid).</summary>
    public string? Aumid    { get; }

    /// <summary>Comanda de dezinstalare silențioasă din registru (QuietUninstallString).</summary>
    public string? DezinstalareSilentioasa { get; }

    /// <summary>Mereu aplicația curentă, nu vreo versiune anume.</summary>
    public string FolderAplicatie => Path.Combine(Radacina, "current");
    public string ExeAplicatie    => Path.Combine(FolderAplicatie, "VelviLin.exe");
    public string UpdateExe       => Path.Combine(Radacina, "Update.exe");

    /// <summary>Registrul e sursa în modul obișnuit. Dacă nu duce la o instalare, căutăm și sub
    /// <c>%LOCALAPPDATA%</c>, în folderul pachetului.</summary>
    public static InstalareExistenta? Gaseste(string pachetId)
    {
        try
        {
            // Only HKCU is read, under the key named by appending pachetId to CheieDezinstalare.
            using var cheie = Registry.CurrentUser.OpenSubKey(CheieDezinstalare + pachetId);
            // A blank or whitespace InstallLocation is treated as absent.
            if (cheie?.GetValue("InstallLocation") is string loc && loc.Trim().Length > 0) {
                var gasit = DinFolder(loc.Trim(), pachetId, cheie.GetValue("QuietUninstallString") as string);
                // If the registry path fails validation, the code still tries the default folder
                // below.
                if (gasit != null) return gasit;
            }
        }
        catch (Exception ex) { Jurnal.Scrie($"Cheia de dezinstalare nu s-a putut citi: {ex.Message}"); }

        // Reached on a missing key, a read error, or a registry location that isn't a valid
        // install.
        var radacina = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), pachetId);
        return DinFolder(radacina, pachetId, null);
    }

    /// <summary>Instalarea de test: doar ce i se dă, fără registru și fără disc.</summary>
    internal static InstalareExistenta? PentruDemo(string radacina, string versiune) =>
        new(radacina, versiune, null, null);

    internal static InstalareExistenta? DinFolder(string radacina, string pachetId, string? dezinstalare)
    {
        try
        {
            // The full path with the trailing backslash trimmed keeps Radacina in one form for
            // later comparisons.
            radacina = Path.GetFullPath(radacina).TrimEnd('\\');
            if (!File.Exists(Path.Combine(radacina, "Update.exe"))) return null;

            var manifest = CitesteManifest(Path.Combine(radacina, "current", "sq.version"));
            // Rejects a missing or incomplete sq.version, or one from another package; ids are
            // compared case-insensitively.
            if (manifest is not var (id, versiune, _) || !string.Equals(id, pachetId, StringComparison.OrdinalIgnoreCase))
                return null;
            // Update.exe and a matching manifest are not enough without the application
            // executable.
            if (!File.Exists(Path.Combine(radacina, "current", "VelviLin.exe"))) return null;

            return new InstalareExistenta(radacina, versiune, manifest.Value.AppUserModelId, dezinstalare);
        }
        catch (Exception) { return null; }
    }

    /// <summary>E <paramref name="folder"/> o instalare de VelviLin a pachetului dat?</summary>
    public static bool EsteInstalare(string folder, string pachetId)
    {
        try
        {
            // Unlike DinFolder, this does not require current\VelviLin.exe.
            if (!File.Exists(Path.Combine(folder, "Update.exe"))) return false;
            var manifest = CitesteManifest(Path.Combine(folder, "current", "sq.version"));
            return manifest is var (id, _, _) && string.Equals(id, pachetId, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception) { return false; }
    }

    /// <summary>Manifestul pachetului – aceleași tag-uri ca <c>sq.version</c> (id, version, shortcutAumid).</summary>
    internal static (string Id, string Versiune, string? AppUserModelId)? CitesteManifest(string sqVersion)
    {
        if (!File.Exists(sqVersion)) return null;
        var doc = XDocument.Load(sqVersion);
        // Elements match on local name at any depth, so namespaces are ignored and the first match
        // wins.
        string? Elem(string nume) { foreach (var e in doc.Descendants()) if (e.Name.LocalName == nume) return e.Value.Trim(); return null; }

        var id = Elem("id"); var versiune = Elem("version");
        // Missing or empty id or version makes the whole manifest invalid, while shortcutAumid is
        // optional.
        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(versiune)) return null;
        var aumid = Elem("shortcutAumid");
        return (id!, versiune!, string.IsNullOrEmpty(aumid) ? null : aumid);
    }
}
