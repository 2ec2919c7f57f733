using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using DocumentManager;
using VelviLin.Core.CgxmlEditor.Nomenclatoare;
using VelviLin.Core.CgxmlEditor.Validare;
using VelviLin.Helpers;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>
/// Documentul CGXml deschis în editor și tot ce îi e asociat: salvare, validare, navigare,
/// căutări. Editorul e independent de locul de unde vine documentul: lucrează pe o
/// <see cref="DocumentCgxmlVM"/> și o <see cref="IDestinatieDocument"/>.
/// </summary>
public sealed class EditorCgxmlVM : Observabil
{
    private readonly IDestinatieDocument _destinatie;
    private readonly IDialoguriEditor _dialoguri;
    private readonly IOperatiiSector? _operatii;
    private readonly DispatcherTimer _temporizatorValidare;

    private DocumentCgxmlVM _document;
    private EntitateVM? _selectat;
    private int _versiuneValidare;
    private bool _seValideaza;
    private Problema? _problemaCurenta;
    private Task? _validareCurenta;
    private List<Problema> _probleme = new();
    private ListCollectionView _problemeVizibile;
    private string _cautare = string.Empty;
    private string _filtruProbleme = string.Empty;
    private bool _arataErori = true;
    private bool _arataAvertismente = true;
    private bool _arataInformari = true;
    private bool _panouProbleme = true;
    private string _stare = string.Empty;
    private bool _inchis;

    // Validarea se face în fundal (vezi ValideazaAsync): validatorul produce probleme noi
    // la fiecare rulare. Se ține doar ce s-a produs ultima oară — nu o listă cumulată,
    // care n-ar scădea niciodată.
    private string _stareValidare = string.Empty;
    private IReadOnlyList<Problema> _ultimeleReguli = Array.Empty<Problema>();

    public EditorCgxmlVM(
        DocumentCgxmlVM document,
        IDestinatieDocument destinatie,
        IDialoguriEditor dialoguri,
        IOperatiiSector? operatii = null)
    {
        _document = document;
        _destinatie = destinatie;
        _dialoguri = dialoguri;
        _operatii = operatii;
        _problemeVizibile = CreeazaVizualizare(_probleme);

        // Validarea rulează în fundal, pe o copie a modelului; temporizatorul amână
        // revalidarea cât timp utilizatorul tastează.
        _temporizatorValidare = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        _temporizatorValidare.Tick += OnTemporizatorValidare;

        Salveaza = new Comanda(() => SalveazaDocumentul(), null);
        SalveazaCa = new Comanda(SalveazaInFisierNou, () => _destinatie.PoateSalvaCa);
        Exporta = new Comanda(ExportaDocumentul, null);
        Anuleaza = new Comanda(() => Sincronizeaza(_document.Istoric.Anuleaza(), "Anulat"), () => _document.Istoric.PoateAnula);
        Reface = new Comanda(() => Sincronizeaza(_document.Istoric.Reface(), "Refăcut"), () => _document.Istoric.PoateReface);
        Urmatoarea = new Comanda(() => MutaSelectia(1), null);
        Anterioara = new Comanda(() => MutaSelectia(-1), null);
        ProblemaUrmatoare = new Comanda(() => MutaProblema(1), () => ProblemeVizibile.Count > 0);
        ProblemaAnterioara = new Comanda(() => MutaProblema(-1), () => ProblemeVizibile.Count > 0);
        // Parametrii sunt object? (nu Problema etc.): comanda poate fi invocată cu parametru null.
        MergiLa = new Comanda(p =>
        {
            if (p is Problema problema) Navigheaza(problema);
        }, null);
        Selecteaza = new Comanda(p =>
        {
            if (p is EntitateVM entitate) Selectat = entitate;
        }, null);
        AdaugaParcela = new Comanda(() => Selectat = Document.AdaugaParcela(), null);
        StergeParcela = new Comanda(p =>
        {
            if (p is ParcelaVM parcela && ConfirmaStergere(parcela.Titlu))
            {
                Document.StergeParcela(parcela);
                Selectat = Document.Parcele;
            }
        }, null);
        AdaugaInscriere = new Comanda(() => Selectat = Document.AdaugaInscriere(), null);
        DuplicaInscriere = new Comanda(p =>
        {
            if (p is InscriereVM inscriere) Selectat = Document.DuplicaInscriere(inscriere);
        }, null);
        StergeInscriere = new Comanda(p =>
        {
            if (p is InscriereVM inscriere && ConfirmaStergere(inscriere.Titlu))
            {
                Document.StergeInscriere(inscriere);
                Selectat = Document.Inscrieri;
            }
        }, null);
        AdaugaPersoana = new Comanda(p =>
        {
            if (p is InscriereVM inscriere) Selectat = Document.AdaugaPersoana(inscriere);
        }, null);
        StergePersoana = new Comanda(p =>
        {
            if (p is PersoanaVM persoana && persoana.Parinte is InscriereVM inscriere && ConfirmaStergere(persoana.Titlu))
            {
                Document.StergePersoana(persoana);
                Selectat = inscriere;
            }
        }, null);
        Regenereaza = new Comanda(() => OperatieSector(o => o.Regenereaza(Document.Model), "Regenerarea"), () => _operatii is not null);
        ExecutaPreset = new Comanda(() => OperatieSector(o => o.ExecutaPreset(Document.Model), "Presetul"), () => _operatii is not null);
        ComutaPanoulProbleme = new Comanda(() => PanouProbleme = !PanouProbleme, null);
        ArataNumaiErorile = new Comanda(() =>
        {
            ArataErori = true;
            ArataAvertismente = false;
            ArataInformari = false;
            PanouProbleme = true;
        }, null);

        AplicaDocument();
        FurnizorNomenclatoare.Actualizat += OnNomenclatoareActualizate;
    }

    // --- Sursa și modelul ---

    public DocumentCgxmlVM Document => _document;
    public IDestinatieDocument Destinatie => _destinatie;
    public string CaleDocument => _destinatie.Cale;
    public bool DinSector => _destinatie.DinSector;

    public bool IsModified => _document.EsteModificat;

    /// <summary>Numele documentului, sub formă de titlu de fereastră.</summary>
    public string Titlu => _document.Titlu;

    /// <summary>
    /// Se ridică la orice schimbare care contează pentru starea ferestrei/editorului:
    /// modificarea documentului, selecția, panourile de probleme, validarea, titlul.
    /// </summary>
    public event Action? StareSchimbata;

    /// <summary>
    /// Suprafața cere mutarea cursorului într-un câmp (navigare spre o problemă) — fereastra focalizează
    /// textbox-ul corespunzător.
    /// </summary>
    public event Action<Camp>? CerereFocus;

    /// <summary>
    /// Documentul CGXml s-a înlocuit (reîncărcare după o operație de sector): fereastra reatașează
    /// listenerii pe noul <see cref="Document"/>.
    /// </summary>
    public event Action? DocumentInlocuit;

    /// <summary>
    /// true când nomenclatoarele CGXml au fost găsite — fără ele câmpurile de tip cu
    /// listă de valori rămân text liber.
    /// </summary>
    public bool NomenclatoareDisponibile => _document.Nomenclatoare.Disponibile;

    // --- Navigarea prin arbore

    /// <summary>Nodul selectat. Selectarea expandează în arbore toți strămoșii lui,
    /// ca nodul să fie mereu vizibil.</summary>
    public EntitateVM? Selectat
    {
        get => _selectat;
        set
        {
            // Un element dintr-un alt document nu poate deveni selectat pentru formular.
            if (value != null && value.Document != _document) return;
            if (!Seteaza(ref _selectat, value, nameof(Selectat))) return;
            // The node itself is excluded; only its ancestors are expanded.
            if (value != null) foreach (var parinte in value.Stramosi.Where(p => p != value)) parinte.Expandat = true;

            Anunta(nameof(Pagina));
            Anunta(nameof(SectiuneTinta));
            Anunta(nameof(Firimituri));
        }
    }

    /// <summary>Pagina care conține selecția: pentru o adresă sau un act, părintele lor; altfel nodul selectat.</summary>
    public EntitateVM? Pagina => Selectat is AdresaVM or ActVM ? Selectat.Parinte : Selectat;

    /// <summary>
    /// Secțiunea cerută prin «Selectează secțiunea» / «Deschide arborele la acest număr»:
    /// se pune în formular entitatea selectată numai când e o secțiune (act, adresă), nu o entitate
    /// din interiorul ei.
    /// </summary>
    public EntitateVM? SectiuneTinta => Selectat is AdresaVM or ActVM ? Selectat : null;

    /// <summary>Fâșia de locații: pe ce cale e selecția.</summary>
    public IReadOnlyList<EntitateVM> Firimituri => Selectat?.Stramosi.ToList() ?? new List<EntitateVM>();

    /// <summary>
    /// Copiii rădăcinii: un singur nod (documentul).
    /// </summary>
    public IEnumerable<EntitateVM> Radacini => new EntitateVM[] { _document };

    /// <summary>
    /// Entitățile care apar în arbore, în ordine: documentul și descendenții lui.
    /// Cele cu VizibilInArbore false — pe care filtrul le-a ascuns — nu intră.
    /// </summary>
    private List<EntitateVM> EntitatiVizibile() => _document.CuDescendentii().Where(e => e.VizibilInArbore).ToList();

    /// <summary>
    /// Mută selecția cu pas locuri în arbore prin entitățile vizibile.
    /// </summary>
    private void MutaSelectia(int pas)
    {
        var vizibile = EntitatiVizibile();
        if (vizibile.Count == 0) return;
        int i = _selectat != null ? vizibile.IndexOf(_selectat) : -1;
        // The step is clamped, not wrapped: moving past the last visible entity stays on it; with
        // no selection, IndexOf gives -1, so +1 lands on the first.
        i = Math.Clamp(i + pas, 0, vizibile.Count - 1);
        Selectat = vizibile[i];
    }

    /// <summary>Textul din «Caută în cod»: entitățile al căror titlu sau rezumat îl conține.</summary>
    public string Cautare
    {
        get => _cautare;
        set
        {
            if (!Seteaza(ref _cautare, value ?? string.Empty, nameof(Cautare))) return;
            ActualizeazaVizibilitatea();
        }
    }

    /// <summary>Vizibilitatea fiecărei entități în arbore: cea a filtrului «Caută în cod», dacă
    /// textul e scris (o entitate e vizibilă și dacă are un descendent care se potrivește), altfel
    /// întreg documentul.</summary>
    private void ActualizeazaVizibilitatea()
    {
        string cautat = TextCautare.Normalizeaza(_cautare);
        // Textul căutării e normalizat o singură dată, nu per nod.
        static bool Potriveste(EntitateVM e, ref string cautat)
        {
            bool amDescendent = false;
            // All children are visited even after a match, because each one's visibility must be
            // set.
            foreach (var d in e.Copii) amDescendent |= Potriveste(d, ref cautat);
            bool vizibil = cautat.Length == 0
                           || TextCautare.Normalizeaza(e.Titlu).Contains(cautat, StringComparison.Ordinal)
                           || TextCautare.Normalizeaza(e.Rezumat ?? string.Empty).Contains(cautat, StringComparison.Ordinal);
            e.VizibilInArbore = vizibil || amDescendent;
            // Parents of matches are expanded only while a search is active; clearing the search
            // leaves expansion as it is.
            if (cautat.Length > 0 && amDescendent) e.Expandat = true;
            return e.VizibilInArbore;
        }
        Potriveste(_document, ref cautat);
    }

    /// <summary>Lista de probleme, filtrabilă și ordonabilă; panoul o leagă direct de ea.</summary>
    public ListCollectionView ProblemeVizibile => _problemeVizibile;

    private ListCollectionView CreeazaVizualizare(List<Problema> probleme)
    {
        var imagine = new ListCollectionView(probleme);
        imagine.Filter = VizibilaInFiltru;
        // Descending by level puts the highest level first, as ordered by the NivelProblema
        // values.
        imagine.SortDescriptions.Add(new SortDescription(nameof(Problema.Nivel), ListSortDirection.Descending));
        return imagine;
    }

    public int NumarErori => _probleme.Count(q => q.Nivel == NivelProblema.Eroare);
    public int NumarAvertismente => _probleme.Count(q => q.Nivel == NivelProblema.Avertisment);
    public int NumarInformari => _probleme.Count(q => q.Nivel == NivelProblema.Informare);

    /// <summary>Filtrul «Arată erorile/avertismentele/informările» din panoul de probleme.</summary>
    public bool ArataErori
    {
        get => _arataErori;
        set { if (Seteaza(ref _arataErori, value, nameof(ArataErori))) _problemeVizibile.Refresh(); }
    }

    public bool ArataAvertismente
    {
        get => _arataAvertismente;
        set { if (Seteaza(ref _arataAvertismente, value, nameof(ArataAvertismente))) _problemeVizibile.Refresh(); }
    }

    public bool ArataInformari
    {
        get => _arataInformari;
        set { if (Seteaza(ref _arataInformari, value, nameof(ArataInformari))) _problemeVizibile.Refresh(); }
    }

    /// <summary>Textul din «Caută în probleme» (mesaj, locație, sursă).</summary>
    public string FiltruProbleme
    {
        get => _filtruProbleme;
        set { if (Seteaza(ref _filtruProbleme, value ?? string.Empty, nameof(FiltruProbleme))) _problemeVizibile.Refresh(); }
    }

    /// <summary>Panoul de probleme e afișat jos. Pornește deschis.</summary>
    public bool PanouProbleme
    {
        get => _panouProbleme;
        set => Seteaza(ref _panouProbleme, value, nameof(PanouProbleme));
    }

    private bool VizibilaInFiltru(object obiect)
    {
        if (obiect is not Problema problema) return false;
        if (problema.Nivel == NivelProblema.Eroare && !_arataErori) return false;
        if (problema.Nivel == NivelProblema.Avertisment && !_arataAvertismente) return false;
        if (problema.Nivel == NivelProblema.Informare && !_arataInformari) return false;
        if (_filtruProbleme.Length == 0) return true;
        // Both sides are normalised the same way so matching ignores the differences TextCautare
        // removes.
        string cautat = TextCautare.Normalizeaza(_filtruProbleme);
        string text = TextCautare.Normalizeaza(problema.Mesaj + " " + problema.Unde + " " + problema.Sursa);
        return text.Contains(cautat, StringComparison.Ordinal);
    }

    /// <summary>Duce la locația problemei: o selectează în arbore și,
    /// dacă problema e legată de un câmp, cere focalizarea lui.</summary>
    public void Navigheaza(Problema problema)
    {
        ProblemaCurenta = problema;
        EntitateVM? entitate = problema.Camp?.Entitate;
        if (entitate == null)
        {
            // Problemele legate de document, nu de un câmp anume.
            entitate = problema.Entitate ?? _document;
        }

        Selectat = entitate;
        if (problema.Camp != null) CerereFocus?.Invoke(problema.Camp);
    }

    /// <summary>
    /// Problema spre care s-a navigat (panoul o scoate în evidență).
    /// </summary>
    public Problema? ProblemaCurenta
    {
        get => _problemaCurenta;
        set => Seteaza(ref _problemaCurenta, value, nameof(ProblemaCurenta));
    }

    /// <summary>Mută selecția în panou cu pas locuri, cu învelire.</summary>
    private void MutaProblema(int pas)
    {
        var lista = ProblemeVizibile.Cast<Problema>().ToList();
        if (lista.Count == 0) return;
        // With no current problem, the start index sits just outside the list so the first step
        // lands on the first item going forward or the last going back; e.g. 5 items, pas = -1 gives
        // i = 5, then 4.
        int i = _problemaCurenta == null ? (pas > 0 ? -1 : lista.Count) : lista.IndexOf(_problemaCurenta);
        // The double modulo keeps the index non-negative for negative steps; e.g. 5 items, i = 0,
        // pas = -1 gives ((-1 % 5) + 5) % 5 = 4, where a single % would give -1.
        i = ((i + pas) % lista.Count + lista.Count) % lista.Count;
        PanouProbleme = true;
        Navigheaza(lista[i]);
    }

    // --- Validare în fundal ---

    /// <summary>Textul de stare al validării (arată și durata ultimei rulări).</summary>
    public string StareValidare
    {
        get => _stareValidare;
        private set => Seteaza(ref _stareValidare, value, nameof(StareValidare));
    }

    /// <summary>true cât timp rulează revalidarea în fundal.</summary>
    public bool SeValideaza
    {
        get => _seValideaza;
        private set => Seteaza(ref _seValideaza, value, nameof(SeValideaza));
    }

    /// <summary>Cât a durat ultima revalidare.</summary>
    public TimeSpan UltimaDurataValidare { get; private set; }

    /// <summary>Task-ul ultimei revalidări pornite prin <see cref="ValideazaAsync"/>, sau unul încheiat
    /// dacă n-a pornit niciuna.</summary>
    public Task ValidareTerminata => _validareCurenta ?? Task.CompletedTask;

    private void OnModificat(EntitateVM e, Camp? camp)
    {
        // Only the edited field's problems are updated right away; the full list waits for the
        // delayed revalidation.
        if (camp != null) ActualizeazaProblemeleCampului(camp);
        // Stop then Start restarts the 250 ms interval, so revalidation runs only once typing
        // pauses for that long.
        _temporizatorValidare.Stop();
        _temporizatorValidare.Start();
        Anunta(nameof(IsModified));
        StareSchimbata?.Invoke();
    }

    // --- Salvare ---

    /// <summary>
    /// Revalidează acum (fără întârzierea de tastare) și întoarce task-ul, ca apelantul să poată aștepta
    /// <see cref="ProblemeVizibile"/> actualizate.
    /// </summary>
    public Task ValideazaAsync()
    {
        // Stopping the timer prevents a pending delayed run from starting right after this
        // immediate one.
        _temporizatorValidare.Stop();
        return _validareCurenta = RuleazaValidareAsync();
    }

    private async Task RuleazaValidareAsync()
    {
        if (_inchis) return;
        // Each run takes a new version number; a run whose number is no longer the latest drops
        // its result, so a slower earlier run can never overwrite a newer one.
        int versiune = ++_versiuneValidare;
        // The document is captured before awaiting so a result computed for a document replaced in
        // the meantime by Reincarca is recognised and discarded.
        var document = _document;
        SeValideaza = true;
        StareValidare = "se validează…";

        // Validatorul lucrează pe o copie a modelului, făcută pe firul de UI împreună cu harta spre
        // entitățile editorului, ca problemele să se atașeze pe entitățile actuale; rularea e în fundal.
        var (copie, harta) = ValidatorCgxml.Pregateste(document);
        // DinSector is read here, on the UI thread, rather than inside the background lambda.
        bool dinSector = DinSector;
        RezultatValidare p;
        try
        {
            p = await Task.Run(() => ValidatorCgxml.Ruleaza(copie, harta, document, ValidatorCgxml.SeturiPentru(dinSector)));
        }
        catch (Exception ex)
        {
            // O rulare depășită de alta nu mai raportează eroarea.
            if (versiune != _versiuneValidare) return;
            SeValideaza = false;
            StareValidare = $"eroare la validare — {ex.Message}";
            return;
        }

        // Besides the version check, the result is dropped if the document was replaced or the
        // editor was released while the run was in the background.
        if (versiune != _versiuneValidare || document != _document || _inchis) return;
        UltimaDurataValidare = p.Durata;
        // The rules are kept separately so ActualizeazaProblemeleCampului can rebuild one field's
        // problems on edit without waiting for a new run.
        _ultimeleReguli = p.Probleme;
        AplicaProblemele(_ultimeleReguli);
        SeValideaza = false;
        StareValidare = $"validat în {p.Durata.TotalMilliseconds:0} ms";
    }

    /// <summary>
    /// Problemele unui câmp: eroarea de format a valorii din el (dacă există) și regulile
    /// validatorului din ultima rulare legate de el.
    /// </summary>
    private void ActualizeazaProblemeleCampului(Camp camp)
    {
        // Only CampText and CampData carry a format error; other field kinds get just the
        // validator rules.
        string? formatare = camp is CampText ? ((CampText)camp).ProblemaFormat
                            : camp is CampData ? ((CampData)camp).ProblemaFormat : null;
        var reguli = _ultimeleReguli.Where(q => q.Camp == camp).ToList();
        // The format error goes first so it appears ahead of the rules for the same field.
        if (formatare != null) reguli.Insert(0, new Problema(NivelProblema.Eroare, formatare, "Format", camp.Entitate, camp));

        camp.Actualizeaza(reguli);
    }

    /// <summary>
    /// Înlocuiește problemele cu cele de format ale câmpurilor plus regulile validatorului, fără cele
    /// legate de entități care nu mai sunt în document, și recreează «ProblemeVizibile» (lista e alta).
    /// </summary>
    private void AplicaProblemele(IReadOnlyList<Problema> reguli)
    {
        // Format problems are recomputed from the current document each time; only the rule
        // problems come from the validator run, which may be older.
        var probleme = ValidatorCgxml.ProblemeDeFormat(_document).Concat(reguli).ToList();
        var existente = new HashSet<EntitateVM>(_document.CuDescendentii());
        // Problems attached to entities deleted since the validation started are removed, so the
        // panel never links to a node no longer in the tree.
        probleme.RemoveAll(q => q.Entitate != null && !existente.Contains(q.Entitate));

        ValidatorCgxml.Distribuie(_document, probleme);
        _probleme = probleme;
        // Lista de probleme și colecția filtrată cu care e legată grila panoului de probleme.
        _problemeVizibile = CreeazaVizualizare(_probleme);
        Anunta(nameof(ProblemeVizibile));
        // The highlighted problem is cleared when it is not in the new list, so navigation
        // restarts from an end instead of IndexOf returning -1.
        if (_problemaCurenta != null && !_probleme.Contains(_problemaCurenta)) ProblemaCurenta = null;
        Anunta(nameof(NumarErori));
        Anunta(nameof(NumarAvertismente));
        Anunta(nameof(NumarInformari));
        StareSchimbata?.Invoke();
    }

    public string Stare { get => _stare; set => Seteaza(ref _stare, value, nameof(Stare)); }

    /// <summary>Revalidarea după întârzierea de tastare.</summary>
    private void OnTemporizatorValidare(object? sender, EventArgs e)
    {
        _temporizatorValidare.Stop();
        _ = ValideazaAsync();
    }

    /// <summary>
    /// Salvează; întoarce false dacă salvarea a fost anulată sau a eșuat.
    ///
    /// Dacă documentul are erori, cere confirmare înainte. Valorile din câmpuri sunt
    /// aplicate în model înainte de salvare, ca documentul salvat să fie exact ce se vede.
    /// </summary>
    public bool SalveazaDocumentul() => SalveazaDocumentul(avertizeaza: true);

    private bool SalveazaDocumentul(bool avertizeaza)
    {
        var timp = Stopwatch.StartNew();
        // With a single error the message uses the singular form; e.g. 1 gives "1 eroare", 3 gives
        // "3 erori".
        if (avertizeaza && NumarErori > 0 &&
            !_dialoguri.Confirma(
                $"Documentul are {NumarErori} {(NumarErori == 1 ? "eroare" : "erori")}.\n\nSalvezi oricum?", "Salvare"))
        {
            return false;
        }

        try
        {
            // The field values are pushed into the model before writing, so the saved file matches
            // what the form shows.
            _document.AplicaInModel();
            Stare = _destinatie.Salveaza(_document.Model);
        }
        catch (Exception ex)
        {
            _dialoguri.Informeaza(ex.Message, "Salvare");
            Stare = "Salvarea a eșuat: " + ex.Message;
            return false;
        }

        // După o salvare pe sector documentul se reîncarcă, ca editorul să reflecte ce s-a scris.
        if (DinSector) Reincarca();

        // The timing is appended to the status text returned by the destination, including the
        // reload time for sector documents.
        Stare = Stare + $" ({timp.ElapsedMilliseconds} ms)";
        Anunta(nameof(IsModified));
        StareSchimbata?.Invoke();
        return true;
    }

    /// <summary>
    /// Salvează într-un fișier nou, ales de utilizator.
    /// </summary>
    private void SalveazaInFisierNou()
    {
        string? cale = _dialoguri.AlegeFisierNou(CaleDocument);
        if (cale == null) return;

        try
        {
            _document.AplicaInModel();
            Stare = _destinatie.SalveazaCa(_document.Model, cale);
        }
        catch (Exception ex)
        {
            _dialoguri.Informeaza(ex.Message, "Salvare");
            return;
        }

        Anunta(nameof(CaleDocument));
        Anunta(nameof(Titlu));
        _document.Reconstruieste();
        StareSchimbata?.Invoke();
    }

    /// <summary>
    /// Exportă documentul salvat într-un fișier ales de utilizator (propus după ID-ul documentului),
    /// cu data curentă.
    /// </summary>
    private void ExportaDocumentul()
    {
        if (NumarErori > 0 &&
            !_dialoguri.Confirma(
                $"Documentul are {NumarErori} {(NumarErori == 1 ? "eroare" : "erori")}.\n\nExporți oricum?", "Export"))
        {
            return;
        }

        // The second confirmation saves without the error warning because the user already
        // accepted the errors above; a declined or failed save cancels the export.
        if (IsModified &&
            (!_dialoguri.Confirma(
                "Documentul are modificări nesalvate. Exportul folosește conținutul salvat.\n\n" +
                "Salvezi înainte?", "Export") ||
             !SalveazaDocumentul(avertizeaza: false)))
        {
            return;
        }

        // The file name is proposed from the model ID; the export uses the saved content, which is
        // why unsaved changes were handled first.
        string? cale = _dialoguri.AlegeFisierExport(_document.Model.ID + ".xml");
        if (cale == null) return;

        try
        {
            // The date is formatted as day.month.year with four digits, e.g. 05.03.2024 style.
            string data = DateTime.Now.ToString("dd.MM.yyyy");
            Stare = _destinatie.Exporta(_document.Model, cale, data);
        }
        catch (Exception ex)
        {
            _dialoguri.Informeaza(ex.Message, "Export");
            Stare = "Exportul a eșuat: " + ex.Message;
        }
    }

    /// <summary>Fișierul de editare a fost redenumit/mutat pe disc, de o comandă: se urmărește noua adresă.</summary>
    public void FisierMutat(string caleNoua)
    {
        // Only file destinations can follow a moved file; for other destinations the call does
        // nothing.
        if (_destinatie is not DestinatieFisier d) return;
        d.Muta(caleNoua);
        _document.Model.CGXmlPath = d.Cale;
        Anunta(nameof(CaleDocument));
        Anunta(nameof(Titlu));
        _document.Reconstruieste();
        StareSchimbata?.Invoke();
    }

    /// <summary>
    /// Confirmă închiderea documentului; întoarce false dacă utilizatorul o anulează.
    /// Cu modificări nesalvate întreabă dacă se salvează înainte.
    /// </summary>
    public bool ConfirmaInchiderea()
    {
        if (!IsModified) return true;

        bool? r = _dialoguri.IntreabaSalvarea(
            $"Salvezi modificările din {Titlu}?\n\n" +
            "Documentele de pe sector sunt salvate imediat ce le lucrezi; " +
            "fișierele locale prin «Salvează» sau Ctrl+S.");
        // A null answer means the dialog was cancelled, so closing is refused; false closes
        // without saving.
        return r switch
        {
            true => SalveazaDocumentul(),
            false => true,
            _ => false
        };
    }

    /// <summary>
    /// Înlocuiește documentul cu un VM nou peste modelul actual — după o operație de sector,
    /// când modelul a fost schimbat din exterior. Selecția se păstrează ca drum de indici între copii.
    /// </summary>
    public void Reincarca()
    {
        // The selection is recorded as a child-index path before the old document is dropped,
        // because the new VM has different entity objects.
        var cale = Cale(_selectat);
        // Handlers are detached from the old document so its events no longer reach this editor.
        _document.Modificat -= OnModificat;
        _document.Istoric.Schimbat -= OnIstoricSchimbat;
        _document = new DocumentCgxmlVM(_document.Model, FurnizorNomenclatoare.Curent, DinSector, _document.DatePierduteLaSalvare);
        AplicaDocument();

        // If the path no longer fits the new tree, Gaseste returns the deepest node it reached,
        // and null falls back to the document root.
        Selectat = Gaseste(cale) ?? _document;
        Anunta(nameof(Document));
        Anunta(nameof(IsModified));
        Anunta(nameof(Titlu));
        DocumentInlocuit?.Invoke();
    }

    private void AplicaDocument()
    {
        _document.Modificat += OnModificat;
        _document.Istoric.Schimbat += OnIstoricSchimbat;
        // Called once by hand so the undo/redo texts reflect the new document's history
        // immediately.
        OnIstoricSchimbat();
        ActualizeazaVizibilitatea();
        // Old problems are cleared at once, and the stored rules reset, so nothing from a previous
        // document stays attached while the new validation runs.
        AplicaProblemele(Array.Empty<Problema>());
        _ultimeleReguli = Array.Empty<Problema>();
        ValideazaAsync();
    }

    /// <summary>Drumul indicilor pe copii de la rădăcina modelului până la e.</summary>
    private static List<int> Cale(EntitateVM? e)
    {
        var cale = new List<int>();
        for (; e?.Parinte != null; e = e.Parinte)
            cale.Insert(0, e.Parinte.Copii.ToList().IndexOf(e));
        return cale;
    }

    private EntitateVM? Gaseste(List<int> cale)
    {
        EntitateVM e = _document;
        foreach (int i in cale)
        {
            var copii = e.Copii.ToList();
            // An out-of-range index stops the walk at the current node instead of failing.
            if (i < 0 || i >= copii.Count) return e; // cel mai adânc nod găsit pe drum
            e = copii[i];
        }
        return e;
    }

    // --- Operații de sector ---

    public bool AreOperatiiSector => _operatii != null;

    /// <summary>
    /// Rulează o operație de sector care modifică modelul: confirmă dacă documentul
    /// are modificări nesalvate, rulează, și dacă s-a executat — reîncarcă (cu selecția).
    /// </summary>
    private void OperatieSector(Func<IOperatiiSector, bool> operatia, string eticheta)
    {
        if (_operatii == null) return;
        // Confirmation is asked only with unsaved changes, since the reload replaces the document
        // with the sector's values.
        if (IsModified && !_dialoguri.Confirma($"{eticheta} va înlocui documentul cu valorile de pe sector, iar modificările nesalvate se pierd.\n\nContinui?", eticheta)) return;

        try
        {
            // When the operation reports it did not run, the document is not reloaded and the
            // status is left unchanged.
            if (!operatia(_operatii)) return;
        }
        catch (Exception ex)
        {
            _dialoguri.Informeaza(ex.Message, eticheta + " eșuată");
            return;
        }

        Reincarca();
        Stare = eticheta + " efectuată.";
    }

    private bool ConfirmaStergere(string ce) => _dialoguri.Confirma($"Ștergi {ce} din document?", "Ștergere");

    /// <summary>Nomenclatoarele s-au schimbat: se aplică documentului și se revalidează.</summary>
    private void OnNomenclatoareActualizate()
    {
        // The static provider event can still fire after release if a notification is in flight,
        // so a released editor ignores it.
        if (_inchis) return; // editorul a fost eliberat
        _document.AplicaNomenclatoare(FurnizorNomenclatoare.Curent);
        Anunta(nameof(NomenclatoareDisponibile));
        ValideazaAsync();
    }

    /// <summary>Desprinde editorul de document și de nomenclatoare, la închidere.</summary>
    public void Elibereaza()
    {
        // The flag is set first so a validation already running in the background discards its
        // result when it returns.
        _inchis = true;
        _temporizatorValidare.Stop();
        _document.Modificat -= OnModificat;
        _document.Istoric.Schimbat -= OnIstoricSchimbat;
        // Unsubscribing from the static event lets the editor be collected; otherwise the provider
        // would keep it alive.
        FurnizorNomenclatoare.Actualizat -= OnNomenclatoareActualizate;
    }

    // --- Anulare și refacere ---

    public string TextAnulare => _document.Istoric.DescriereAnulare is { } d ? $"Anulează: {d} (Ctrl+Z)" : "Anulează (Ctrl+Z)";
    public string TextRefacere => _document.Istoric.DescriereRefacere is { } d ? $"Refă: {d} (Ctrl+Y)" : "Refă (Ctrl+Y)";

    /// <summary>
    /// Starea istoricului s-a schimbat. Textele butoanelor au nevoie de notificare; disponibilitatea lor e
    /// CanExecute al comenzilor Anuleaza/Reface, reevaluat la invalidarea CommandManager.
    /// </summary>
    private void OnIstoricSchimbat()
    {
        Anunta(nameof(TextAnulare));
        Anunta(nameof(TextRefacere));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>După Ctrl+Z/Ctrl+Y, mută pe nodul afectat și îl anunță în bara de stare.</summary>
    private void Sincronizeaza((EntitateVM, string)? rezultat, string verb)
    {
        if (rezultat is not { } r) return;
        Selectat = r.Item1;
        Stare = verb + ": " + r.Item2 + ".";
    }

    // Comenzile VM; dependințele lor (editor, selecție, document) se citesc din handlere/CanExecute-uri.
    public Comanda Salveaza { get; }
    public Comanda SalveazaCa { get; }
    public Comanda Exporta { get; }
    public Comanda Anuleaza { get; }
    public Comanda Reface { get; }
    public Comanda Urmatoarea { get; }
    public Comanda Anterioara { get; }
    public Comanda ProblemaUrmatoare { get; }
    public Comanda ProblemaAnterioara { get; }
    public Comanda MergiLa { get; }
    public Comanda Selecteaza { get; }
    public Comanda AdaugaParcela { get; }
    public Comanda StergeParcela { get; }
    public Comanda AdaugaInscriere { get; }
    public Comanda DuplicaInscriere { get; }
    public Comanda StergeInscriere { get; }
    public Comanda AdaugaPersoana { get; }
    public Comanda StergePersoana { get; }
    public Comanda Regenereaza { get; }
    public Comanda ExecutaPreset { get; }
    public Comanda ComutaPanoulProbleme { get; }
    public Comanda ArataNumaiErorile { get; }
}
