/*
 * Runs a guided check of a sample of CF documents that are already loaded in memory. On load it
 * collects the part-III sources on a background task, builds a sampling plan and, when a
 * comparator is supplied, compares the sampled documents and their group partners. It then fills a
 * filterable list in which the paired group stands in for its members. Choosing a list item drives
 * the details panel, the PDF editor and, when asked for, the DXF viewer, and every switch first
 * asks the open PDF editor to confirm closing. Changes on any item mark the report as not
 * exported, and closing then offers an export.
 */
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DocumentManager;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.Verificare;
using VelviLin.Helpers;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Preset = PresetManager.ComparatieImportIE;

namespace VelviLin.Content;

/// <summary>
/// Verificarea cu asistent a CF-urilor eșantionate dintr-un lot: planul de eșantionare, parcurgerea fișelor
/// cu PDF-ul sau DXF-ul alături și exportul raportului.
///
/// Lucrează cu documentele deja deschise, în memorie — niciun fișier nu e scris în afară de raportul în sine.
/// </summary>
public partial class VerificareSectorWindow : MetroWindow
{
    /// <summary>
    /// The comparator reports progress as a count of compared documents, which is shown against the
    /// total. Each returned preset is matched back to its document through Doc.ID.
    /// </summary>
    public delegate List<Preset> ComparatorIe(IEnumerable<CGXmlDoc> documente, IProgress<int> progres, CancellationToken anulare);

    private readonly IReadOnlyDictionary<int, CGXmlDoc> _documente;
    private readonly PotrivirePdf _pdf;
    private readonly ModEsantion _mod;
    private readonly double _valoare;
    private readonly ComparatorIe? _compara;
    private readonly string? _folderIe;
    private readonly string _uat;
    private readonly string _sector;
    private readonly Random _aleator;
    /// <summary>
    /// Cancelled when the window closes; its token is passed to the load and comparison tasks so
    /// that closing ends them.
    /// </summary>
    private readonly CancellationTokenSource _anulare = new();

    /// <summary>
    /// Stays null until loading finishes, and the summary does nothing while it is null.
    /// </summary>
    private PlanVerificare? _plan;
    private List<CgxmlVerificatVM> _cgxml = [];
    private ICollectionView? _vedere;
    /// <summary>
    /// The CF whose PDF, DXF and mention are shown. It differs from _alesLista when the group is
    /// chosen, because it then holds the chosen member.
    /// </summary>
    private CgxmlVerificatVM? _ales;
    /// <summary>Lista, cu grupul-pereche, în ordinea ei.</summary>
    private List<object> _elemente = [];
    /// <summary>
    /// Elementul ales în listă: un <see cref="CgxmlVerificatVM"/>, ori grupul-pereche, ori null (lista nu e gata
    /// încă, ori e goală). Tot ce depinde de selecție — PDF-ul, DXF-ul, detaliile — se mută cu el *o singură dată*,
    /// la schimbarea efectivă; o filtrare ulterioară nu mai relansează browser-ul.
    /// </summary>
    private object? _alesLista;
    /// <summary>
    /// At most one pair group is built, in Arata; this is null when none forms.
    /// </summary>
    private GrupCgxmlVM? _grup;
    private PdfEditorView? _editorPdf;
    private DxfEditorView? _vedereDxf;
    /// <summary>CF-ul al cărui DXF e în browser — ca schimbarea radioului să nu reîncarce ce e deja pe ecran.</summary>
    private CgxmlVerificatVM? _dxfPentru;
    /// <summary>Revenirea la selecția anterioară după o navigare refuzată e în curs.</summary>
    private bool _revineLaSelectie;
    /// <summary>
    /// Set only at the end of Arata. Filter, view, export and closing handlers check it so that
    /// events raised before the list exists do nothing.
    /// </summary>
    private bool _gata;
    /// <summary>Raportul s-a schimbat de la ultima scriere în fișier.</summary>
    private bool _neexportat;

    /// <param name="compara">
    /// Comparatorul PDF↔XML pentru CF-urile eșantionate; fără el, eșantionul rămâne fără comparații.
    /// </param>
    public VerificareSectorWindow(IReadOnlyDictionary<int, CGXmlDoc> documente, PotrivirePdf pdf, ModEsantion mod,
        double valoare, ComparatorIe? compara, string? folderIe, string uat, string sector,
        Random? aleator = null)
    {
        InitializeComponent();

        _documente = documente;
        _pdf = pdf;
        _mod = mod;
        _valoare = valoare;
        _compara = compara;
        _folderIe = folderIe;
        _uat = uat;
        _sector = sector;
        // Passing a specific instance lets the caller fix the sample that Planifica draws.
        _aleator = aleator ?? Random.Shared;

        Title = string.IsNullOrWhiteSpace(sector) ? "Verificare CF-uri" : "Verificare CF-uri — " + sector;
        Loaded += OnLoaded;
        Closing += OnClosing;
        // Closed fires only if OnClosing did not cancel, so the editors are released only once the
        // window is really gone.
        Closed += (_, _) => { _anulare.Cancel(); _editorPdf?.Elibereaza(); _editorPdf = null; ElibereazaDxf(); };
    }

    /// <summary>CF-urile eșantionate, în ordinea planului (și în care se exportă).</summary>
    internal IReadOnlyList<CgxmlVerificatVM> Cgxml => _cgxml;
    /// <summary>Lista, cu grupul-pereche în locul membrilor lui — ceea ce umple <c>listaCgxml</c>.</summary>
    internal IReadOnlyList<object> Elemente => _elemente;
    /// <summary>Grupul-pereche, dacă s-a format unul — pentru auto-test.</summary>
    internal GrupCgxmlVM? Grup => _grup;
    internal PlanVerificare? Plan => _plan;
    internal bool Gata => _gata;

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the window is re-shown; unsubscribing keeps the sample from
        // being planned twice.
        Loaded -= OnLoaded;
        var anulare = _anulare.Token;
        try
        {
            // The values and the folder are copied into locals first, so the thread-pool lambda
            // captures plain values.
            var documente = _documente.Values.ToList();
            var folderIe = _folderIe;
            var sursa = await Task.Run(() => VerificareSector.CuParteaIII(documente, folderIe, anulare), anulare);
            // The window may have closed during the await; stop before touching any control.
            if (!IsLoaded) return;

            // The planner receives the IDs of documents that GrupFaraDosarIe accepts as eligible.
            var eligibile = _documente.Values.Where(GrupFaraDosarIe.Eligibil)
                                     .Select(d => d.ID).ToHashSet();
            _plan = VerificareSector.Planifica(_pdf, sursa, _mod, _valoare, _aleator, eligibile);
            var comparatii = await SimuleazaPeEsantionAsync(_plan, anulare);
            if (!IsLoaded) return;
            Arata(_plan, comparatii);
        }
        catch (OperationCanceledException) { /* fereastra s-a închis în timpul încărcării */ }
        catch (Exception ex)
        {
            // On failure _gata stays false, so filtering, view switching and exporting stay inert.
            txtIncarcare.Text = "Verificarea n-a mers: " + ex.Message;
            progresIncarcare.Visibility = Visibility.Collapsed;
            txtRezumat.Text = "Verificarea n-a putut fi făcută.";
        }
    }

    /// <summary>
    /// Comparația PDF ↔ CG.XML, doar pe CF-urile eșantionate care au IE, împreună cu celelalte părți cu IE ale
    /// grupurilor lor; rezultatele se păstrează doar pentru CF-urile din eșantion.
    /// <see cref="_compara"/> null → fără comparații.
    /// </summary>
    private async Task<Dictionary<int, Preset>> SimuleazaPeEsantionAsync(PlanVerificare plan, CancellationToken anulare)
    {
        var comparatii = new Dictionary<int, Preset>();
        // With no comparator, every VM is later built with a null comparison.
        if (_compara is null) return comparatii;
        // Drops plan entries that have no loaded document or a blank effective IE. The Cast only
        // narrows the type after the null filter.
        var documente = plan.Elemente.Select(f => _documente.GetValueOrDefault(f.Id))
                                     .Where(d => d is not null && !string.IsNullOrWhiteSpace(d.IeEfectiv))
                                     .Cast<CGXmlDoc>().ToList();
        if (documente.Count == 0) return comparatii;

        // Keyed by ID so that a document that is both sampled and a group part is compared once.
        // For example, samples 12 and 15 in a group with part 20 give entries 12, 15 and 20, so
        // the total is 3.
        var toate = new Dictionary<int, CGXmlDoc>();
        foreach (var d in documente)
        {
            toate[d.ID] = d;
            // Group partners are added only when CGDocManager is initialized; otherwise only the
            // sampled documents are compared.
            var grup = CGDocManager.IsInitialized ? CGDocManager.Instance.GrupPentru(d) : null;
            if (grup is not null) foreach (var s in grup.Parti.Where(p => !string.IsNullOrWhiteSpace(p.IeEfectiv))) toate[s.ID] = s;
        }
        int total = toate.Count;

        progresIncarcare.IsIndeterminate = false;
        progresIncarcare.Maximum = Math.Max(1, total);
        txtIncarcare.Text = "Comparație PDF ↔ CG.XML pentru " + documente.Count + " " + (documente.Count == 1 ? "CF" : "CF-uri") + " (eSolutions și OCPI)…";
        // The Progress is created on the UI thread, so its callback runs there and may set the
        // controls.
        var progres = new Progress<int>(i =>
        {
            progresIncarcare.Value = i;
            txtIncarcare.Text = "Comparație " + i + " / " + total;
        });
        var compara = _compara;
        var mostra = toate.Values.ToList();
        var rezultate = await Task.Run(() => compara(mostra, progres, anulare), anulare);
        var dinVerificare = documente.Select(d => d.ID).ToHashSet();
        // Results for group partners outside the sample are dropped. If one ID comes back twice,
        // the last preset wins.
        foreach (var preset in rezultate.Where(f => dinVerificare.Contains(f.Doc.ID)))
            comparatii[preset.Doc.ID] = preset;
        return comparatii;
    }

    private void Arata(PlanVerificare plan, Dictionary<int, Preset> comparatii)
    {
        // VMs keep plan order and skip plan entries whose ID has no loaded document. Each one
        // subscribes to Schimbat.
        _cgxml = plan.Elemente.Where(e => _documente.ContainsKey(e.Id))
                              .Select(e => new CgxmlVerificatVM(e, _documente[e.Id],
                                  comparatii.GetValueOrDefault(e.Id), PartiImobil.Din(_documente[e.Id]))).ToList();
        foreach (var c in _cgxml) c.Schimbat += CgxmlSchimbat;

        _elemente = _cgxml.Cast<object>().ToList();

        // Group members leave the list and the group takes the place of the first member. With
        // [A,B,C,D] and members B and D, primul is 1, the rest is [A,C], and the list becomes
        // [A,G,C].
        var docGrupul = GrupFaraDosarIe.Construieste(_cgxml.Select(c => c.Doc));
        if (docGrupul is not null)
        {
            _grup = new GrupCgxmlVM(docGrupul, _cgxml.ToDictionary(c => c.Id));
            var inGrup = docGrupul.Membri.Select(m => m.Doc.ID).ToHashSet();
            int primul = _cgxml.FindIndex(c => inGrup.Contains(c.Id));
            _elemente = _cgxml.Where(c => !inGrup.Contains(c.Id)).Cast<object>().ToList();
            _elemente.Insert(Math.Min(primul, _elemente.Count), _grup);
        }

        // Refresh on this view re-runs Potriveste over _elemente.
        _vedere = CollectionViewSource.GetDefaultView(_elemente);
        _vedere.Filter = Potriveste;
        listaCgxml.ItemsSource = _vedere;

        _gata = true;
        suprapunereIncarcare.Visibility = Visibility.Collapsed;
        // The report can be exported once the sample is ready, even when it has no CFs.
        btnExporta.IsEnabled = true;
        ActualizeazaRezumatul();

        if (_cgxml.Count == 0)
        {
            txtFaraSelectie.Text = "Eșantionul n-are niciun CF verificabil — poți exporta raportul gol (pct. 7 din check-list).";
            txtListaGoala.Visibility = Visibility.Visible;
            return;
        }

        // This raises ListaSelectiaSchimbata, which loads the first item's panels and PDF.
        listaCgxml.SelectedIndex = 0;
        listaCgxml.Focus();
    }

    private void CgxmlSchimbat()
    {
        // Any change after an export makes closing prompt for a new export.
        _neexportat = true;
        ActualizeazaRezumatul();
    }

    private void ActualizeazaRezumatul()
    {
        if (_plan is null) return;

        int esantion = _plan.InEsantion, partea = _plan.CuParteaIII;
        // In Numar mode the population is shown as a count; otherwise the percentage is shown
        // first. With 12.5 and 80 the text is "12.5 % · 80 CF", and 10 prints as "10" because 0.##
        // drops trailing zeros.
        string cerut = (_mod == ModEsantion.Numar ? $"{_plan.Populatie} CF-uri"
                     : $"{_valoare:0.##} % · {_plan.Populatie} CF")
                     + (_plan.FaraDosarIe > 0 ? " (caii-only-PDF, fără format IE, neverificabili)" : "");
        int faraIe = _plan.FaraDosarIe;

        txtRezumat.Text = $"{esantion} {(esantion == 1 ? "CF" : "CF-uri")} în eșantion.  Cerut: {cerut}."
            + $"  {partea} CF-uri cu partea III (extrase) compulsată."
            + (faraIe > 0 ? $"  {faraIe} identificatori în grupul-pereche." : "");

        // Vazut counts the items opened so far, and AreMentiune counts those with a saved mention.
        int verificate = _cgxml.Count(c => c.Vazut);
        int cuMentiune = _cgxml.Count(c => c.AreMentiune);
        txtProgres.Text = $"{verificate} / {_cgxml.Count} CF-uri parcurse · {cuMentiune} cu mențiuni salvate.";
        if (_pdf.Necorelate.Count > 0)
            txtProgres.Text += $" · {_pdf.Necorelate.Count} identificator(i) PDF fără CF-ul corespunzător.";
    }

    private void CautareSchimbata(object sender, TextChangedEventArgs e) => ReaplicaFiltrul();
    private void FiltruSchimbat(object sender, RoutedEventArgs e) => ReaplicaFiltrul();

    /// <summary>
    /// Reaplică filtrul și păstrează ce e ales atunci când e încă vizibil: o tastă în căutare nu mai mută tot ecranul.
    /// </summary>
    private void ReaplicaFiltrul()
    {
        if (!_gata || _vedere is null) return;
        _vedere.Refresh();
        txtListaGoala.Visibility = _vedere.IsEmpty ? Visibility.Visible : Visibility.Collapsed;
        // Only scrolls back to the chosen item when it is still visible; the selection itself is
        // left alone, so the PDF is not reloaded.
        if (_alesLista is not null && _vedere.Cast<object>().Contains(_alesLista))
            listaCgxml.ScrollIntoView(_alesLista);
    }

    /// <summary>Un element al listei efective: eșantion (<see cref="CgxmlVerificatVM"/>) și/sau pereche (<see cref="GrupCgxmlVM"/>).</summary>
    private bool Potriveste(object o)
    {
        // The text is trimmed, and an empty filter lets every item pass the text test.
        string filtru = txtCautare.Text?.Trim() ?? "";
        if (o is GrupCgxmlVM grup)
        {
            // With "only mentions" on, an item without a mention is hidden unless it is the
            // current choice, so the item being edited stays in place.
            if (chkDoarMentiuni.IsChecked == true && !grup.AreMentiune && !ReferenceEquals(grup, _alesLista)) return false;
            return filtru.Length == 0 || grup.Contine(filtru);
        }
        if (o is not CgxmlVerificatVM c) return false;
        if (chkDoarMentiuni.IsChecked == true && !c.AreMentiune && !ReferenceEquals(c, _alesLista)) return false;
        // Case-insensitive substring match on ID, IE or file number; for example "12" matches ID
        // 3120.
        return filtru.Length == 0 || c.Id.ToString().Contains(filtru, StringComparison.OrdinalIgnoreCase)
                                  || c.Ie.Contains(filtru, StringComparison.OrdinalIgnoreCase)
                                  || c.Dosar.Contains(filtru, StringComparison.OrdinalIgnoreCase);
    }

    private void ListaSelectiaSchimbata(object sender, SelectionChangedEventArgs e)
    {
        // Reverting SelectedItem below raises this handler again, and the flag makes that call
        // return.
        if (_revineLaSelectie) return;

        var selectatInLista = listaCgxml.SelectedItem;
        // The list already shows the current choice, so nothing needs reloading.
        if (ReferenceEquals(selectatInLista, _alesLista)) return;

        // If the PDF editor refuses to close, the list goes back to the previous item and nothing
        // else changes.
        if (_editorPdf is { } editorul && !editorul.ConfirmaInchiderea())
        {
            _revineLaSelectie = true;
            try { listaCgxml.SelectedItem = _alesLista; }
            finally { _revineLaSelectie = false; }
            return;
        }

        if (selectatInLista is GrupCgxmlVM grupAles) AlegeGrup(grupAles);
        else AlegeCgxml(selectatInLista as CgxmlVerificatVM);
    }

    private void AlegeCgxml(CgxmlVerificatVM? cgxml)
    {
        _alesLista = cgxml;
        _ales = cgxml;
        ActualizeazaPanouri();
        AfiseazaEditorii(cgxml);
    }

    /// <summary>
    /// Grupul-pereche: panoul lui, toți membrii marcați ca parcurși și primul membru de văzut deschis.
    /// </summary>
    private void AlegeGrup(GrupCgxmlVM grup)
    {
        _alesLista = grup;
        // Cleared here and set by AlegeMembru. Because _alesLista is the group,
        // ActualizeazaPanouri shows the group panel.
        _ales = null;
        ActualizeazaPanouri();
        // Opening the group counts every member as seen, not only the one that is displayed.
        foreach (var m in grup.Membri) m.Cgxml.Vazut = true;
        AlegeMembru(grup.PrimulDeVazut);
    }

    private void AlegeMembru(MembruGrupVM membru)
    {
        if (_grup is null) return;
        // Exactly one member is flagged as chosen, the one passed in.
        foreach (var m in _grup.Membri) m.Ales = ReferenceEquals(m, membru);
        _ales = membru.Cgxml;
        AfiseazaEditorii(membru.Cgxml);
    }

    private void MembruClic(object sender, MouseButtonEventArgs e)
    {
        // Clicking the member already on screen does nothing; any other member needs the PDF
        // editor's consent.
        if ((sender as FrameworkElement)?.DataContext is not MembruGrupVM m || ReferenceEquals(m.Cgxml, _ales)) return;
        if (_editorPdf is { } editorul && !editorul.ConfirmaInchiderea()) return;
        AlegeMembru(m);
    }

    private void AfiseazaEditorii(CgxmlVerificatVM? cgxml)
    {
        AfiseazaPdf(cgxml);
        // The DXF is dropped on every switch and reloaded only when the DXF side is visible.
        ElibereazaDxf();
        // Checking the PDF radio raises VizualizareaSchimbata, which refreshes the view; when it
        // is already checked, the refresh is called directly. Either way a new selection opens on
        // the PDF side.
        if (rbPdf.IsChecked == true) ActualizeazaVizualizarea();
        else rbPdf.IsChecked = true;

        txtMentiune.DataContext = cgxml;
        txtMentiune.IsEnabled = cgxml is not null;
        // The label names the member CF only when it is shown through the group.
        txtEtichetaMentiune.Text = cgxml is null || _grup is null || !ReferenceEquals(_alesLista, _grup)
            ? "Mențiune"
            : $"Mențiune — CF {cgxml.Id} (din grupul-pereche)";

        if (cgxml is not null) cgxml.Vazut = true;
        if (_alesLista is not null) listaCgxml.ScrollIntoView(_alesLista);
        ActualizeazaButoaneleDeNavigare();
    }

    private void DoarDiferenteSchimbat(object sender, RoutedEventArgs e)
    {
        // Keeps the scroll position while toggling "only differences".
        if (_gata) ActualizeazaPanouri(true);
    }

    /// <param name="pastreazaScroll">Panoul de detalii nu e dus înapoi sus (la comutarea „doar diferențe”).</param>
    private void ActualizeazaPanouri(bool pastreazaScroll = false)
    {
        // Grupul-pereche are panoul lui.
        if (_alesLista is GrupCgxmlVM grup)
        {
            panouDetalii.DataContext = null;
            panouDetalii.Visibility = Visibility.Collapsed;
            panouGrup.DataContext = grup;
            panouGrup.Visibility = Visibility.Visible;
            txtFaraSelectie.Visibility = Visibility.Collapsed;
            scrollDetalii.Visibility = Visibility.Visible;
            if (!pastreazaScroll) scrollDetalii.ScrollToTop();
            return;
        }

        panouGrup.Visibility = Visibility.Collapsed;
        panouGrup.DataContext = null;
        panouDetalii.Visibility = Visibility.Visible;

        if (_ales is null)
        {
            panouDetalii.DataContext = null;
            scrollDetalii.Visibility = Visibility.Collapsed;
            txtFaraSelectie.Visibility = Visibility.Visible;
            return;
        }

        // A new sheet is built for each refresh, so it picks up the current state of the "only
        // differences" box.
        var fisa = new FisaVerificareVM(_ales, chkDoarDiferente.IsChecked == true);
        panouDetalii.DataContext = fisa;
        bandaDiferentaArie.Background = fisa.AreDiferentaArie
            ? (Brush)FindResource("PanouDiferenteBrush") : (Brush)FindResource("PanouDiferenteFundal");
        txtDiferentaArie.Foreground = fisa.AreDiferentaArie
            ? (Brush)FindResource("OkBrush") : (Brush)FindResource("AcademicMutedBrush");

        txtFaraSelectie.Visibility = Visibility.Collapsed;
        scrollDetalii.Visibility = Visibility.Visible;
        if (!pastreazaScroll) scrollDetalii.ScrollToTop();
    }

    // ---- PDF-ul CF-ului ---------------------------------------------------

    private void AfiseazaPdf(CgxmlVerificatVM? cgxml)
    {
        // The old editor is released first, and _editorPdf stays null on the early returns, so the
        // closing checks skip it.
        _editorPdf?.Elibereaza();
        _editorPdf = null;
        gazdaPdf.Content = null;
        if (cgxml is null)
        {
            txtFaraPdf.Text = "Alege un CF din listă.";
            return;
        }
        if (cgxml.CalePdf is null)
        {
            txtFaraPdf.Text = $"CF {cgxml.Id} n-are un PDF corespunzător în lot.";
            return;
        }
        if (!File.Exists(cgxml.CalePdf))
        {
            txtFaraPdf.Text = "PDF-ul lipsește: " + cgxml.CalePdf;
            return;
        }

        txtFaraPdf.Text = "";
        var editor = new PdfEditorView();
        // The reference check ignores failures from an editor that a later selection has already
        // replaced. A null message falls back to one built from the file name.
        editor.DeschidereEsuata += mesaj =>
        {
            if (!ReferenceEquals(editor, _editorPdf)) return;
            gazdaPdf.Content = null;
            txtFaraPdf.Text = mesaj ?? Path.GetFileName(cgxml.CalePdf) + " nu s-a putut deschide.";
        };
        _editorPdf = editor;
        gazdaPdf.Content = editor;
        editor.LoadFile(cgxml.CalePdf);
    }

    /// <summary>Înfățișarea dreaptă aleasă: foaia PDF sau DXF-ul.</summary>
    internal bool ArataDxf => rbDxf.IsChecked == true;

    /// <summary>Browserul în curs, dacă panoul DXF e deschis — pentru auto-test.</summary>
    internal DxfEditorView? VedereDxf => _vedereDxf;

    private void VizualizareaSchimbata(object sender, RoutedEventArgs e)
    {
        // Radio Checked events can fire during InitializeComponent, before the fields and the list
        // exist.
        if (IsInitialized && _gata) ActualizeazaVizualizarea();
    }

    private void ActualizeazaVizualizarea()
    {
        bool dxf = ArataDxf;
        panouPdf.Visibility = dxf ? Visibility.Collapsed : Visibility.Visible;
        panouDxf.Visibility = dxf ? Visibility.Visible : Visibility.Collapsed;
        // Loads only when the DXF side is visible and not already loaded for this CF. The task is
        // not awaited, so the UI stays responsive.
        if (dxf && _ales is not null && !ReferenceEquals(_dxfPentru, _ales)) _ = AfiseazaDxfAsync(_ales);

        var cale = _ales is null ? null : dxf ? CaleDxf(_ales) : _ales.CalePdf;
        txtFisierDreapta.Text = cale is null ? "" : Path.GetFileName(cale);
        txtFisierDreapta.ToolTip = cale;
    }

    private static string? CaleDxf(CgxmlVerificatVM cgxml)
    {
        if (!string.IsNullOrWhiteSpace(cgxml.Doc.CGDxfPath)) return cgxml.Doc.CGDxfPath;
        return null;
    }

    private async Task AfiseazaDxfAsync(CgxmlVerificatVM cgxml)
    {
        // Set before loading so that flipping the radio again does not start a second load for the
        // same CF.
        _dxfPentru = cgxml;
        string? cale = CaleDxf(cgxml);
        if (cale is null || !File.Exists(cale))
        {
            txtFaraDxf.Text = cale is null
                ? $"CF {cgxml.Id} n-are DXF-ul corespondent în harta bunurilor."
                : $"DXF-ul {cale} lipsește.";
            return;
        }

        txtFaraDxf.Text = $"Se încarcă {Path.GetFileName(cale)}…";
        var vedere = new DxfEditorView();
        _vedereDxf = vedere;
        gazdaDxf.Content = vedere;
        bool incarcat = await vedere.IncarcaAsync(cale, EditorMode.Viewer, false);
        // If another load or a release replaced _vedereDxf during the await, this viewer is
        // discarded.
        if (!ReferenceEquals(vedere, _vedereDxf))
        {
            vedere.Elibereaza();
            return;
        }
        if (!incarcat)
        {
            // Keeping _dxfPentru stops a radio toggle from retrying the file that failed for this
            // CF; a missing file likewise leaves it set.
            ElibereazaDxf(true);
            txtFaraDxf.Text = Path.GetFileName(cale) + " nu s-a putut încărca.";
            return;
        }
        txtFaraDxf.Text = "";
    }

    private void ElibereazaDxf(bool pastreazaOriginea = false)
    {
        _vedereDxf?.Elibereaza();
        _vedereDxf = null;
        gazdaDxf.Content = null;
        txtFaraDxf.Text = "";
        if (!pastreazaOriginea) _dxfPentru = null;
    }

    private void ActualizeazaButoaneleDeNavigare()
    {
        var elemente = ElementeVizibile();
        // A choice hidden by the filter gives -1, which disables both buttons.
        int idx = _alesLista is null ? -1 : elemente.IndexOf(_alesLista);
        btnAnterior.IsEnabled = idx > 0;
        btnUrmator.IsEnabled = idx >= 0 && idx < elemente.Count - 1;
    }

    private List<object> ElementeVizibile() => _vedere is null ? [] : _vedere.Cast<object>().ToList();

    private void AnteriorClic(object sender, RoutedEventArgs e) => Navigheaza(-1);
    private void UrmatorClic(object sender, RoutedEventArgs e) => Navigheaza(+1);

    private void Navigheaza(int directie)
    {
        var elemente = ElementeVizibile();
        // From index 2 of 5, +1 selects index 3. If the current item is hidden, "next" goes to
        // index 0 and "previous" does nothing.
        int idx = (_alesLista is null ? -1 : elemente.IndexOf(_alesLista)) + directie;
        // Setting SelectedItem goes through ListaSelectiaSchimbata, so the PDF editor is still
        // asked to confirm.
        if (idx >= 0 && idx < elemente.Count) listaCgxml.SelectedItem = elemente[idx];
    }

    // ---- Exportul raportului ----------------------------------------------

    private AntetRaportVerificare Antet() => new(_uat, _sector, _mod, _valoare,
        _plan?.Populatie ?? 0, _plan?.MarimeCeruta ?? 0, DateTime.Now, (_plan?.FaraDosarIe ?? 0) > 0);

    /// <summary>
    /// Results follow _cgxml, which is plan order.
    /// </summary>
    internal IReadOnlyList<RezultatVerificare> Rezultate() => _cgxml.Select(c => c.Rezultat()).ToList();

    private void ExportaClic(object sender, RoutedEventArgs e) => Exporta();

    /// <returns><see langword="true"/> dacă raportul a fost scris.</returns>
    private bool Exporta()
    {
        if (!_gata) return false;

        // Any ':' and any other character invalid in file names, such as one in the sector name,
        // is replaced with '_' before the name is offered.
        string numeImplicit = $"Verificare CF-uri — {_sector} {DateTime.Now:yyyy-MM-dd}.pdf".Replace(":", " ");
        var dialog = new SaveFileDialog
        {
            Title = "Salvează raportul verificării",
            Filter = "Fișier PDF|*.pdf",
            FileName = string.Join("_", numeImplicit.Split(Path.GetInvalidFileNameChars())),
            AddExtension = true,
            DefaultExt = ".pdf"
        };
        // Cancelling the dialog returns false, and the closing prompt then keeps the window open.
        if (VerificareSectorDialog.AlegeFisier(dialog, ConfigLoader.Config.districtPath, this) != true) return false;

        try { ExportaRaport(dialog.FileName); }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Raportul nu s-a putut scrie.\n\n" + ex.Message, "Verificare CF-uri", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        // The status message is sent only after a successful write.
        MessageManager.SendStatus("Raportul verificării → " + dialog.FileName, Brushes.Green);
        return true;
    }

    /// <summary>Cale directă — fără dialog.</summary>
    internal void ExportaRaport(string cale)
    {
        RaportVerificareSector.Scrie(cale, Antet(), Rezultate());
        // ActualizeazaRezumatul rewrites txtProgres, so the report path is appended afterwards.
        _neexportat = false;
        ActualizeazaRezumatul();
        txtProgres.Text += "  Raport exportat: " + cale;
    }

    // ---- Închiderea -------------------------------------------------------

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // The PDF editor is asked first; if it refuses, the window stays open.
        if (_editorPdf is { } editorul && !editorul.ConfirmaInchiderea())
        {
            e.Cancel = true;
            return;
        }

        // No prompt if loading never finished or nothing changed since the last export.
        if (!_gata || !_neexportat) return;

        var optiune = MessageBox.Show(this, "Verificarea nu e salvată. Exporți raportul?",
            "Verificare CF-uri", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
        // Cancel keeps the window open, and so does Yes when the export was cancelled or failed;
        // No closes without exporting.
        if (optiune == MessageBoxResult.Cancel || (optiune == MessageBoxResult.Yes && !Exporta())) e.Cancel = true;
    }
}
