/*
 * Manages one tab per CGXml editor, opened either from a file path or from a sector document
 * already in memory. Each editor is paired in _cereri with a request record holding its path,
 * sector id and loaded flag, and that record drives tab titles, loading text and the sector
 * queries. File opens add the tab at once, parse on a background task and then bind the view model
 * after the await, closing the tab with an error message if loading fails. Sector opens build the
 * editor synchronously and reuse an existing tab only when it holds the very same document object.
 * Closing a tab drops its record, and a move rewrites the stored path so that a pending load
 * follows the new location.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using DocumentManager;
using DxfClasses;
using VelviLin.Core.CgxmlEditor;
using VelviLin.Core.CgxmlEditor.Nomenclatoare;
using VelviLin.Core.PdfEditor;
using VelviLin.Helpers;

namespace VelviLin.Content.Cgxml;

/// <summary>
/// Gazda editoarelor de CGXml (<see cref="CgxmlEditorView"/>): fiecare fișier sau sector se deschide
/// într-o filă proprie.
/// </summary>
public sealed class GazdaCgxml : GazdaFile<CgxmlEditorView>
{
    /// <summary>
    /// File-name patterns for the CGXml documents this host accepts.
    /// </summary>
    public static readonly string[] Extensii = ["*.cgxml"];

    /// <summary>
    /// Every editor gets an entry here before AdaugaFila is called, so the indexer lookups below
    /// assume the editor is still open; DupaInchidere removes the entry when the tab closes.
    /// </summary>
    private readonly Dictionary<CgxmlEditorView, CerereCgxml> _cereri = new();

    public GazdaCgxml(FisiereRecente recente)
        : base(recente, new()
        {
            TooltipDeschide = "Deschide CGXml",
            TitluDialog = "Deschide CGXml",
            FiltruDialog = "Document CGXml (*.cgxml)|*.cgxml",
            TooltipRecente = "Fișiere CGXml deschise recent",
            TextFaraRecente = "Niciun CGXml recent",
            TextGol = "Niciun CGXml",
            LatimeTextGol = 540,
            BifeazaRecenteleDeschise = true
        })
    {
    }

    /// <summary>Lista de recente a gazdei.</summary>
    public static FisiereRecente RecenteImplicite() =>
        new(AppPaths.UserFile("cgxml-recent.txt"));

    /// <summary>
    /// A tab belongs to a sector exactly when its request carries a sector id; file tabs leave
    /// IdSector null.
    /// </summary>
    private bool EsteDinSector(CgxmlEditorView d) => _cereri[d].IdSector.HasValue;
    private bool EsteModificatInSector(CgxmlEditorView d) => _cereri[d].IdSector.HasValue && d.IsModified;
    private int? IdSectorAl(CgxmlEditorView d) => _cereri[d].IdSector;

    #region Sectorul deschis

    /// <summary>Sectorul ale cărui dosare locale (CGXml) sunt deschise.</summary>
    public int? IdSectorActiv
    {
        get
        {
            // TryGetValue is used rather than the indexer, so an active tab without a request
            // yields null instead of throwing.
            return Activ is not null && _cereri.TryGetValue(Activ, out CerereCgxml? c) ? c.IdSector : null;
        }
    }

    /// <summary>Declanșat când se schimbă fila activă.</summary>
    public event Action? ActivSchimbat;

    /// <summary>
    /// Relays the base class's tab-change notification to subscribers of ActivSchimbat.
    /// </summary>
    protected override void LaSchimbareaFileiActive() => ActivSchimbat?.Invoke();

    /// <summary>CGXml <b>din sector</b>: se construiește dintr-un document deja venit din SQL.
    /// Reactivează fila existentă a sectorului dacă ține același document; altfel o închide și o reface.</summary>
    public CgxmlEditorView DeschideDinSector(CGXmlDoc document)
    {
        // Sector tabs are matched by sector id. File tabs have a null IdSector, so they never
        // match a document ID.
        CgxmlEditorView? existent = Editoare.FirstOrDefault(d => _cereri[d].IdSector == document.ID);
        if (existent is not null)
        {
            // Reuse depends on reference identity: a reloaded copy of the same sector counts as a
            // different document, and its old tab is closed without asking.
            if (ReferenceEquals(existent.Editor?.Document.Model, document))
            {
                Activeaza(existent);
                return existent;
            }

            // The stale tab closes before the new one is built, so at most one tab per sector id
            // exists.
            InchideFaraIntrebare(existent);
        }

        Stopwatch parcurs = Stopwatch.StartNew();
        CgxmlEditorView editor = new();
        EditorCgxmlVM editorCgxml = new(
            new DocumentCgxmlVM(document, FurnizorNomenclatoare.Curent, true, null),
            new DestinatieSector(() => DupaSalvareInSector?.Invoke()),
            editor, OperatiiSector);
        editor.Leaga(editorCgxml);

        // Sector tabs are marked loaded immediately because the document is already parsed, so
        // TextIncarcare returns null for them.
        _cereri[editor] = new CerereCgxml { IdSector = document.ID, Incarcat = true };
        AdaugaFila(editor);
        AppPaths.Log("reconstituire", $"vizualizare sector {document.ID}: linie→layout {parcurs.ElapsedMilliseconds} ms");
        return editor;
    }

    /// <summary>Declanșat după salvarea cu succes a dosarului local.</summary>
    public Action DupaSalvareInSector { get; set; }

    /// <summary>Operațiile de sector ale fișierelor.</summary>
    public IOperatiiSector OperatiiSector { get; set; }
    #endregion

    public static bool EsteCgxml(string cale) =>
        cale.EndsWith(baa.cal.GZ(), StringComparison.OrdinalIgnoreCase);

    public CgxmlEditorView Deschide(string cale)
    {
        // The path is normalised first, so relative and absolute forms of one file map to the same
        // recent entry and the same tab.
        string plinaCale = Path.GetFullPath(cale);
        Recente.Adauga(plinaCale);

        // An already open file is only activated and is not reloaded from disk.
        CgxmlEditorView? existent = GasesteDupaCale(plinaCale);
        if (existent is not null)
        {
            Activeaza(existent);
            return existent;
        }

        CgxmlEditorView editor = new();
        CerereCgxml cerere = new() { Cale = plinaCale };
        _cereri[editor] = cerere;
        AdaugaFila(editor);
        // The task is not awaited. Its own catch block reports failures and closes the tab, so the
        // caller gets the tab back while loading is still pending.
        _ = IncarcaAsync(editor, cerere); // asincron, pe firul gazdei
        return editor;
    }

    protected override void DeschideFisier(string cale) => Deschide(cale);

    /// <summary>
    /// Parseaza si analizeaza compatibilitatea pe firul de fundal, apoi leaga editorul pe firul UI.
    /// </summary>
    private async Task IncarcaAsync(CgxmlEditorView editor, CerereCgxml cerere)
    {
        // The path is copied before the await. Comparing it with cerere.Cale afterwards shows
        // whether MutaEditorul moved the file in the meantime.
        string cale = cerere.Cale;
        Stopwatch parcurs = Stopwatch.StartNew();
        CGXmlDoc? document = null;
        try
        {
            (document, IReadOnlyList<string> compatibilitate) = await Task.Run(() =>
            {
                XDocument fisier = XDocument.Load(cale);
                CGXmlDoc parsat = new();
                parsat.LoadFromFile(cale, fisier);
                return (parsat, CompatibilitateCgxml.Analizeaza(fisier));
            });
            long timpParse = parcurs.ElapsedMilliseconds;

            // If the user closed the tab during parsing, the parsed result is discarded and
            // nothing is bound.
            if (!Editoare.Contains(editor))
            {
                return; // fila închisă între timp
            }

            EditorCgxmlVM editorCgxml = new(
                new DocumentCgxmlVM(document, FurnizorNomenclatoare.Curent, false, compatibilitate),
                new DestinatieFisier(cale), editor, null);
            // For example, if the load began on a.cgxml and the tab was moved to b.cgxml before
            // parsing finished, the view model is built for a.cgxml and then redirected to
            // b.cgxml.
            if (!string.Equals(cerere.Cale, cale, StringComparison.OrdinalIgnoreCase))
            {
                // Fișierul a fost mutat în timpul încărcării: fila urmează calea curentă.
                editorCgxml.FisierMutat(cerere.Cale);
            }
            editor.Leaga(editorCgxml);

            // Incarcat must be set before ActualizeazaFila, so that the refreshed description
            // loses the "încarcă" tag.
            cerere.Incarcat = true;
            ActualizeazaFila(editor);
            // Only the visible tab needs its view refreshed right away. Background tabs are
            // presumably refreshed when they are activated.
            if (ReferenceEquals(editor, Activ))
            {
                ActualizeazaVederea();
            }

            // Binding time is the time elapsed since parsing ended. The remaining time up to the
            // Loaded-priority dispatcher callback is logged as rendering.
            long timpLegare = parcurs.ElapsedMilliseconds - timpParse;

            // Măsurătoarea se încheie abia după ce filei i s-a făcut layout-ul.
            await editor.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Loaded);
            AppPaths.Log("deschidere",
                $"{Path.GetFileName(cale)}: {parcurs.ElapsedMilliseconds} ms (parse {timpParse} ms, legare {timpLegare} ms, randare pana in Background idle {parcurs.ElapsedMilliseconds - timpParse - timpLegare} ms, {document.parcels.Count} parcele, {document.registrations.Count} dosare, {document.registrations.Sum(d => d.Persons?.Count ?? 0)} persoane)");
            MessageManager.SendStatus($"Deschis {Path.GetFileName(cale)} în {parcurs.ElapsedMilliseconds} ms", System.Windows.Media.Brushes.Green);
            document = null;
        }
        catch (Exception ex)
        {
            // Failures on a tab that has already been closed are ignored silently.
            if (!Editoare.Contains(editor))
            {
                return;
            }

            MessageManager.SendStatus($"Nu s-a putut deschide {Path.GetFileName(cale)}: {ex.Message}", System.Windows.Media.Brushes.Red);
            Window? fereastra = Window.GetWindow(this);
            if (fereastra is not null)
            {
                MessageBox.Show(fereastra, ex.Message, $"{Path.GetFileName(cale)} — nu s-a putut deschide",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // A tab that failed to load is removed without a save prompt, since it has no bound
            // editor.
            InchideFaraIntrebare(editor);
        }
    }

    /// <summary>
    /// Textul afișat cât timp fișierul filei se încarcă; null după încărcare.
    /// </summary>
    protected override string TextIncarcare(CgxmlEditorView editor) =>
        !_cereri.TryGetValue(editor, out CerereCgxml c) || c.Incarcat
            ? null
            : "Se încarcă " + Path.GetFileName(c.Cale) + "…";

    protected override string CaleFila(CgxmlEditorView editor)
    {
        // The indexer throws for an editor without a request, so this is only valid for tabs
        // opened through this host.
        CerereCgxml cerere = _cereri[editor];
        return editor.CaleDocument ?? cerere.Cale ?? $"sector {cerere.IdSector}"; // sectorul nu are cale pe disc
    }

    #region Conducere (GazdaFile)

    /// <summary>
    /// Keeps _cereri limited to open tabs. The lookups above rely on this to find each editor.
    /// </summary>
    protected override void DupaInchidere(CgxmlEditorView editor) => _cereri.Remove(editor);

    protected override void MutaEditorul(CgxmlEditorView editor, string caleNoua)
    {
        // The request path is updated first, so an IncarcaAsync call still in flight detects the
        // move.
        _cereri[editor].Cale = caleNoua;
        editor.FisierMutat(caleNoua);
    }

    protected override DescriereFila Descriere(CgxmlEditorView editor)
    {
        CerereCgxml cerere = _cereri[editor];
        EditorCgxmlVM? vm = editor.Editor;
        // The view-model title is used once it is bound. Before that, sector tabs show "sector 42"
        // and file tabs show the bare file name.
        string titlu = vm?.Titlu ?? (cerere.Cale is null ? $"sector {cerere.IdSector}" : Path.GetFileName(cerere.Cale));
        List<string> extra = [];
        if (!cerere.Incarcat)
        {
            extra.Add("încarcă");
        }

        if (vm is not null && (vm.NumarErori > 0 || vm.NumarAvertismente > 0))
        {
            // For example, 2 errors and 5 warnings appear as "2·5 ⚠". The tag is omitted when both
            // counts are zero.
            extra.Add($"{vm.NumarErori}·{vm.NumarAvertismente} ⚠");
        }

        if (vm?.DinSector == true)
        {
            extra.Add("sector");
        }

        return new DescriereFila(titlu, editor.CaleDocument ?? cerere.Cale, editor.IsModified,
            Eticheta: cerere.IdSector is not null ? "sector" : null, Pictograma: baa.cal.aag(),
            Detalii: extra.Count > 0 ? string.Join(baa.cal.je(), extra) : null);
    }
    #endregion
    #region Guard-urile sectorului

    /// <summary>Închide toate filele deschise din sector; false dacă utilizatorul anulează
    /// închiderea uneia dintre ele.</summary>
    public bool InchideFileleSectorului()
    {
        // A cancelled close stops the loop at once, so tabs later in the list stay open and the
        // method returns false.
        foreach (CgxmlEditorView editor in Editoare.Where(EsteDinSector).ToList()) // copie: Inchide(…) scoate
        {
            if (!Inchide(editor))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Fișiere din sector cu modificări nesalvate.</summary>
    public bool AreFileModificateInSector => Editoare.Any(EsteModificatInSector);

    /// <summary>Idul sectoarelor cu fișiere deschise modificate.</summary>
    public IEnumerable<int> IdSectorNesalvate => Editoare.Where(EsteModificatInSector)
        .Select(IdSectorAl).OfType<int>();
    #endregion

    /// <summary>
    /// Per-tab state kept next to the editor: the file path (null for sector tabs), the sector id
    /// (set only at creation) and whether loading has finished.
    /// </summary>
    private sealed class CerereCgxml
    {
        public string Cale { get; set; }

        public int? IdSector { get; init; }

        public bool Incarcat { get; set; }
    }
}
