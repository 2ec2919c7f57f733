using System;
using System.IO;
using System.Reflection;

namespace VelviLin.Instalare.Logica;

/// <summary>O rulare a expertului: manifestul, pachetul, ce e deja instalat, alegerile. Totul e într-un singur loc.
///
/// Expertul ține și minte ce s-a cerut: reparația nu înseamnă să-ți dispară asocierile ori scurtăturile,
/// iar o actualizare pornește de la ce era pus.</summary>
internal sealed class Expert
{
    /// <summary>
    /// Defaults to true; nothing in this class clears it.
    /// </summary>
    public bool                     PornesteDupa    { get; set; } = true;

    private Expert(ManifestPachet manifest, PachetIncorporat pachet, InstalareExistenta existenta,
                   bool demo, string? eroarePachet)
    {
        Manifest        = manifest;
        Pachet          = pachet;
        Existenta       = existenta;
        Demo            = demo;
        EroarePachet    = eroarePachet;
        Instalator      = new Instalator(manifest, pachet, demo);
        // Needs Manifest and Existenta assigned first, since OperatiePropusa reads both.
        Operatie        = OperatiePropusa;
        // Runs last because OptiuniInitiale reads Existenta, Demo and Instalator.
        Optiuni         = OptiuniInitiale();
    }

    public ManifestPachet           Manifest        { get; }
    public PachetIncorporat?        Pachet          { get; }
    public InstalareExistenta?      Existenta       { get; }
    public bool                     Demo            { get; }
    /// <summary>De ce nu e pachetul la locul lui - spus clar, că „pachet lipsă" n-ajută pe nimeni.</summary>
    public string?                  EroarePachet    { get; }
    public Instalator               Instalator      { get; }

    /// <summary>Ce face expertul la apăsarea „Instalează". Pre-aleasă, dar schimbabilă de pe pagina de opțiuni.</summary>
    public Operatie                 Operatie        { get; set; }
    public OptiuniInstalare         Optiuni         { get; }

    public bool                     LicentaAcceptata { get; set; }

    /// <summary>Versiunea e a celei care se instalează - ce e deja pe disc e în <see cref="Existenta"/>.</summary>
    public string                   Versiune        => Manifest.Versiune;

    /// <summary>Ce-a ieșit - pagina de final arată mesajul.</summary>
    public RezultatOperatie?        Rezultat        { get; set; }

    /// <summary>Se alege singură din ce e pe disc; dezinstalarea niciodată, pentru că e distructivă.</summary>
    public Operatie OperatiePropusa => Existenta switch
    {
        null => Operatie.Instalare,
        _    => Versiuni.Compara(Manifest.Versiune, Existenta.Versiune) switch
        {
            > 0 => Operatie.Actualizare,
            < 0 => Operatie.Modificare,
            _   => Operatie.Reparare,
        },
    };

    /// <summary>
    /// True only when the manifest version compares lower than the installed one, the same case
    /// that proposes Modificare.
    /// </summary>
    public bool InstalataEsteMaiNoua =>
        Existenta != null && Versiuni.Compara(Manifest.Versiune, Existenta.Versiune) < 0;

    public static Expert Pregateste(LinieComanda linie)
    {
        // The running installer .exe carries the package; empty when its path is unknown, so
        // PachetIncorporat.Citeste receives an empty path.
        var exe = Environment.ProcessPath ?? "";

        PachetIncorporat? pachet = null;
        string? eroare = null;
        if (!linie.Demo)
        {
            try { pachet = PachetIncorporat.Citeste(exe); }
            catch (Exception ex) { Jurnal.Scrie($"Pachetul inclus nu se poate citi: {ex}"); eroare = "Fișierul de instalare e deteriorat, probabil descărcat incomplet. Descarcă-l din nou de pe portal-descarcari.example."; }

            // A read that returns null without throwing gets a different message from a read that
            // throws.
            if (pachet == null && eroare == null)
                eroare = "Acest fișier nu conține programul VelviLin (e doar expertul de instalare). "
                       + "Descarcă installerul complet de pe portal-descarcari.example.";
        }

        // With no package, the demo manifest supplies the version and PachetId, so the lookup
        // below still has an id.
        var manifest = pachet?.Manifest ?? ManifestDemo();

        InstalareExistenta? existenta = null;
        if (linie.Demo)
        {
            // În modul demo e ce i se dă expertului - e pentru a vedea ce face expertul, nu pentru a refolosi ce e pe disc.
            // Fără o versiune dată, nu există instalare de test.
            if (!string.IsNullOrWhiteSpace(linie.DemoInstalat))
                existenta = InstalareExistenta.PentruDemo(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), manifest.PachetId),
                    linie.DemoInstalat!);
        }
        else
        {
            // Outside demo mode the registry is checked first, then the default folder under
            // LocalApplicationData.
            existenta = InstalareExistenta.Gaseste(manifest.PachetId);
        }

        // The constructor runs here, so the proposed operation and the initial options reflect
        // this existenta.
        var expert = new Expert(manifest, pachet, existenta, linie.Demo, eroare);

        if (existenta != null)
            Jurnal.Scrie($"VelviLin {existenta.Versiune} e deja instalat în {existenta.Radacina}.");

        return expert;
    }

    private OptiuniInstalare OptiuniInitiale()
    {
        // A fresh OptiuniInstalare starts with both shortcuts on and "cgxml" preselected.
        var o = new OptiuniInstalare();

        if (Existenta == null)
        {
            // A first install gets the default path and keeps the default shortcut and file-type
            // choices.
            o.Radacina = ValidareLocatie.CaleImplicita();
            return o;
        }

        o.Radacina = Existenta.Radacina;

        if (Demo) return o;   // instalarea de test n-are scurtături ori asocieri de citit

        // Starea găsită se păstrează: reinstalarea nu le ridică, nici nu cere unde le-ai pus.
        o.ScurtaturaDesktop   = Scurtaturi.Exista(Scurtaturi.FolderDesktop,   subfoldere: false, radacina: Existenta.Radacina);
        // Start menu shortcuts are looked for inside a directory and desktop ones directly in the
        // folder.
        o.ScurtaturaMeniuStart = Scurtaturi.Exista(Scurtaturi.FolderMeniuStart, subfoldere: true,  radacina: Existenta.Radacina);

        // Clearing drops the preselected "cgxml", so only extensions that already open with
        // VelviLin stay selected.
        o.Implicite.Clear();
        // Only offered types are checked, so other extensions the program opens are not picked up.
        foreach (var extensie in Instalator.TipuriOferite)
            if (SeDeschideCuVelviLin(extensie, Existenta.Radacina)) o.Implicite.Add(extensie);

        return o;
    }

    /// <summary>Extensia se deschide cu VelviLin dacă e implicită și n-a ales-o altcineva, ori dacă programul care o
    /// deschide e în folderul instalării.</summary>
    public static bool SeDeschideCuVelviLin(string extensie, string radacina)
    {
        // Being the default counts only if no other choice overrides it; otherwise the handler's
        // path must sit under radacina.
        if (VelviLin.Core.Services.FileAssociationService.IsDefault(extensie)
            && !VelviLin.Core.Services.FileAssociationService.IsChosenElsewhere(extensie)) return true;
        var cale = VelviLin.Core.Services.FileAssociationService.CurrentExecutable(extensie);
        return cale != null && ValidareLocatie.EsteInauntru(cale, radacina);
    }

    /// <summary>Etapele de afișat, după operația aleasă.</summary>
    public string[] Pasi => Operatie switch
    {
        Operatie.Instalare   => ["Bun venit", "Folderul", "Opțiuni", "Instalare", "Gata"],
        Operatie.Actualizare => ["VelviLin instalat", "Opțiuni", "Actualizare", "Gata"],
        Operatie.Reparare    => ["VelviLin instalat", "Opțiuni", "Reinstalare", "Gata"],
        Operatie.Modificare  => ["VelviLin instalat", "Opțiuni", "Aplicare", "Gata"],
        _                    => ["VelviLin instalat", "Confirmare", "Dezinstalare", "Gata"],
    };

    /// <summary>Manifestul folosit când nu e pachet: versiunea expertului (1.3.3 dacă n-are una proprie),
    /// cu mărimile și noutățile unui pachet.</summary>
    private static ManifestPachet ManifestDemo()
    {
        // A version of 1.0.0 counts as having none and falls back to "1.3.3"; ToString(3) gives
        // e.g. "2.4.1".
        var v = Assembly.GetEntryAssembly()?.GetName().Version;
        return new ManifestPachet
        {
            Versiune    = v is null || v.ToString(3) == "1.0.0" ? "1.3.3" : v.ToString(3),
            Runtime     = "net9-x64-desktop",
            MarimeSetup = 183_289_786,
            MarimePachet = 175_771_578, MarimeAplicatie = 234_041_764,
            Noutati = "# BugFix + tool nou \"Offset ID\"\n\n## Nou\n- unealta de offset a id-urilor\n- view nou la categoria \"Documente\"\n\n## Reparat\n- numerotare parcele\n",
        };
    }
}
