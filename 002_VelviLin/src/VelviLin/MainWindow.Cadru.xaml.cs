using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DocumentManager;
using VelviLin.Content;
using VelviLin.Core.CgxmlEditor.Validare;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.FileTree;
using VelviLin.Helpers;

namespace VelviLin
{
    /// <summary>Construirea ferestrei principale, starea ei și încărcarea districtului.</summary>
    public partial class MainWindow
    {
        // Arborele de fișiere: rădăcina, selecția, apăsarea în curs și lista de decupare/copiere.
        private FileTreeItem? _treeRoot;
        private readonly List<FileTreeItem> _selectedItems = new();
        private FileTreeItem? _currentItem;
        private FileTreeItem? _lastClickedItem;
        private FileTreeItem? _renamingItem;
        private FileTreeItem? _pressedItem;
        private Point? _dragStart;
        private bool _deferredSingleSelect;
        private bool _selectingFromCode;
        private readonly List<string> _clipboardPaths = new();
        private bool _clipboardIsCut;
        private uint _clipboardSequence;

        // Districtul deschis și încărcarea lui.
        private bool _districtOpen;
        private bool _districtLoading;
        private CancellationTokenSource? _anulareEroriCgxml;
        private VerificareSectorWindow? _verificareSector;

        /// <summary>Plafonul listelor de mesaje, ca în MessageManager.</summary>
        private const int MaxMessages = 1000;

        /// <summary>Câte documente numește confirmarea zonei intravilan; restul sunt numărate.</summary>
        private const int DocumenteListateLaConfirmare = 20;

        /// <summary>Rândurile listei de documente CGXML, câte unul pentru fiecare document încărcat.</summary>
        public ObservableCollection<CgxmlListEntry> CgxmlList { get; } = new();

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            DataContext = this;
            ConstruiesteMeniulUneltelor();
            VelviLin.Core.Sectoare.SectoareInrudite.Instance.CerereTrecere = SchimbaSectorulAsync;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _ = VerificaDupaIncarcareAsync();
        }

        /// <summary>Fereastra pentru dialogurile operațiilor pe sector.</summary>
        private Window? FereastraPrincipala() => this;

        #region Încărcarea districtului

        /// <summary>Cât ține o încărcare, fereastra nu primește comenzi, iar bara de stare spune ce se încarcă.</summary>
        private void SeteazaIncarcareDistrict(bool activ, string? titlu = null, string? detaliu = null)
        {
            _districtLoading = activ;
            mainContainer.IsEnabled = !activ;
            Mouse.OverrideCursor = activ ? Cursors.Wait : null;
            if (activ && titlu != null)
                MessageManager.SendStatus(detaliu == null ? titlu : $"{titlu} {detaliu}", Brushes.Yellow);
        }

        /// <summary>Închide vederile districtului anterior: arborele, selecția și lista de documente.</summary>
        private void InchideVederileDistrictului()
        {
            _districtOpen = false;
            ClearMultiSelection();
            _currentItem = _lastClickedItem = _renamingItem = null;
            _treeRoot = null;
            treeDistrict.ItemsSource = null;
            CgxmlList.Clear();
        }

        /// <summary>Citește configurarea districtului din <paramref name="cale"/> și documentele lui.</summary>
        private void CitesteDistrictul(string cale)
        {
            ConfigLoader.Config.Load(cale);
            IncarcaDocumenteleDistrictului();
        }

        private void IncarcaDocumenteleDistrictului() => CGDocManager.Initialize();

        /// <summary>Ultimul pas al încărcării: arborele, bara laterală, lista de documente și validarea lor.</summary>
        private async Task FinalizeazaIncarcareaAsync(int procent)
        {
            await ActualizareProgres(procent);
            _districtOpen = true;
            SelectFolderInTree(ConfigLoader.Config.districtPath);
            ComutaSidebar(true);
            _ = ActualizeazaEroriCgxmlAsync();
        }

        /// <summary>Păstrează doar ultimele <paramref name="maxim"/> mesaje din fiecare bară și anunță <paramref name="mesaj"/>.</summary>
        private void LimiteazaIstoricul(int maxim, string mesaj)
        {
            foreach (var lista in new[] { StatusBarMessages, MessageBarMessages })
                while (lista.Count > maxim)
                    lista.RemoveAt(0);
            MessageManager.SendStatus(mesaj, Brushes.Green);
        }

        /// <summary>Reîncărcarea închide întâi verificarea sectorului și fișierele CGXML ale sectorului.</summary>
        private bool PoateReincarca() => InchideVerificareSector() && InchideCgxmlSector();

        /// <summary>Reîmprospătează arborele (reconstruit din district, la cerere), lista de documente și bara laterală.</summary>
        private void ActualizeazaVederile(bool reconstruieste)
        {
            if (reconstruieste && _districtOpen)
                SelectFolderInTree(ConfigLoader.Config.districtPath);
            else
                RefreshFileTree();
            RefreshCgxmlList();
            ComutaSidebar(_districtOpen);
        }

        /// <summary>„Pagina start” apare în meniu doar cu un district deschis.</summary>
        private void ActualizeazaMeniurile()
        {
            optPaginaStart.Visibility = _districtOpen ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Aduce lista de documente la zi cu documentele încărcate, în ordinea ID-ului.</summary>
        public void RefreshCgxmlList()
        {
            var documente = CGDocManager.IsInitialized
                ? CGDocManager.Instance.xmlDocList.Values.OrderBy(d => d.ID).ToList()
                : new List<CGXmlDoc>();
            var existente = CgxmlList.ToDictionary(r => r.Id);
            CgxmlList.Clear();
            foreach (var doc in documente)
            {
                var rand = existente.GetValueOrDefault(doc.ID) ?? new CgxmlListEntry(doc.ID);
                rand.UpdateFrom(doc);
                CgxmlList.Add(rand);
            }
        }

        #endregion

        #region Arborele de fișiere

        /// <summary>Rădăcina, rădăcinile păstrate și fișierele de sistem (cu punct) nu se redenumesc, nu se șterg, nu se decupează.</summary>
        private bool IsRenameDeleteEligible(FileTreeItem item) =>
            !ReferenceEquals(item, _treeRoot) && !item.IsPersistedRoot && !IsSystemDotFile(item.FullPath);

        private bool CanDeleteSelection() =>
            GetSelectedOrCurrent() is { Count: > 0 } selectate && selectate.All(IsRenameDeleteEligible);

        private static bool IsSystemDotFile(string cale) => Path.GetFileName(Path.TrimEndingDirectorySeparator(cale)).StartsWith('.');

        /// <summary>Calea e chiar rădăcina arborelui ori un dosar care o cuprinde.</summary>
        private bool IsSourcePath(string cale) => _treeRoot != null && FileTreeService.IsSameOrInside(_treeRoot.FullPath, cale);

        /// <summary>Dosarul în care lucrează meniul contextual: dosarul comun al selecției, altfel rădăcina.</summary>
        private FileTreeItem GetContextMenuTargetFolder() => GetCommonFolder(GetSelectedOrCurrent());

        /// <summary>Editoarele deschise pe căile mutate trec pe căile noi.</summary>
        private void NotifyEditorPathsMoved(IEnumerable<(string Old, string New)> mutate)
        {
            foreach (var (vechi, nou) in mutate)
            {
                _gazdaPdf?.FisierMutat(vechi, nou);
                _gazdaDxf?.FisierMutat(vechi, nou);
                _gazdaCgxml?.FisierMutat(vechi, nou);
            }
        }

        /// <summary>Editoarele rămase pe fișiere care nu mai există sub <paramref name="cale"/> se închid.</summary>
        private void CloseEditorsUnder(string cale)
        {
            _gazdaPdf?.FisiereSterse([cale]);
            _gazdaDxf?.FisiereSterse([cale]);
            _gazdaCgxml?.FisiereSterse([cale]);
        }

        /// <summary>Dublu clic pe un fișier: se deschide cu unealta lui, altfel cu programul asociat.</summary>
        private void FileTreeItemDoubleClick(FileTreeItem item, bool dublu)
        {
            if (dublu)
                OpenActEditor(item, edit: false);
        }

        private void OpenActEditor(FileTreeItem item, bool edit)
        {
            if (FindToolForFile(item.FullPath) is { } unealta)
                OpenStandaloneFile(unealta, item.FullPath);
            else
                OpenFile(item.FullPath);
        }

        /// <summary>Fișierele de sub căile date deschise într-un editor: numele și dacă au modificări nesalvate.</summary>
        private List<(string, bool)> FindLinkedEntries(IReadOnlyCollection<string> cai)
        {
            var deschise = new List<IDocumentInFila>();
            if (_gazdaPdf != null) deschise.AddRange(_gazdaPdf.EditoareIn(cai));
            if (_gazdaDxf != null) deschise.AddRange(_gazdaDxf.EditoareIn(cai));
            if (_gazdaCgxml != null) deschise.AddRange(_gazdaCgxml.EditoareIn(cai));
            return deschise.Select(d => (Path.GetFileName(d.CaleDocument ?? ""), d.IsModified)).ToList();
        }

        /// <summary>Unește PDF-urile selectate într-un fișier nou, apoi îl deschide.</summary>
        private async void MergeFiles()
        {
            var fisiere = GetSelectedOrCurrent()
                .Where(i => !i.IsDirectory && i.FullPath.EndsWith(Strings.Extdsend, StringComparison.OrdinalIgnoreCase))
                .Select(i => i.FullPath).ToList();
            if (fisiere.Count < 2) return;

            var salvare = new Microsoft.Win32.SaveFileDialog
            {
                Filter = baa.cal.nu(),
                FileName = Path.GetFileNameWithoutExtension(fisiere[0]) + baa.cal.Bfs(),
                InitialDirectory = Path.GetDirectoryName(fisiere[0]),
                OverwritePrompt = true
            };
            if (salvare.ShowDialog(this) != true) return;
            string cale = salvare.FileName;
            try
            {
                await Task.Run(() => VelviLin.Core.PdfEditor.Motor.ScriitorPdf.ScrieFisier(cale,
                    VelviLin.Core.PdfEditor.Motor.ScriitorPdf.Uneste(fisiere.Select(File.ReadAllBytes).ToList())));
                RefreshParentFolder(cale);
                if (FindToolForFile(cale) is { } unealta)
                    OpenStandaloneFile(unealta, cale);
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus(baa.cal.Bfu() + ex.Message, Brushes.Red);
            }
        }

        #endregion

        #region Gazdele editoarelor

        /// <summary>Desenul activ din gazda DXF, dacă e deschisă.</summary>
        private DxfEditorView? PlansaDxfActiva() => _gazdaDxf?.Activ;

        /// <summary>Desenul sectorului se deschide ca editor; celelalte, după regulile gazdei.</summary>
        private EditorMode? ModEditorPentruCaleDxf(string cale) => EsteFisierulSectorului(cale) ? EditorMode.Editor : null;

        private void OnGazdaFileSchimbate() => RefreshCgxmlList();

        /// <summary>Rândul documentului din fila CGXML activă e marcat activ în listă.</summary>
        private void OnGazdaCgxmlActivSchimbat()
        {
            int? activ = _gazdaCgxml?.IdSectorActiv;
            foreach (var rand in CgxmlList)
                rand.IsActive = rand.Id == activ;
        }

        /// <summary>Fereastra de verificare s-a închis: poate fi deschisă din nou.</summary>
        private void OnVerificareSectorClosed(object? sender, EventArgs e) => _verificareSector = null;

        #endregion
        #region Erorile CGXML ale sectorului

        private readonly EroriSectorCgxml _eroriCgxml = new();

        /// <summary>Starea validării, sub arbore: textul, culoarea lui (implicit cea a erorilor) și detaliul din tooltip.</summary>
        private void AfiseazaStareEroriCgxml(string text, Brush? culoare, string? detaliu)
        {
            txtCgxmlErori.Text = text;
            txtCgxmlErori.Foreground = culoare ?? Brushes.OrangeRed;
            txtCgxmlErori.ToolTip = detaliu;
            txtCgxmlErori.Visibility = Visibility.Visible;
        }

        /// <summary>Fiecare rând al listei primește numărul de erori blocante; sub arbore apar documentele cu erori.</summary>
        private void AfiseazaEroriCgxml(IReadOnlyList<EroriDocument> erori)
        {
            var peDocument = erori.GroupBy(e => e.Id).ToDictionary(g => g.Key, g => g.Sum(e => e.Blocante));
            foreach (var rand in CgxmlList)
                rand.ErorileBlocante = peDocument.GetValueOrDefault(rand.Id);

            if (erori.Count == 0)
            {
                txtCgxmlErori.Visibility = Visibility.Collapsed;
                return;
            }
            AfiseazaStareEroriCgxml($"Documente cu erori: {peDocument.Count}", null,
                string.Join(Environment.NewLine, erori.Select(e => $"{e.Id}: {e.Mesaj}")));
        }

        /// <summary>Rezultatul validării în bara de stare; fără regulile editorului s-a verificat doar structura.</summary>
        private void AnuntaEroriCgxml(IReadOnlyList<EroriDocument> erori, bool cuReguliEditor)
        {
            string text = $"Validare CGXML încheiată: {erori.Select(e => e.Id).Distinct().Count()} documente cu erori"
                          + (cuReguliEditor ? "." : " (fără regulile editorului).");
            MessageManager.SendStatus(text, erori.Count == 0 ? Brushes.Green : Brushes.Orange);
        }

        #endregion
    }
}
