/*
 * Core of the PDF editor control. It holds the state that the editor's handlers read and write:
 * the view model, the page selection, thumbnail frames, annotation and signature caches, search
 * results, drag tracking and toolbar flags. The constructor subscribes to the viewer's events and
 * applies the initial style, the thumbnail-width label and the Citire mode. LoadFile records the
 * requested path and starts loading without waiting for it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Core.PdfEditor.Semnare;

namespace VelviLin.Content
{
    /// <summary>Modul de lucru al editorului PDF.</summary>
    public enum ModLucru { Citire, Organizare, Adnotare }

    /// <summary>Fila panoului lateral.</summary>
    public enum FilaLaterala { Pagini, Cuprins, Comentarii, Semnaturi }

    /// <summary>
    /// Editorul PDF: constructorul, câmpurile și starea comune părților lui.
    /// </summary>
    public partial class PdfEditorView : UserControl, IDocumentInFila
    {
        /// <summary>
        /// IsModified reads straight through to this view model, so the editor keeps no modified
        /// flag of its own.
        /// </summary>
        private readonly PdfEditorViewModel _vm = new();
        /// <summary>
        /// A HashSet, so selecting the same page twice leaves a single entry.
        /// </summary>
        private readonly HashSet<PdfPageItem> _selectie = new();
        /// <summary>
        /// Looks up the Border that frames each page's thumbnail.
        /// </summary>
        private readonly Dictionary<PdfPageItem, Border> _cadreMiniaturi = new();

        private ModLucru _mod = ModLucru.Citire;
        private UneltaAdnotare _unealta = UneltaAdnotare.Selectare;
        private bool _ocupat;
        private bool _eliberat;
        private string _caleCeruta;
        private bool _sincronizare;

        private Dictionary<PdfPageItem, List<AdnotareStraina>> _straine = new();
        private bool _strainePreluate;
        private List<StareSemnatura> _semnaturi = new();
        private bool _semnaturiVerificate;

        /// <summary>
        /// Each search hit is stored as a page plus a start offset and a length within that page.
        /// </summary>
        private List<(PdfPageItem pagina, int inceput, int lungime)> _rezultateCautare = new();
        /// <summary>
        /// -1 means there is no current hit, and it matches the empty result list.
        /// </summary>
        private int _rezultatCurent = -1;
        private bool _cautareDeschisa;
        private DispatcherTimer _temporizatorCautare;

        private DispatcherTimer _thumbSizeDebounceTimer;
        private CancellationTokenSource _ctsMiniaturi;
        private PdfPageItem _ancoraSelectie;
        private Border _dragSource;
        private Point _dragStartPoint;
        private bool _isDragging;
        private PdfPageItem _paginaApasata;
        private bool _selectatLaApasare;

        private List<TextBlock> _etichete;
        private List<FrameworkElement> _optionale;
        private bool _aseazaBara;
        private bool _actualizareProprietati;
        private bool _stampilaCuData;

        public bool IsModified => _vm.IsModified;

        /// <summary>Titlul, starea de modificare ori calea s-au schimbat.</summary>
        public event Action StareSchimbata;

        /// <summary>Documentul nu s-a putut deschide; mesajul (null = fără mesaj) pentru gazdă.</summary>
        public event Action<string> DeschidereEsuata;

        public PdfEditorView()
        {
            // This must run before the named controls (vizualizator, txtThumbSize,
            // sliderThumbSize) are touched, because WPF only assigns them here.
            InitializeComponent();
            vizualizator.PaginaCurentaSchimbata += ActualizeazaPaginaCurenta;
            vizualizator.ZoomSchimbat += ActualizeazaZoom;
            vizualizator.SelectieAdnotariSchimbata += ActualizeazaPanouri;
            vizualizator.AdnotariSchimbate += ReimprospateazaDupaComanda;
            vizualizator.UneltaFolosita += RevinoLaSelectare;
            vizualizator.CerereEditare += DeschidePaginaInAdnotare;
            // The viewer style starts from the initial tool, which is Selectare.
            vizualizator.Stil = StilCurent(_unealta);
            // LatimeMiniatura truncates the slider's double value, so 120.7 gives the label "120"
            // followed by the suffix.
            txtThumbSize.Text = LatimeMiniatura + Texte.SufixLatimeMiniatura();
            AplicaMod(ModLucru.Citire);
        }

        /// <summary>Încarcă PDF-ul de pe cale; eșecul se anunță prin <see cref="DeschidereEsuata"/>.</summary>
        public void LoadFile(string cale)
        {
            _caleCeruta = cale;
            // The task is discarded rather than awaited, so LoadFile returns at once and any
            // exception stays inside the task. _caleCeruta is assigned before the call, so it
            // already holds the path when loading begins.
            _ = IncarcaDinCale(cale);
        }

        /// <summary>Lățimea miniaturilor, în pixeli, după cursor.</summary>
        private int LatimeMiniatura => (int)sliderThumbSize.Value;

        /// <summary>Alege unealta de adnotare a butonului (Tag = numele uneltei).</summary>
        private void Unealta_Click(object sender, RoutedEventArgs e)
        {
            // Only a ToggleButton whose Tag is a string naming an enum member selects a tool. The
            // default Enum.TryParse is case-sensitive, and any other sender or name is ignored.
            if (sender is ToggleButton { Tag: string nume } && Enum.TryParse(nume, out UneltaAdnotare u))
                SelecteazaUnealta(u);
        }
    }
}
