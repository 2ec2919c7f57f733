using System.IO;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.PdfEditor;

namespace VelviLin.Content;

/// <summary>
/// Gazda editoarelor DXF — o fila pe fisier (a se vedea
/// <see cref="GazdaFile{TEditor}"/>).
/// </summary>
public sealed class GazdaDxf : GazdaFile<DxfEditorView>
{
    private readonly Dictionary<DxfEditorView, Cerere> _cereri = new();

    public GazdaDxf(FisiereRecente recente)
        : base(recente, new OptiuniGazda
        {
            TooltipDeschide = baa.cal.amt(),
            TitluDialog = baa.cal.amU(),
            FiltruDialog = baa.cal.amu(),
            TooltipRecente = baa.cal.amV(),
            TextFaraRecente = baa.cal.amv(),
            TextGol = baa.cal.amW(),
            LatimeTextGol = 520,
            BifeazaRecenteleDeschise = true,
        })
    {
    }

    /// <summary>Lista implicită de desene recente.</summary>
    public static FisiereRecente RecenteImplicite()
        => new(AppPaths.UserFile(baa.cal.amw()));

    /// <summary>
    /// Modul dat de sector unui desen: daca desenul tine de sector, se
    /// deschide in acest mod. <c>null</c> cand desenul nu tine de sector —
    /// atunci se verifica daca alta fila il aduce deja.
    /// </summary>
    public Func<string, EditorMode?>? ModInSector { get; set; }

    /// <summary>
    /// Deschide un desen: in modul dat de sector, in citire daca alta fila
    /// il aduce deja, altfel ca editor.
    /// </summary>
    public DxfEditorView Deschide(string cale)
    {
        string complet = Path.GetFullPath(cale);
        // The full path is added to the recent list even when an existing tab is only activated.
        Recente.Adauga(complet);

        // The sector decides first; the read-only fallback applies only to drawings that are not
        // part of the sector.
        if (ModInSector?.Invoke(complet) is { } mod)
        {
            return Incepe(complet, mod, true);
        }

        // If another tab already brings in this drawing, it opens read-only with a reason that
        // names that tab, so the same file is not edited in two places.
        DxfEditorView? existent = Editoare.FirstOrDefault(e => e.AduceDesenul(complet));
        if (existent != null)
        {
            return Incepe(complet, EditorMode.Viewer, false,
                baa.cal.amX() + existent.NumeDocument + baa.cal.amx());
        }

        return Incepe(complet, EditorMode.Editor, false);
    }

    protected override void DeschideFisier(string cale) => Deschide(cale);

    /// <summary>
    /// Deschide desenul dat de un sector, intr-un anume mod.
    /// </summary>
    public DxfEditorView DeschideDinSector(string cale, EditorMode mod)
        => Incepe(Path.GetFullPath(cale), mod, true);

    /// <summary>
    /// Caută o filă deja deschisă pentru fișierul dat (calea canonică).
    /// </summary>
    public DxfEditorView? Gaseste(string cale) => GasesteDupaCale(cale);

    /// <summary>
    /// Porneste un editor pe un fisier: fila apare imediat, iar desenul se
    /// incarca asincron, fara sa blocheze interfata. Daca fisierul are deja
    /// o fila, aceea se activeaza (si se leaga de sector, daca e cazul).
    /// </summary>
    /// <param name="motivCitire">
    /// Motivul pentru care fila se deschide in citire; se afiseaza in ea
    /// dupa incarcare.
    /// </param>
    private DxfEditorView Incepe(string cale, EditorMode mod, bool dinSector, string? motivCitire = null)
    {
        DxfEditorView? existenta = Gaseste(cale);
        if (existenta != null)
        {
            // Binding an existing tab to the sector happens only when the sector asks for edit
            // mode and the tab is not already sector-bound; a read-only sector request just
            // activates the tab.
            if (dinSector && mod == EditorMode.Editor && !_cereri[existenta].DinSector)
            {
                _cereri[existenta].DinSector = true;
                _cereri[existenta].Mod = mod;
                existenta.LeagaDeSector(mod);
                ActualizeazaFila(existenta);
            }
            Activeaza(existenta);
            return existenta;
        }

        DxfEditorView editor = new();
        var cerere = new Cerere
        {
            Cale = cale, Mod = mod, DinSector = dinSector, MotivCitire = motivCitire,
        };
        // Every tab gets a request before AdaugaFila, because the overrides below index _cereri
        // without checking for a missing key.
        _cereri[editor] = cerere;
        // Only loaded tabs are offered as other drawings, because a tab that is still loading has
        // no document to read from.
        editor.AlteDesene = () => Editoare
            .Where(e => e != editor && _cereri[e].Incarcat).ToList();
        editor.FilaDeschisa = c => Editoare.FirstOrDefault(e =>
            e != editor && string.Equals(CaleFila(e), Path.GetFullPath(c),
                StringComparison.OrdinalIgnoreCase));
        editor.DesenInruditSalvat += ReincarcaCitirileDesenului;
        AdaugaFila(editor);

        // Loading is started without awaiting, so the tab shows at once; Incarca handles every
        // outcome itself.
        _ = Incarca(editor, cerere);

        return editor;
    }

    /// <summary>
    /// Incarca desenul in fila si o completeaza dupa cererea ei.
    /// </summary>
    private async Task Incarca(DxfEditorView editor, Cerere cerere)
    {
        // Tabs that come from a sector are loaded with the third argument false, so that flag is
        // true only for files opened on their own.
        bool incarcat = await editor.IncarcaAsync(cerere.Cale, cerere.Mod, !cerere.DinSector);

        //fila inchisa in timpul incarcarii
        if (!Editoare.Contains(editor))
        {
            editor.Elibereaza();
            return;
        }
        if (!incarcat)
        {
            InchideFaraIntrebare(editor);
            return;
        }

        // Incarcat is set before the checks below, so that AlteDesene, reload on related save and
        // Descriere treat the tab as loaded from here on.
        cerere.Incarcat = true;
        // The document may report a different path from the requested one, for example when the
        // file was moved during loading, so the editor is told the path the request holds now.
        if (!string.Equals(editor.CaleDocument, cerere.Cale, StringComparison.OrdinalIgnoreCase))
        {
            editor.FisierMutat(cerere.Cale);
        }
        // A sector tab is bound after loading only if loading did not already bind it.
        if (cerere.DinSector && !editor.EsteDinSector)
        {
            editor.LeagaDeSector(cerere.Mod);
        }
        if (cerere.MotivCitire != null)
        {
            editor.TreceInCitire(cerere.MotivCitire);
        }

        ActualizeazaFila(editor);
        if (editor == Activ)
        {
            ActualizeazaVederea();
        }
    }

    protected override bool EsteIncarcat(DxfEditorView editor) => _cereri[editor].Incarcat;

    protected override string? TextIncarcare(DxfEditorView editor)
    {
        Cerere cerere = _cereri[editor];
        if (cerere.Incarcat)
        {
            return null;
        }
        string nume = Path.GetFileName(cerere.Cale);
        // The suffix check picks one of two loading texts, based on the file name alone.
        return !nume.EndsWith(baa.cal.aDD(), StringComparison.OrdinalIgnoreCase)
            ? baa.cal.amY() + nume + baa.cal.amy()
            : baa.cal.amZ() + nume + baa.cal.amz();
    }

    /// <summary>
    /// Calea fișierului unei file: calea documentului, iar cât timp acesta
    /// nu are una, calea dată la deschidere.
    /// </summary>
    protected override string CaleFila(DxfEditorView editor)
        => editor.CaleDocument ?? _cereri[editor].Cale;

    /// <summary>
    /// După închiderea unei file, filele din citire al căror desen nu mai e
    /// adus de nicio altă filă revin în modul editor.
    /// </summary>
    protected override void DupaInchidere(DxfEditorView editor)
    {
        // The request is removed before the other tabs are checked, so a tab closing mid-load is
        // also not found when Incarca finishes.
        _cereri.Remove(editor);

        // ToList takes a snapshot, because RevinoDinCitire may change state that the query reads.
        foreach (DxfEditorView alta in Editoare.Where(RevineDinCitire).ToList())
        {
            alta.RevinoDinCitire();
            // TryGetValue is used because a tab may have no request here, unlike in the other
            // lookups.
            if (_cereri.TryGetValue(alta, out Cerere? cerereAlta))
            {
                cerereAlta.MotivCitire = null;
                cerereAlta.Mod = EditorMode.Editor;
            }
        }
    }

    /// <summary>
    /// Caile nesalvate ale tuturor editoarelor deschise; doar caile complete.
    /// </summary>
    public override IEnumerable<string> CaiNesalvate
        => Editoare.SelectMany(e => e.CaiNesalvate).Where(Path.IsPathFullyQualified);

    /// <summary>
    /// Un desen inrudit a fost salvat: filele incarcate in citire ale
    /// acelui fisier se reincarca.
    /// </summary>
    private void ReincarcaCitirileDesenului(string cale)
    {
        // Only loaded read-only tabs are reloaded; tabs still loading will read the saved file
        // anyway.
        foreach (DxfEditorView e in Editoare.Where(e =>
            e.Mode == EditorMode.Viewer && _cereri[e].Incarcat &&
            string.Equals(CaleFila(e), Path.GetFullPath(cale),
                StringComparison.OrdinalIgnoreCase)).ToList())
        {
            e.Reload();
        }
    }

    /// <summary>
    /// Inchide filele nemodificate deschise in citire pentru desenul dat,
    /// cu exceptia filei <paramref name="pastreaza"/>.
    /// </summary>
    public void InchideCitirile(string cale, DxfEditorView? pastreaza)
    {
        // Only unmodified read-only tabs are closed, so no unsaved work is lost without asking.
        foreach (DxfEditorView e in Editoare.Where(e =>
            e != pastreaza && e.Mode == EditorMode.Viewer && !e.IsModified &&
            string.Equals(CaleFila(e), Path.GetFullPath(cale),
                StringComparison.OrdinalIgnoreCase)).ToList())
        {
            InchideFaraIntrebare(e);    //nu e nimic de dat inapoi
        }
    }

    /// <summary>
    /// Marcheaza o fila ca independenta de sector: se desprinde de sector
    /// si trece in modul editor.
    /// </summary>
    public void PastreazaCaFisierIndividual(DxfEditorView editor)
    {
        if (!_cereri.TryGetValue(editor, out Cerere? cerere))
        {
            return;
        }
        cerere.DinSector = false;
        cerere.Mod = EditorMode.Editor;
        editor.DesprindeDeSector();
        ActualizeazaFila(editor);
    }

    /// <summary>
    /// Fisierul filei a fost mutat: cererea retine calea noua, iar editorul
    /// incarcat afla de ea.
    /// </summary>
    protected override void MutaEditorul(DxfEditorView editor, string caleNoua)
    {
        Cerere cerere = _cereri[editor];
        cerere.Cale = caleNoua;
        // A tab that is still loading only gets the new path in its request; Incarca compares that
        // path with the document path once loading ends.
        if (cerere.Incarcat)
        {
            editor.FisierMutat(caleNoua);
        }
    }

    /// <summary>
    /// Inchide filele legate de sector, cu exceptia lui
    /// <paramref name="pastreaza"/>. Intoarce false daca o fila refuza
    /// inchiderea.
    /// </summary>
    public bool InchideFileleSectorului(DxfEditorView? pastreaza = null)
    {
        // This stops at the first tab that refuses to close; tabs closed before it stay closed.
        foreach (DxfEditorView editor in Editoare.Where(e =>
            _cereri[e].DinSector && !ReferenceEquals(e, pastreaza)).ToList())
        {
            if (!Inchide(editor))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reincarca filele incarcate legate de sector; cele ce nu se pot
    /// reincarca se inchid.
    /// </summary>
    public void ReincarcaFileleSectorului()
    {
        foreach (DxfEditorView editor in Editoare.Where(e =>
            _cereri[e].DinSector &&
            _cereri[e].Incarcat).ToList())
        {
            // A sector tab that fails to reload is closed without asking, so it does not keep
            // showing stale content.
            if (!editor.Reload())
            {
                InchideFaraIntrebare(editor);
            }
        }
    }

    /// <summary>Descrierea unei file: mod, motiv de citire, sectorul.</summary>
    protected override DescriereFila Descriere(DxfEditorView editor)
    {
        Cerere cerere = _cereri[editor];
        string calea = CaleFila(editor);
        string? mod = null;
        string? explicatie = null;
        if (!cerere.Incarcat)
        {
            explicatie = baa.cal.aNA();
        }
        else if (editor.EsteDinSector)
        {
            bool editeaza = editor.Mode == EditorMode.Editor;
            mod = editeaza ? baa.cal.aDF() : baa.cal.aNa();
            // The count of brought-in sectors picks a singular or plural word for 1 and other
            // values; for zero or less no count is shown.
            explicatie = editeaza
                ? baa.cal.aNb() + (editor.SectoareAduse <= 0
                    ? baa.cal.v()
                    : baa.cal.aNC() + editor.SectoareAduse + baa.cal.V() +
                        (editor.SectoareAduse == 1 ? baa.cal.aND() : baa.cal.aNc())
                        + baa.cal.aNd())
                : baa.cal.aNB();
        }
        else if (editor.MotivCitire != null)
        {
            mod = baa.cal.aNa();
            explicatie = baa.cal.aNE() + editor.MotivCitire + baa.cal.az();
        }
        else if (editor.EsteDwg)
        {
            mod = baa.cal.aHs();
            explicatie = baa.cal.aNe();
        }
        string? sector = editor.SectorScurt;
        return new DescriereFila(
            sector != null ? Path.GetFileName(calea) + baa.cal.gj() + sector : Path.GetFileName(calea),
            calea, editor.IsModified, mod,
            baa.cal.aaL(), explicatie);
    }

    /// <summary>Desenele pe care le poate deschide această gazdă (.dxf/.dwg).</summary>
    public static readonly string[] Extensii = [baa.cal.aam(), baa.cal.aaN()];

    /// <summary>
    /// O fila din citire revine in editor cand desenul ei nu mai e adus de
    /// nicio fila deschisa.
    /// </summary>
    private bool RevineDinCitire(DxfEditorView fila)
    {
        // With no path, a fixed fallback string is checked in place of the tab's path.
        return fila.MotivCitire != null &&
            !Editoare.Any(e => e.AduceDesenul(CaleFila(fila) ?? baa.cal.v()));
    }

    /// <summary>Dacă fișierul dat e un desen, după extensie.</summary>
    public static bool EsteDesen(string cale)
        => Extensii.Any(e => cale.EndsWith(baa.cal.az() + e,
            StringComparison.OrdinalIgnoreCase));

    /// <summary>Cererea cu care a fost deschisa o fila.</summary>
    private sealed class Cerere
    {
        public required string Cale { get; set; }

        public EditorMode Mod { get; set; }

        public bool DinSector { get; set; }

        public bool Incarcat { get; set; }

        public string? MotivCitire { get; set; }
    }
}
