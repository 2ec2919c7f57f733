using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using netDxf;
using netDxf.Entities;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.Commands;
using VelviLin.Core.DxfEditor.Raster;
using VelviLin.Core.DxfEditor.Satellite;
using VelviLin.Core.Sectoare;
using VelviLin.Helpers;
using Point = System.Windows.Point;

namespace VelviLin.Content
{
    /// <summary>
    /// Partea de bază a editorului DXF: starea, încărcarea, legătura cu fila și cu sectorul,
    /// mouse-ul și tastatura pe canvas.
    /// </summary>
    public partial class DxfEditorView
    {
        // Viteza auto-pan-ului la marginea canvas-ului (px pe mișcare).
        private const double VitezaAutoPan = 8;
        /// <summary>
        /// Distance in screen pixels from the canvas edge at which auto-pan starts.
        /// </summary>
        private const double MargineAutoPan = 16;

        private static readonly Brush CuloareToateBune = FrozenBrush(Colors.LightGreen);
        private static readonly Brush CuloareTitlu = FrozenBrush(Color.FromRgb(0xF1, 0xF1, 0xF1));
        private static readonly Brush CuloareMaiMare = FrozenBrush(Colors.Orange);
        private static readonly Brush CuloareMaiMica = FrozenBrush(Colors.DeepSkyBlue);

        private readonly DxfEditorViewModel _vm = new();
        private readonly DxfCanvasRenderer _renderer;
        private readonly RasterLayerService _rasterService = new();
        private readonly SatelliteMapService _satelliteService = new();
        private readonly GazdaCanvas _canvasHost = new();

        // --- desen, sector ---
        private bool _standalone = true;
        private string? _folderSector;
        private string? _caleDwg;
        private string? _etichetaPlansa;
        private readonly HashSet<string> _seIncarca = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _eroriInrudite = new(StringComparer.OrdinalIgnoreCase);
        private bool _verificaDiscul, _abonatLaGrup, _refacSelectorul, _aplicAspectul;

        // --- satelit ---
        private bool _satelliteActive;
        private CancellationTokenSource? _satelliteCts;
        private int _lastSatelliteZoom;

        // --- vedere, cursor, snap ---
        private Point _cursorScreen;
        private SnapResult? _currentSnap;
        private List<SnapResult> _snapCycleCandidates = new();
        private int _snapCycleIndex = -1;
        private bool _renderPending, _vedereInitializata, _ascultaDimensiunea, _suppressZoomOnReload;
        private double _initialZoom;
        private bool _isPanning;
        private Point _panStart;
        private double _panStartX, _panStartY;

        // --- rotirea textelor ---
        private readonly List<(EntityObject Ent, double Start)> _rotireTexte = new();
        private EntityObject? _rotireAncora;
        private double _rotireStart, _rotireUnghiStart, _rotireCurenta;
        private bool _isRotatingText, _rotireCaptureLegat;

        // --- mutări lipite de cursor ---
        private bool _isStickyText, _isStickyVertex, _isStickyPaste;
        private netDxf.Entities.Text? _stickyText;
        private MText? _stickyMText;
        private Vector3 _stickyStart;
        private Polyline2D? _stickyVertexPoly;
        private int _stickyVertexIndex;
        private Vector2 _stickyVertexStart;
        private List<EntityObject>? _stickyPasteEntities;
        private Point? _stickyPasteCentroid;
        private SectorReferit? _stickyPasteSector;

        // --- drag ---
        private bool _isDraggingEntity, _dragConfirmed;
        private Point _dragStartScreen, _dragStartDxf;
        private double _liveDragDx, _liveDragDy;

        // --- selecție ---
        private bool _isAwaitingSelectionMode, _isLassoSelect, _isRectSelectWaitingSecondClick, _isSelectionRect;
        private Point _selectionModeStartDxf, _selRectStartDxf;
        private readonly List<Point> _lassoPointsDxf = new();
        private int _hoveredSegmentIndex = -1;
        private Polyline2D? _hoveredSegmentPoly;
        private Point? _hoveredSegmentProjection;
        private EditorEntity? _currentSearchEntity;

        // --- desenare, măsurare, tarla ---
        private readonly List<Point> _drawingPoints = new();
        private readonly List<Point> _measurePoints = new();
        private Point? _measurePreview;
        private int _tarlaPhase;
        private readonly List<Polyline2D> _tarlaSelectedParcels = new();
        private readonly List<Polyline2D> _tarlaDividers = new();
        private List<Polyline2D>? _tarlaClassified;
        private Point? _tarlaDirPoint1;

        // --- panoul de suprafețe ---
        private bool _listaAriiProgramata, _ariiMaiMariDeschise = true, _ariiMaiMiciDeschise = true;

        public DxfEditorView()
        {
            InitializeComponent();
            _renderer = new DxfCanvasRenderer(_vm);
            canvasBorder.Child = _canvasHost;
            _vm.CommandManager.Changed += UpdateUndoRedo;
            // A selection change rebuilds the property panel and redraws.
            _vm.SelectionChanged += () => { ReconstruiestePanoulProprietati(); DesenCVM(); };
            _vm.EntitiesChanged += LeagaParcelele;
            AplicaAspectulInrudite();
        }

        // ==================== FILA ====================

        public event Action? StareSchimbata;

        /// <summary>Celelalte file DXF încărcate (pentru import și salvare ca).</summary>
        public Func<List<DxfEditorView>>? AlteDesene { get; set; }

        public string? CaleDocument => _vm.FilePath;

        public string NumeDocument => Path.GetFileName(_caleDwg ?? _vm.FilePath ?? "");

        /// <summary>
        /// Modified references count as well as the plan itself.
        /// </summary>
        public bool IsModified => _vm.IsModified || _vm.Referinte.Any(r => r.IsModified);

        public bool AreModificari => IsModified;

        public EditorMode Mode => _vm.Mode;

        /// <summary>Fila e legată de sectorul deschis (nu e un fișier independent).</summary>
        public bool EsteDinSector => !_standalone;

        /// <summary>Desenul a fost deschis dintr-un DWG și nu a fost încă salvat ca DXF.</summary>
        public bool EsteDwg => _caleDwg != null;

        /// <summary>Fișierele cu modificări nesalvate: plansa și referințele modificate.</summary>
        public IEnumerable<string> CaiNesalvate =>
            (_vm.IsModified && CaleDocument != null ? new[] { CaleDocument } : Array.Empty<string>())
            .Concat(_vm.Referinte.Where(r => r.IsModified).Select(r => r.CaleDxf));

        /// <summary>
        /// Încarcă desenul (DXF sau DWG) în afara firului UI. Întoarce false dacă nu s-a putut citi.
        /// </summary>
        public async Task<bool> IncarcaAsync(string cale, EditorMode mod, bool standalone)
        {
            _standalone = standalone;
            txtHint.Text = "Se încarcă " + Path.GetFileName(cale) + "…";
            try
            {
                // Reading happens on a worker thread. The code after the await runs back on the UI
                // thread, where the model and controls are touched.
                var doc = await Task.Run(() => DxfFisier.Incarca(cale));
                bool dwg = DxfCititorUniversal.EsteDwg(cale);
                _caleDwg = dwg ? cale : null;
                _vm.Mode = mod;
                _vm.LoadDocument(doc, cale);
                // Clearing this flag makes FinalizeazaIncarcarea fit the view to the new drawing.
                _vedereInitializata = false;
                DupaIncarcareDocument();
                AplicaModul(mod);
                // The sector link is made only after the document is loaded and the mode applied.
                if (!standalone) LeagaDeSector(mod);
                StareSchimbata?.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus("Nu s-a putut deschide " + Path.GetFileName(cale) + ": " + ex.Message, Brushes.Red);
                return false;
            }
        }

        /// <summary>Leagă parcelele plansei de documentele CGXML ale sectorului; un fișier independent nu are legături.</summary>
        private void LeagaParcelele()
        {
            // A standalone file keeps no parcel links, so links left from an earlier sector are
            // cleared.
            if (_standalone) _vm.ParcelDocLinks.Clear();
            else _vm.LeagaParcelele(global::DocumentManager.CGDocManager.Instance.xmlDocList.Values, LayerConfig("layerName_parcele"), LayerConfig("layerName_nrcad"));
        }

        /// <summary>Reîncarcă desenul de pe disc, fără întrebări. Întoarce false dacă citirea a eșuat.</summary>
        public bool Reload()
        {
            if (CaleDocument == null) return false;
            try
            {
                // A drawing opened from DWG is reread from the DWG, not from the DXF path the
                // model holds.
                var doc = DxfFisier.Incarca(_caleDwg ?? CaleDocument);
                // This keeps the current zoom and pan over the reloaded drawing.
                _suppressZoomOnReload = true;
                _vm.LoadDocument(doc, CaleDocument);
                DupaIncarcareDocument();
                StareSchimbata?.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus("Reîncărcare eșuată: " + ex.Message, Brushes.Red);
                return false;
            }
        }

        /// <summary>Reîncarcă plansa de pe disc; cu <paramref name="intreaba"/>, doar după confirmare.</summary>
        private void ReincarcaPlansa(bool intreaba)
        {
            // Reload_Click carries the confirmation; the null arguments are not used for it.
            if (intreaba) Reload_Click(null, null);
            else Reload();
        }

        public void LeagaDeSector(EditorMode mod)
        {
            // The tab is marked as belonging to a sector before it subscribes to the group and
            // refreshes.
            _standalone = false;
            if (_vm.Mode != mod)
            {
                _vm.Mode = mod;
                AplicaModul(mod);
            }
            AbonareLaGrup();
            LaSchimbareaSectorului();
        }

        public void DesprindeDeSector()
        {
            DezabonareDeLaGrup();
            // A copy is walked because ScoateReferinta removes from the collection being iterated.
            foreach (var r in _vm.Referinte.ToList()) _vm.ScoateReferinta(r);
            _standalone = true;
            LaSchimbareaSectorului();
            DesenCVM();
        }

        /// <summary>Trece plansa pe alt sector al grupului.</summary>
        public Task<bool> TreciPeSectorAsync(string folder) => TreciPePlansaInrudita(folder);

        public bool ConfirmaInchiderea()
        {
            // Nothing modified means close without asking. Yes closes only if saving succeeds, No
            // closes and discards, and Cancel keeps the tab open.
            if (!IsModified) return true;
            var raspuns = StwMessageBox(NumeDocument + " are modificări nesalvate. Le salvăm?", "Închidere desen",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (raspuns == MessageBoxResult.Cancel) return false;
            if (raspuns == MessageBoxResult.No) return true;
            return Salveaza();
        }

        /// <summary>Salvează plansa și referințele, dacă sunt modificate. False dacă salvarea nu s-a făcut.</summary>
        public bool SalveazaDacaEModificat() => !IsModified || Salveaza();

        public void Elibereaza()
        {
            DezabonareDeLaGrup();
            // Any satellite tile load still running is cancelled.
            _satelliteCts?.Cancel();
            _vm.CommandManager.Clear();
        }

        public void FisierMutat(string caleNoua)
        {
            if (_vm.Document == null) return;
            _vm.FisierMutat(caleNoua);
            StareSchimbata?.Invoke();
        }

        /// <summary>Folderul sectorului din care e plansa, dacă e un sector; altfel null.</summary>
        private string? FolderulSectoruluiDocumentului()
        {
            var folder = Path.GetDirectoryName(CaleDocument ?? "");
            // Only a folder recognised as a sector is returned, in normalised form; a document
            // with no path yields null.
            return !string.IsNullOrEmpty(folder) && InfoSector.EsteSector(folder) ? InfoSector.Normalizeaza(folder) : null;
        }

        private bool EaAceeasiCale(string? a, string b) =>
            a != null && string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);

        /// <summary>DXF-ul intermediar scris la deschiderea unui DWG, în folderul temporar al programului.</summary>
        private static bool EaTemporaraGeneratDeAplicatie(string cale) =>
            cale.StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase);

        private void ActualizeazaCopieStandalone(EditorMode mod)
        {
            _standalone = true;
            AplicaModul(mod);
        }

        private MessageBoxResult StwMessageBox(string mesaj, string titlu, MessageBoxButton butoane, MessageBoxImage imagine)
        {
            var fereastra = Window.GetWindow(this);
            return fereastra != null
                ? MessageBox.Show(fereastra, mesaj, titlu, butoane, imagine)
                : MessageBox.Show(mesaj, titlu, butoane, imagine);
        }

        // ==================== REFERINȚE ====================

        /// <summary>Aduce în plansă sectorul rudă din folderul dat; o eroare se reține pentru el.</summary>
        private async Task AduceSectorulInrudit(string folder)
        {
            var info = InfoSector.Citeste(folder);
            if (info == null || !File.Exists(info.CalePlansa))
            {
                // Errors are kept per folder, with the folder compared case-insensitively. A later
                // error for the same folder replaces the earlier one.
                _eroriInrudite[folder] = "Desenul sectorului lipsește.";
                return;
            }
            // While the read runs, the folder is marked as loading and the group is told. The
            // finally block clears the mark on success and on failure.
            _seIncarca.Add(folder);
            TrimiteDeseneleGrupului();
            try
            {
                var stamp = DxfEditorViewModel.StampDisc(info.CalePlansa);
                var doc = await Task.Run(() => DxfFisier.Incarca(info.CalePlansa));
                // This is checked again after the await: meanwhile the same folder may have been
                // added, or the tab detached from the sector. In either case the loaded document
                // is dropped.
                if (_vm.Referinta(folder) == null && !_standalone)
                    _vm.AdaugaReferinta(new SectorReferit(info, doc, info.CalePlansa, stamp)
                    {
                        Traducere = new TraducereLayere(InfoSector.Citeste(_folderSector!)?.Roluri ?? new Dictionary<string, string>(), info.Roluri),
                    });
            }
            catch (Exception ex)
            {
                _eroriInrudite[folder] = ex.Message;
            }
            finally
            {
                _seIncarca.Remove(folder);
            }
        }

        /// <summary>După schimbarea referințelor: grupul, selectorul și panourile.</summary>
        private void DupaSchimbareaReferintelor()
        {
            TrimiteDeseneleGrupului();
            ActualizeazaSelectorulSector();
            ActualizeazaPanouri();
        }

        /// <summary>Golește tot ce e în curs pe canvas (lipiri, selecție, desenare).</summary>
        private void GolesteOperatiaCurenta()
        {
            AnuleazaOperatia();
            _vm.ClearSelection();
        }

        private void aN() => LaSchimbareaSectorului();

        private void V() => ActualizeazaPanouri();

        /// <summary>Selectorul de layer activ urmează layerul activ al modelului.</summary>
        private void ActualizeazaSelectorulLayerActiv()
        {
            cmbActiveLayer.ItemsSource = _vm.Layers;
            cmbActiveLayer.SelectedItem = _vm.ActiveLayer;
        }

        private void z() => UpdateUndoRedo();

        private RandSectorGrup RandPentruMembru(MembruGrup membru) => new(membru, _vm.Referinta(membru.Folder));

        /// <summary>Opțiunea selectorului care corespunde sectorului layerului activ.</summary>
        private bool EsteSectorulLayeruluiActiv(OptiuneSelector optiune) => optiune.Sector == _vm.ActiveLayer?.Referinta;

        // ==================== PANOURI ====================

        private void AplicaModul(EditorMode mod)
        {
            // Entering Viewer mode cancels any operation in progress and drops the tool.
            if (mod == EditorMode.Viewer)
            {
                AnuleazaOperatia();
                _vm.CurrentTool = EditorToolType.None;
            }
            ActualizeazaPanouri();
            ActualizeazaHint();
        }

        private void AlegeUnealta(EditorToolType unealta)
        {
            // Outside Editor mode only the Select tool can be chosen.
            if (_vm.Mode != EditorMode.Editor && unealta != EditorToolType.Select)
            {
                MessageManager.SendStatus("Disponibil doar în modul Editor.", Brushes.Orange);
                return;
            }
            AnuleazaOperatia();
            _vm.CurrentTool = unealta;
            ReseteazaTarla();
            ActualizeazaHint();
            DesenCVM();
        }

        private void ActualizeazaPanouri()
        {
            lstLayere.ItemsSource = null;
            // ItemsSource is cleared before it is reassigned so the list refreshes even when its
            // content is equal. Only the plan's own layers are listed, not those of referenced
            // sectors.
            lstLayere.ItemsSource = _vm.Layers.Where(l => l.Referinta == null).ToList();
            ActualizeazaSelectorulLayerActiv();
            ActualizeazaLayereleRude();
            UpdateUndoRedo();
            ReconstruiestePanoulProprietati();
            ScheduleAreasList();
            ActualizeazaBaraStare();
        }

        private void Layer_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is EditorLayer layer && sender is CheckBox cb)
            {
                // The lock checkbox is told apart only by its "Blocat" tooltip; every other
                // checkbox sets visibility. Changing that tooltip text changes the behaviour.
                if (cb.ToolTip as string == "Blocat") layer.IsLocked = cb.IsChecked == true;
                else layer.IsVisible = cb.IsChecked == true;
            }
            DesenCVM();
        }

        private void ActualizeazaBaraStare()
        {
            ReimprospateazaLabelRaster();
            // The zoom is shown relative to the initial zoom: initial 0.5 and current 0.75 give
            // ×150%. Nothing is shown until an initial zoom has been set.
            txtZoom.Text = _initialZoom > 0.0001 ? $"×{_vm.ZoomLevel / _initialZoom * 100:0.#}%" : "";
        }

        private void ActualizeazaHint()
        {
            // A read-only reason, when set, overrides every tool hint.
            txtHint.Text = MotivCitire ?? (_vm.Mode == EditorMode.Viewer ? "Mod citire: desenul nu se modifică." : _vm.CurrentTool switch
            {
                EditorToolType.DrawPolyline => "POLILINIE  |  Click = punct  |  Enter / dublu-click = gata  |  ESC = renunță",
                EditorToolType.DrawLine => "LINIE  |  Click = punct  |  Enter = gata  |  ESC = renunță",
                EditorToolType.DrawText => "TEXT  |  Click = locul textului",
                EditorToolType.Measure => "MĂSURARE  |  Click = punct  |  ESC = gata",
                EditorToolType.TarlaBalancer => HintTarla(),
                _ => "Click = selectare  |  tragere = mutare  |  Shift = lasso  |  Del = șterge  |  Ctrl+Z / Ctrl+Y",
            });
        }

        /// <summary>După o comandă: fila își reface titlul, panourile se reîmprospătează.</summary>
        private void ActualizeazaDupaModificare()
        {
            UpdateUndoRedo();
            StareSchimbata?.Invoke();
            if (_folderSector != null) TrimiteDeseneleGrupului();
            ScheduleAreasList();
        }

        private void FinalizeazaIncarcarea()
        {
            if (!_vedereInitializata) InitializeazaVedere();
            ActualizeazaHint();
            ActualizeazaBaraStare();
            DesenCVM();
        }

        private void OnCursorMoved()
        {
            if (_vm.Referinte.Count > 0)
            {
                // Hit-testing for the sector under the cursor is done only when sectors are
                // referenced.
                var sub = EntitateaDeSub(_cursorScreen);
                ActualizeazaSectorulCursorului(sub);
            }
        }

        private void UpdateVertexEditingHint()
        {
            if (_hoveredSegmentPoly != null)
                txtHint.Text = "Click pe segment = vertex nou  |  click pe vertex = mută vertexul";
        }

        private void UpdateLiveVertexInfo()
        {
            if (_stickyVertexPoly == null) return;
            var p = _stickyVertexPoly.Vertexes[_stickyVertexIndex].Position;
            txtHint.Text = FormattableString.Invariant($"VERTEX {_stickyVertexIndex + 1}: {p.X:F2}, {p.Y:F2}  |  Click = fixează  |  ESC = renunță");
        }

        private void ActualizeazaTextSatelit() => _ = IncarcaSateliteAsync();

        // Colorarea parcelelor legate: mai mari portocaliu, mai mici albastru, egale verde.
        private void ColoreazaArieDeLaAnexa()
        {
            foreach (var (poly, doc) in _vm.ParcelDocLinks)
            {
                var (sursa, tinta) = DxfEditorViewModel.ArieTinta(doc);
                // Parcels whose document gives no target area keep their colour.
                if (sursa == DxfEditorViewModel.SursaArieTinta.Niciuna) continue;
                var (arie, _) = _vm.AriaDeComparat(poly, doc, null);
                poly.Color = arie == tinta ? AciColor.Green : arie > tinta ? new AciColor(30) : AciColor.Cyan;
            }
        }

        private void SetNetCad()
        {
            DesenCVM();
            ScheduleAreasList();
        }

        private void ZoomPeEntitate(EditorEntity entitate) => QueryParcela(entitate);

        /// <summary>Numele layerului pentru un tip: valoarea din configurare pentru cheia dată, altfel cheia însăși.</summary>
        private static string NumeLayerTip(string cheie) =>
            ConfigLoader.Config.values.TryGetValue(cheie, out var v) && !string.IsNullOrWhiteSpace(v) ? v : cheie;

        /// <summary>Layerul ales: cel activ, dacă e al plansei; altfel primul cu numele dat.</summary>
        private string AlegeLayer(string titlu)
        {
            // The active layer is used only when it belongs to the plan. Otherwise the plan layer
            // named like the title is used, matched case-insensitively, or an empty name if none
            // exists.
            if (_vm.ActiveLayer is { Referinta: null } activ) return activ.Name;
            return _vm.Layers.FirstOrDefault(l => l.Referinta == null && string.Equals(l.Name, titlu, StringComparison.OrdinalIgnoreCase))?.Name ?? "";
        }

        private void AfiseazaRaportGeometriiIe(RezultatGeometriiIe rezultat, EntitatiGeometriiIe entitati, string folderIe) =>
            MessageManager.SendMessage($"Geometrii IE din {folderIe}: {rezultat.Terenuri.Count} terenuri din {rezultat.Fisiere} fișiere; " +
                $"{entitati.Noi.Count} entități noi, {entitati.Inlocuite.Count} înlocuite.", Brushes.Green);

        private void BtnGenereazaGeometriiIe_Click(object sender, RoutedEventArgs e) => GenereazaGeometriiIe();

        // ==================== IMPORT / LIPIRE ====================

        /// <summary>Se importă doar din desenele încărcate, altele decât acesta.</summary>
        private bool EsteSursaImport(DxfEditorView desen) => desen != this && desen._vm.Document != null;

        private void ImportaDinDesen(DxfEditorView desen)
        {
            // Inserts are left out. Clones are pasted, so the source tab's entities are not
            // shared.
            var entitati = FiltruSectorInrudit.Afisabile(desen._vm.Document!).Where(x => x is not Insert)
                .Select(x => (EntityObject)x.Clone()).ToList();
            // An empty source records no command.
            if (entitati.Count == 0) return;
            _vm.CommandManager.Execute(new PasteEntitiesCommand(_vm, entitati, null));
            ActualizeazaDupaModificare();
            DesenCVM();
            MessageManager.SendStatus($"Import: {entitati.Count} entități din {desen.NumeDocument}.", Brushes.Green);
        }

        private void ImportaDinFisier_Click(object sender, RoutedEventArgs e) => ImportaDinFisier();

        private void ImportaDinFisier()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Desene (*.dxf;*.dwg)|*.dxf;*.dwg" };
            if (dialog.ShowDialog(Window.GetWindow(this)) != true) return;
            try
            {
                var doc = DxfFisier.Incarca(dialog.FileName);
                var entitati = ClipboardDxfHelper.ExtractSupportedEntities(doc).Select(x => (EntityObject)x.Clone()).ToList();
                _vm.CommandManager.Execute(new PasteEntitiesCommand(_vm, entitati, null));
                ActualizeazaDupaModificare();
                DesenCVM();
                MessageManager.SendStatus($"Import: {entitati.Count} entități din {Path.GetFileName(dialog.FileName)}.", Brushes.Green);
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus("Import eșuat: " + ex.Message, Brushes.Red);
            }
        }

        private void MeniuLipeste_Click(object sender, RoutedEventArgs e) => IncepeLipireaLipita();

        private void MeniuLipestePeLoc_Click(object sender, RoutedEventArgs e) => PasteClipboard();

        /// <summary>Lipirea care urmează cursorul: entitățile se așază la click.</summary>
        private void IncepeLipireaLipita()
        {
            // Pasting needs Editor mode, an available clipboard and a destination sector that can
            // be drawn in.
            if (_vm.Mode != EditorMode.Editor || ClipboardIndisponibil() || !AlegeSectorDestinatie(out var sector)) return;
            _stickyPasteEntities = _vm.Clipboard.Select(x => (EntityObject)x.Clone()).ToList();
            // The centroid is the centre of the union of the entity bounds: X=10, W=20, Y=5, H=10
            // gives (20, 10). With no bounds it is the origin.
            var limite = Rect.Empty;
            foreach (var x in _stickyPasteEntities) limite.Union(DxfEditorViewModel.Limite(x));
            _stickyPasteCentroid = limite.IsEmpty ? new Point() : new Point(limite.X + limite.Width / 2, limite.Y + limite.Height / 2);
            _stickyPasteSector = sector;
            _isStickyPaste = true;
            canvasBorder.Focus();
            DesenCVM();
        }

        /// <summary>Sectorul în care se lipește: cel al layerului activ, dacă se poate desena în el.</summary>
        private bool AlegeSectorDestinatie(out SectorReferit? sector) => PoateDesenaInSectorulActiv(out sector);

        // ==================== PANOUL DE PROPRIETĂȚI ====================

        /// <summary>Reface panoul de proprietăți după selecția curentă.</summary>
        private void ReconstruiestePanoulProprietati()
        {
            if (stackProprietati == null) return;
            stackProprietati.Children.Clear();
            // Entries without a DXF entity are ignored for the panel.
            var selectate = _vm.GetSelectedEntities().Where(x => x.DxfEntity != null).ToList();
            if (selectate.Count == 0)
            {
                stackProprietati.Children.Add(Eticheta("Nimic selectat."));
                return;
            }
            stackProprietati.Children.Add(Eticheta(selectate.Count == 1 ? selectate[0].DxfEntity!.GetType().Name : selectate.Count + " entități"));
            bool editabil = _vm.Mode == EditorMode.Editor;

            var sp = new SelectionProperties
            {
                selected = selectate, view = this,
                texts = selectate.Select(x => x.DxfEntity).OfType<netDxf.Entities.Text>().ToList(),
                mtexts = selectate.Select(x => x.DxfEntity).OfType<MText>().ToList(),
            };
            // The layers offered come from the sector of the first selected entity.
            var layere = new ComboBox { ItemsSource = _vm.LayereleSectorului(selectate[0].Referinta).Select(l => l.NumeInDesen).ToList(), IsEnabled = editabil, Margin = new Thickness(0, 2, 0, 6) };
            // A layer is preselected only when all selected entities share it; otherwise the box
            // starts empty.
            if (selectate.All(sp.HasSameLayerAsFirst)) layere.SelectedItem = selectate[0].DxfEntity!.Layer?.Name;
            layere.SelectionChanged += (_, _) => { if (layere.SelectedItem is string nou) sp.ChangeLayer(nou); };
            stackProprietati.Children.Add(Eticheta("Layer"));
            stackProprietati.Children.Add(layere);

            var culori = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 6), IsEnabled = editabil };
            var byLayer = new Button { Content = "ByLayer", Padding = new Thickness(6, 2, 6, 2), Margin = new Thickness(0, 0, 4, 0) };
            byLayer.Click += sp.OnColorByLayerClick;
            var alege = new Button { Content = "Culoare…", Padding = new Thickness(6, 2, 6, 2) };
            alege.Click += sp.OnPickColorClick;
            culori.Children.Add(byLayer);
            culori.Children.Add(alege);
            stackProprietati.Children.Add(culori);

            if (sp.texts.Count + sp.mtexts.Count > 0)
                Camp("Înălțime", sp.GetCommonHeight(), sp.SetHeight, editabil);

            // Per-entity fields appear only for a single selection.
            if (selectate.Count != 1) return;
            switch (selectate[0].DxfEntity)
            {
                case netDxf.Entities.Text t:
                    var tp = new TextProperties { text = t, view = this };
                    CampText("Text", t.Value, v => { _vm.CommandManager.Execute(new EditTextValueCommand(_vm, t, v)); DesenCVM(); }, editabil);
                    Camp("X", tp.GetPosX(), tp.SetPosX, editabil);
                    Camp("Y", tp.GetPosY(), tp.SetPosY, editabil);
                    // Rotation has no setter, so it is shown read-only.
                    Camp("Rotație", tp.GetRotation(), null, false);
                    break;
                case MText m:
                    var mp = new MTextProperties { mtext = m, view = this };
                    CampText("Text", m.Value, v => { _vm.CommandManager.Execute(new EditMTextValueCommand(_vm, m, v)); DesenCVM(); }, editabil);
                    Camp("X", mp.GetPosX(), mp.SetPosX, editabil);
                    Camp("Y", mp.GetPosY(), mp.SetPosY, editabil);
                    Camp("Rotație", mp.GetRotation(), null, false);
                    break;
                case Line l:
                    var lp = new LineProperties { line = l, view = this };
                    Camp("Start X", lp.GetStartX(), lp.SetStartX, editabil);
                    Camp("Start Y", lp.GetStartY(), lp.SetStartY, editabil);
                    Camp("Sfârșit X", lp.GetEndX(), lp.SetEndX, editabil);
                    Camp("Sfârșit Y", lp.GetEndY(), lp.SetEndY, editabil);
                    break;
                case Polyline2D p:
                    stackProprietati.Children.Add(Eticheta(FormattableString.Invariant(
                        $"{p.Vertexes.Count} vârfuri{(p.IsClosed ? $", închisă, {DxfEditorViewModel.AriaPolilinie(p):F2} mp" : "")}")));
                    if (_vm.FindLinkedDoc(p) is { } doc)
                        PanouDosar(p, new DosarViewModel(doc), editabil);
                    break;
            }
        }

        /// <summary>Dosarul documentului legat de parcelă: actele, cu ștergere, și desfacerea legăturii.</summary>
        private void PanouDosar(Polyline2D poly, DosarViewModel dosar, bool editabil)
        {
            stackProprietati.Children.Add(Eticheta("Dosar " + dosar.NrDosar));
            var arata = new Button { Content = "Arată parcela", Padding = new Thickness(6, 2, 6, 2), Margin = new Thickness(0, 2, 0, 2) };
            arata.Click += new PolylineAction { view = this, poly = poly }.OnClick;
            stackProprietati.Children.Add(arata);
            var scope = new ActListScope { dosarVm = dosar, view = this };
            foreach (var act in dosar.Acte)
            {
                var rand = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
                var sterge = new Button { Content = "✕", Padding = new Thickness(4, 0, 4, 0), IsEnabled = editabil };
                sterge.Click += new ActRemoval { capturedAct = act, scope = scope }.OnRemoveClick;
                DockPanel.SetDock(sterge, Dock.Right);
                rand.Children.Add(sterge);
                rand.Children.Add(new TextBlock { Text = act.Text, TextWrapping = TextWrapping.Wrap, Foreground = (Brush)FindResource("TextPrimary") });
                stackProprietati.Children.Add(rand);
            }
            var desface = new Button { Content = "Scoate legătura cu dosarul", Padding = new Thickness(6, 2, 6, 2), Margin = new Thickness(0, 4, 0, 0), IsEnabled = editabil };
            desface.Click += new RestrictionRemoval { view = this, dosarVm = dosar, poly = poly }.OnRemoveRestrictionClick;
            stackProprietati.Children.Add(desface);
        }

        private TextBlock Eticheta(string text) => new()
        {
            Text = text, Margin = new Thickness(0, 4, 0, 0), TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)FindResource("TextSecondary"),
        };

        /// <summary>Un câmp numeric: Enter sau ieșirea din el aplică valoarea; setter-ul întoarce o eroare ori null.</summary>
        private void Camp(string titlu, double? valoare, Func<double, string>? setter, bool editabil)
        {
            // Values are shown with up to three decimals in invariant culture: 12.34567 shows as
            // 12.346.
            string text = valoare?.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) ?? "";
            CampText(titlu, text, setter == null ? null : s =>
            {
                // A comma is accepted as the decimal separator: "12,5" becomes 12.5.
                if (!double.TryParse(s.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v))
                {
                    MessageManager.SendStatus(titlu + ": valoare nenumerică.", Brushes.Orange);
                    return;
                }
                var eroare = setter(v);
                if (eroare != null) MessageManager.SendStatus(eroare, Brushes.Orange);
                DesenCVM();
                // The panel is rebuilt so the field shows the value actually in force, including
                // after a rejected one.
                ReconstruiestePanoulProprietati();
            }, editabil && setter != null);
        }

        private void CampText(string titlu, string valoare, Action<string>? setter, bool editabil)
        {
            stackProprietati.Children.Add(Eticheta(titlu));
            var tb = new TextBox { Text = valoare ?? "", IsReadOnly = !editabil };
            if (setter != null)
            {
                var legatura = new TextBoxCommitBinding { setter = setter, tb = tb, view = this, value = valoare };
                tb.KeyDown += legatura.OnKeyDown;
                tb.LostFocus += legatura.OnLostFocus;
            }
            stackProprietati.Children.Add(tb);
        }

        // ==================== MOUSE ====================

        private EditorEntity? EntitateaDeSub(Point ecran)
        {
            var p = _vm.ScreenToDxf(ecran.X, ecran.Y);
            // The tolerance is 6 screen pixels expressed in DXF units. At zoom 2 that is 3 units.
            double tol = 6 / _vm.ZoomLevel;
            EditorEntity? gasita = null;
            double minim = double.MaxValue;
            foreach (var x in _vm.Entities)
            {
                if (x.Bounds.IsEmpty || !_vm.EsteVizibila(x)) continue;
                var b = x.Bounds;
                b.Inflate(tol, tol);
                if (!b.Contains(p)) continue;
                double d = x.DxfEntity switch
                {
                    Polyline2D pl => DistantaLaPolilinie(pl, p),
                    Line l => DistantaLaSegment(p, new Point(l.StartPoint.X, l.StartPoint.Y), new Point(l.EndPoint.X, l.EndPoint.Y)),
                    _ => 0,
                };
                // A point inside a closed polyline counts as a hit at exactly tol. It still picks
                // the parcel, but any line or edge nearer than tol wins over the interior.
                if (x.DxfEntity is Polyline2D { IsClosed: true } inchisa && DxfEditorViewModel.IsPointInsideClosedPolyline(inchisa, p.X, p.Y))
                    d = Math.Min(d, tol);
                // The comparison is strict, so on equal distances the first entity in _vm.Entities
                // is kept.
                if (d <= tol && d < minim) (gasita, minim) = (x, d);
            }
            return gasita;
        }

        private static double DistantaLaPolilinie(Polyline2D p, Point x)
        {
            var v = p.Vertexes;
            double minim = double.MaxValue;
            // An open polyline has Count-1 segments. A closed one adds the segment from the last
            // vertex back to the first through the modulo. With no vertices, or one open vertex,
            // the loop does not run and MaxValue is returned, so the polyline is never picked.
            int n = p.IsClosed ? v.Count : v.Count - 1;
            for (int i = 0; i < n; i++)
                minim = Math.Min(minim, DistantaLaSegment(x, new Point(v[i].Position.X, v[i].Position.Y),
                    new Point(v[(i + 1) % v.Count].Position.X, v[(i + 1) % v.Count].Position.Y)));
            return minim;
        }

        private static double DistantaLaSegment(Point p, Point a, Point b)
        {
            var ab = b - a;
            // t is the projection of p onto the segment, clamped to the segment's ends. A segment
            // of near-zero length is measured from a. For a=(0,0), b=(10,0): p=(5,3) gives t=0.5
            // and distance 3; p=(-4,3) gives t=0 and distance 5.
            double t = ab.LengthSquared < 1e-18 ? 0 : Math.Clamp(Vector.Multiply(p - a, ab) / ab.LengthSquared, 0, 1);
            return (p - (a + ab * t)).Length;
        }

        /// <summary>Entitățile selectabile prinse de lasso-ul curent.</summary>
        private List<EditorEntity> GetVisiblePickedEntities()
        {
            _vm.UpdatePreviewHighlights(LassoScreen(), true);
            return _vm.Entities.Where(x => x.IsPreviewHighlighted).ToList();
        }

        /// <summary>Entitățile din dreptunghiul dat (ecran): trase spre stânga, cele atinse; spre dreapta, cele cuprinse.</summary>
        private List<EditorEntity> GetEntitiesInRect(Point a, Point b)
        {
            // Dragged right to left, the rectangle picks entities it touches; left to right, only
            // those it fully contains.
            _vm.UpdatePreviewHighlights(SelWindowQuad(a, b), b.X < a.X);
            return _vm.Entities.Where(x => x.IsPreviewHighlighted).ToList();
        }

        private Vector AutoPanAmount(Point p)
        {
            double w = canvasBorder.ActualWidth, h = canvasBorder.ActualHeight;
            // Within 16 px of an edge the view pans 8 px the other way: near the left edge dx is
            // +8, near the right edge -8.
            double dx = p.X < MargineAutoPan ? VitezaAutoPan : p.X > w - MargineAutoPan ? -VitezaAutoPan : 0;
            double dy = p.Y < MargineAutoPan ? VitezaAutoPan : p.Y > h - MargineAutoPan ? -VitezaAutoPan : 0;
            return new Vector(dx, dy);
        }

        private void CanvasBorder_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var p = e.GetPosition(canvasBorder);
            var dxf = _vm.ScreenToDxf(p.X, p.Y);
            // Zooming keeps the DXF point under the cursor fixed. Each wheel notch scales by 1.2
            // or 1/1.2, so one notch in and one out cancel. For example, a cursor at x=100 over
            // DXF x=30, zoomed from 2 to 2.4, gives PanX = 100 - 30*2.4 = 28.
            _vm.ZoomLevel *= e.Delta > 0 ? 1.2 : 1 / 1.2;
            _vm.PanX = p.X - dxf.X * _vm.ZoomLevel;
            // Y takes + where X takes -, because screen Y grows downward while DXF Y grows upward.
            _vm.PanY = p.Y + dxf.Y * _vm.ZoomLevel;
            DesenCVM();
            ActualizeazaBaraStare();
            if (_satelliteActive) ActualizeazaTextSatelit();
            e.Handled = true;
        }

        private void CanvasBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            canvasBorder.Focus();
            var p = e.GetPosition(canvasBorder);
            _cursorScreen = p;
            var dxf = _vm.ScreenToDxf(p.X, p.Y);
            var punct = _currentSnap?.Point ?? dxf;

            // && binds tighter than ||, so the middle button always pans. The right button pans
            // only when no sticky paste is pending; during a paste it falls through to the
            // non-left return and does nothing.
            if (e.ChangedButton == MouseButton.Middle || e.ChangedButton == MouseButton.Right && !_isStickyPaste)
            {
                _isPanning = true;
                _panStart = p;
                _panStartX = _vm.PanX;
                _panStartY = _vm.PanY;
                canvasBorder.CaptureMouse();
                return;
            }
            if (e.ChangedButton != MouseButton.Left) return;

            // The order decides precedence: a pending paste, then a sticky text or vertex move,
            // then text rotation, and only then the current tool.
            if (_isStickyPaste) { AsazaLipirea(punct); return; }
            if (_isStickyText || _isStickyVertex) { FixeazaMutareaLipita(); return; }
            if (IncepeRotireText(p)) { canvasBorder.CaptureMouse(); return; }

            switch (_vm.CurrentTool)
            {
                case EditorToolType.DrawLine:
                case EditorToolType.DrawPolyline:
                    if (!PoateDesenaInSectorulActiv(out _)) return;
                    _drawingPoints.Add(punct);
                    // A line ends at its second point; a polyline ends on a double click. The
                    // click that completes either one is added first.
                    if (e.ClickCount == 2 || _vm.CurrentTool == EditorToolType.DrawLine && _drawingPoints.Count == 2) TerminaDesenul();
                    DesenCVM();
                    return;
                case EditorToolType.DrawText:
                    AdaugaText(punct);
                    return;
                case EditorToolType.Measure:
                    _measurePoints.Add(punct);
                    DesenCVM();
                    return;
                case EditorToolType.TarlaBalancer:
                    ClickTarla(punct);
                    return;
            }

            // Rectangle selection takes two clicks, not a drag. This click closes the rectangle,
            // and Ctrl adds to the current selection.
            if (_isRectSelectWaitingSecondClick)
            {
                FinalizeazaSelectia(GetEntitiesInRect(SelRectStartScreen, p), Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
                _isRectSelectWaitingSecondClick = false;
                return;
            }

            // Vertexul unei polilinii selectate: pornește mutarea lui.
            if (_vm.Mode == EditorMode.Editor)
                foreach (var sel in _vm.Entities.Where(x => x.IsSelected && x.DxfEntity is Polyline2D && (x.Referinta == null || !x.Referinta.Blocat)))
                {
                    var poly = (Polyline2D)sel.DxfEntity!;
                    var (idx, _) = _vm.FindClosestVertex(poly, p, 12d);
                    if (idx < 0) continue;
                    _stickyVertexPoly = poly;
                    _stickyVertexIndex = idx;
                    _stickyVertexStart = poly.Vertexes[idx].Position;
                    _isStickyVertex = true;
                    UpdateLiveVertexInfo();
                    return;
                }

            var sub = EntitateaDeSub(p);
            if (sub != null && _vm.EsteSelectabila(sub))
            {
                // Without Ctrl, clicking an entity that is already selected keeps the selection,
                // so a multi-selection can be dragged together.
                if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && !sub.IsSelected) _vm.ClearSelection();
                _vm.SelectEntity(sub);
                if (_vm.Mode == EditorMode.Editor)
                {
                    _isDraggingEntity = true;
                    _dragConfirmed = false;
                    _dragStartScreen = p;
                    _dragStartDxf = dxf;
                    _liveDragDx = _liveDragDy = 0;
                    canvasBorder.CaptureMouse();
                }
                DesenCVM();
                return;
            }

            // Shift on empty space waits to choose a lasso; otherwise the first corner of a
            // selection rectangle is recorded.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                _isAwaitingSelectionMode = true;
                _selectionModeStartDxf = dxf;
                canvasBorder.CaptureMouse();
                return;
            }
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) _vm.ClearSelection();
            _selRectStartDxf = dxf;
            _isRectSelectWaitingSecondClick = true;
            DesenCVM();
        }

        private void CanvasBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(canvasBorder);
            if (_isPanning)
            {
                _isPanning = false;
                canvasBorder.ReleaseMouseCapture();
                if (_satelliteActive) ActualizeazaTextSatelit();
                return;
            }
            if (_isRotatingText)
            {
                FinalizeazaRotireText();
                canvasBorder.ReleaseMouseCapture();
                return;
            }
            if (_isDraggingEntity)
            {
                _isDraggingEntity = false;
                canvasBorder.ReleaseMouseCapture();
                // A drag with no movement records no command.
                if (_dragConfirmed && (_liveDragDx != 0 || _liveDragDy != 0))
                {
                    var mutate = _vm.GetSelectedEntities().Select(x => x.DxfEntity!).ToList();
                    // Entitățile sunt deja mutate; comanda le ia de la poziția de start.
                    foreach (var x in mutate) DxfEditorViewModel.OffsetEntity(x, -_liveDragDx, -_liveDragDy);
                    _vm.CommandManager.Execute(new MoveEntitiesCommand(_vm, mutate, _liveDragDx, _liveDragDy));
                    ActualizeazaDupaModificare();
                }
                _dragConfirmed = false;
                DesenCVM();
                return;
            }
            if (_isLassoSelect)
            {
                _isLassoSelect = false;
                canvasBorder.ReleaseMouseCapture();
                FinalizeazaSelectia(GetVisiblePickedEntities(), Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
                _lassoPointsDxf.Clear();
                return;
            }
            if (_isAwaitingSelectionMode)
            {
                _isAwaitingSelectionMode = false;
                canvasBorder.ReleaseMouseCapture();
            }
        }

        private void CanvasBorder_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_isRotatingText) AnuleazaRotireText();
        }

        private void FinalizeazaSelectia(List<EditorEntity> alese, bool adauga)
        {
            if (!adauga) _vm.ClearSelection();
            // Only selectable entities are kept, and the preview highlight is cleared afterwards.
            foreach (var x in alese.Where(_vm.EsteSelectabila)) x.IsSelected = true;
            _vm.UpdatePreviewHighlights(new List<EditorEntity>(), false);
            _vm.NotifySelectionChanged();
            DesenCVM();
        }

        private void TerminaDesenul()
        {
            // At least two points are needed; a single point is discarded. The points are cleared
            // in every case.
            if (_drawingPoints.Count >= 2 && _vm.ActiveLayer != null && PoateDesenaInSectorulActiv(out var sector))
            {
                // With a referenced sector as the destination, the entities go into that sector's
                // document; otherwise into the plan.
                var doc = sector?.Document ?? _vm.Document!;
                var layer = _vm.ActiveLayer.NumeInDesen;
                if (_vm.CurrentTool == EditorToolType.DrawLine)
                    _vm.CommandManager.Execute(new AddLinesCommand(_vm, _drawingPoints.ToList(), layer, doc));
                else
                {
                    var pl = new Polyline2D(_drawingPoints.Select(x => new Polyline2DVertex(x.X, x.Y)), false)
                    { Layer = doc.Layers[layer] ?? new netDxf.Tables.Layer(layer) };
                    _vm.CommandManager.Execute(new PasteEntitiesCommand(_vm, new List<EntityObject> { pl }, doc));
                }
                ActualizeazaDupaModificare();
            }
            _drawingPoints.Clear();
            DesenCVM();
        }

        private void AdaugaText(Point punct)
        {
            if (_vm.ActiveLayer == null || !PoateDesenaInSectorulActiv(out var sector)) return;
            var valoare = CerereTextDialog.Cere(Window.GetWindow(this), "Text nou", "Text:");
            // A cancelled or empty text adds nothing.
            if (string.IsNullOrEmpty(valoare)) return;
            var doc = sector?.Document ?? _vm.Document!;
            var layer = _vm.ActiveLayer.NumeInDesen;
            // New text gets a fixed height of 2.5.
            var text = new netDxf.Entities.Text(valoare, new Vector3(punct.X, punct.Y, 0), 2.5)
            { Layer = doc.Layers[layer] ?? new netDxf.Tables.Layer(layer) };
            _vm.CommandManager.Execute(new PasteEntitiesCommand(_vm, new List<EntityObject> { text }, doc));
            ActualizeazaDupaModificare();
            DesenCVM();
        }

        private void AsazaLipirea(Point punct)
        {
            if (_stickyPasteEntities == null || _stickyPasteCentroid is not { } c) return;
            // Everything shifts so the centroid lands on the click: a centroid of (20,10) and a
            // click at (100,50) shift by (80,40).
            foreach (var x in _stickyPasteEntities) DxfEditorViewModel.OffsetEntity(x, punct.X - c.X, punct.Y - c.Y);
            _vm.CommandManager.Execute(new PasteEntitiesCommand(_vm, _stickyPasteEntities, _stickyPasteSector?.Document));
            MessageManager.SendStatus($"Paste: {_stickyPasteEntities.Count} entități lipite.", Brushes.Green);
            _isStickyPaste = false;
            _stickyPasteEntities = null;
            ActualizeazaDupaModificare();
            ActualizeazaHint();
            DesenCVM();
        }

        /// <summary>Fixează textul ori vertexul mutat: mutarea devine o comandă anulabilă.</summary>
        private void FixeazaMutareaLipita()
        {
            if (_isStickyText && _stickyText != null)
            {
                // The command moves the text from the start to the new position. The text is put
                // back at the start first; otherwise start and end would coincide and undo would
                // have nothing to restore.
                var nou = _stickyText.Position;
                _stickyText.Position = _stickyStart;
                _vm.CommandManager.Execute(new MoveTextCommand(_vm, _stickyText, _stickyStart.X, _stickyStart.Y, nou.X, nou.Y));
            }
            else if (_isStickyText && _stickyMText != null)
            {
                // Same as for Text: MText is restored to the start so the command records the full
                // move.
                var nou = _stickyMText.Position;
                _stickyMText.Position = _stickyStart;
                _vm.CommandManager.Execute(new MoveMTextCommand(_vm, _stickyMText, _stickyStart.X, _stickyStart.Y, nou.X, nou.Y));
            }
            else if (_isStickyVertex && _stickyVertexPoly != null)
            {
                // The vertex is restored to its start before MoveVertexCommand applies the new
                // position, so the command's undo has the original to return to.
                var nou = _stickyVertexPoly.Vertexes[_stickyVertexIndex].Position;
                _stickyVertexPoly.Vertexes[_stickyVertexIndex].Position = _stickyVertexStart;
                _vm.CommandManager.Execute(new MoveVertexCommand(_vm, _stickyVertexPoly, _stickyVertexIndex, nou));
            }
            _isStickyText = _isStickyVertex = false;
            _stickyText = null;
            _stickyMText = null;
            _stickyVertexPoly = null;
            ActualizeazaDupaModificare();
            ActualizeazaHint();
            DesenCVM();
        }

        /// <summary>Renunță la orice operație în curs și pune la loc ce s-a mutat fără comandă.</summary>
        private void AnuleazaOperatia()
        {
            // Positions changed without a command are written back before the flags are reset,
            // since each restore checks its flag.
            if (_isStickyText)
            {
                if (_stickyText != null) _stickyText.Position = _stickyStart;
                if (_stickyMText != null) _stickyMText.Position = _stickyStart;
            }
            if (_isStickyVertex && _stickyVertexPoly != null)
                _stickyVertexPoly.Vertexes[_stickyVertexIndex].Position = _stickyVertexStart;
            // The live drag offset is reverted only once the drag was confirmed. The offsets are
            // zero at drag start.
            if (_isDraggingEntity && _dragConfirmed)
                foreach (var x in _vm.GetSelectedEntities()) DxfEditorViewModel.OffsetEntity(x.DxfEntity!, -_liveDragDx, -_liveDragDy);
            AnuleazaRotireText();
            _isStickyText = _isStickyVertex = _isStickyPaste = _isDraggingEntity = _dragConfirmed = false;
            _isLassoSelect = _isSelectionRect = _isRectSelectWaitingSecondClick = _isAwaitingSelectionMode = false;
            _stickyText = null;
            _stickyMText = null;
            _stickyVertexPoly = null;
            _stickyPasteEntities = null;
            _drawingPoints.Clear();
            _measurePoints.Clear();
            _measurePreview = null;
            _lassoPointsDxf.Clear();
            // The entity list is rebuilt from the document so it reflects positions written back
            // directly above.
            _vm.RebuildFromDocument();
            ActualizeazaHint();
            DesenCVM();
        }

        // ==================== TASTATURĂ ====================

        private void DxfEditorView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a TextBox, such as the property fields, are left alone so Delete,
            // Ctrl+Z and the others edit the text.
            if (e.OriginalSource is TextBox) return;
            bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
            bool shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            switch (e.Key)
            {
                case Key.Escape: AnuleazaOperatia(); _vm.ClearSelection(); break;
                // Guarded cases are tried in order. Enter in the tarla tool advances the tarla
                // even while drawing points exist.
                case Key.Enter when _vm.CurrentTool == EditorToolType.TarlaBalancer: AvanseazaTarla(null); break;
                case Key.Enter when _drawingPoints.Count > 0: TerminaDesenul(); break;
                case Key.Delete when _vm.Mode == EditorMode.Editor: DeleteSelection(); break;
                case Key.Z when ctrl: _vm.CommandManager.Undo(); DesenCVM(); break;
                case Key.Y when ctrl: _vm.CommandManager.Redo(); DesenCVM(); break;
                // Ctrl+Shift cases must precede the plain Ctrl case for the same key, or the Ctrl
                // case would catch them first.
                case Key.S when ctrl && shift: SalveazaDxfCa(); break;
                case Key.S when ctrl: Salveaza(); break;
                case Key.C when ctrl: CopySelection(); break;
                case Key.V when ctrl && shift: PasteClipboard(); break;
                case Key.V when ctrl: IncepeLipireaLipita(); break;
                case Key.A when ctrl: SelectAll(); break;
                case Key.F when ctrl: BtnSearch_Click(null, e); break;
                // Q has no modifier check, so Ctrl+Q cycles the snap too.
                case Key.Q: CycleSnap(); break;
                case Key.M when _vm.Mode == EditorMode.Editor: IncepeMutareaTextului(); break;
                // Keys not listed stay unhandled and reach other handlers.
                default: return;
            }
            e.Handled = true;
        }

        /// <summary>M pe un text selectat: textul urmează cursorul până la click.</summary>
        private void IncepeMutareaTextului()
        {
            // The first selected Text or MText not in a locked sector is moved.
            var sel = _vm.GetSelectedEntities().FirstOrDefault(x => x.DxfEntity is netDxf.Entities.Text or MText && (x.Referinta == null || !x.Referinta.Blocat));
            if (sel == null) return;
            _stickyText = sel.DxfEntity as netDxf.Entities.Text;
            _stickyMText = sel.DxfEntity as MText;
            // The filter above ensures one of the two is set; Text is checked first.
            _stickyStart = _stickyText?.Position ?? _stickyMText!.Position;
            _isStickyText = true;
            txtHint.Text = "MUTARE TEXT  |  Click = fixează  |  ESC = renunță";
        }

        // ==================== PARCELE LEGATE ====================

        /// <summary>Selectează parcela și o aduce în vedere.</summary>
        private void SelecteazaParcela(Polyline2D poly)
        {
            var entitate = _vm.Entities.FirstOrDefault(x => x.DxfEntity == poly);
            if (entitate == null) return;
            _vm.ClearSelection();
            // The selection is cleared even when the parcel cannot be selected, and the view still
            // zooms to it.
            if (_vm.EsteSelectabila(entitate)) _vm.SelectEntity(entitate);
            ZoomPeEntitate(entitate);
        }

        /// <summary>Desface legătura parcelei cu dosarul dat.</summary>
        private void DesfaLegaturaParcelei(Polyline2D poly, string nrDosar)
        {
            // The link is removed only while it still points to the same dosar, so a button left
            // from a dosar that was relinked does nothing.
            if (_vm.ParcelDocLinks.TryGetValue(poly, out var doc) && doc.NrDosar == nrDosar)
                _vm.ParcelDocLinks.Remove(poly);
        }

        private sealed partial class RestrictionRemoval
        {
            public DxfEditorView view;
            public DosarViewModel dosarVm;
            public Polyline2D poly;
        }

        /// <summary>Găzduiește desenul canvas-ului (un DrawingVisual) în arborele vizual.</summary>
        private sealed class GazdaCanvas : FrameworkElement
        {
            private readonly DrawingVisual _desen = new();

            public GazdaCanvas()
            {
                AddVisualChild(_desen);
                // The host takes no hits, so mouse events reach canvasBorder.
                IsHitTestVisible = false;
            }

            public DrawingContext RenderOpen() => _desen.RenderOpen();

            /// <summary>
            /// There is always exactly one visual child, so the index is not checked.
            /// </summary>
            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => _desen;
        }
    }

    /// <summary>Un rând din panoul sectoarelor: membrul grupului și, dacă e adus în plansă, referința lui.</summary>
    public sealed record RandSectorGrup(MembruGrup Membru, SectorReferit? Referinta)
    {
        /// <summary>
        /// A member counts as brought in when it has a reference in the plan.
        /// </summary>
        public bool EsteAdus => Referinta != null;
    }
}
