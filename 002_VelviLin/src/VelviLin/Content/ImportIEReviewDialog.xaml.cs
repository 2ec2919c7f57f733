/*
 * Runs a WPF dialog that compares each document's current state with a new IE in the background
 * and lets the user tick which properties to apply. The comparison starts only once the window has
 * loaded, reports progress on the UI thread, and can be cancelled by closing the window. Its
 * results become view models indexed by Id. A filterable, searchable view and a details pane sit
 * over those view models. Every tick change goes through one handler, which copies the tick to
 * linked properties and recomputes the totals from scratch. When Importa runs, the ticked
 * comparisons that can be ticked are stored before the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DocumentManager;
using MahApps.Metro.Controls;
using PresetManager;

namespace VelviLin.Content;

/// <summary>
/// Dialog-ul „Import IE": comparație noul IE ↔ efectiv, cu selecție în lot
/// a imobilelor de importat.
/// <para>
/// Citește în fundal (<see cref="PresetReader.PrevizualizeazaImportIE"/> — IE-ul
/// nu se parsează la deschiderea dialogului), permite filtrarea, căutarea și
/// bifa individuală; rezultatul: <see cref="DeImportat"/>.
/// </para>
/// <para>
/// Bifa unui imobil se propagă pe toate imobilele din aceleași părți
/// (<see cref="ComparatieImportIE.PartiImpreuna"/>); totalurile se
/// re-calculează din zero la fiecare schimbare.
/// </para>
/// </summary>
public partial class ImportIEReviewDialog : MetroWindow
{
    /// <summary>
    /// Holds only documents with a non-blank IeEfectiv, filtered in the constructor, so every count
    /// shown refers to this reduced list.
    /// </summary>
    private readonly List<CGXmlDoc> _documente;
    private readonly PresetReader _cititor;
    private readonly CancellationTokenSource _anulare = new();
    private List<ImobilIEVM> _imobile = [];
    /// <summary>
    /// Maps each Id to its view model so linked properties listed in PartiImpreuna can be found
    /// quickly; it is rebuilt when results arrive.
    /// </summary>
    private Dictionary<int, ImobilIEVM> _dupaId = [];
    private ICollectionView? _vedere;
    private FiltruImport _filtru = FiltruImport.Modificari;
    private bool _arataNeschimbate;
    /// <summary>
    /// Set only while OnBifatSchimbat copies a tick to linked properties, so the re-entrant calls
    /// it causes do not copy again.
    /// </summary>
    private bool _sincronizeazaParti;
    /// <summary>
    /// Stays false until the list is bound, so filter and search events raised during XAML
    /// initialization are ignored.
    /// </summary>
    private bool _gata;

    /// <summary>
    /// Comparațiile bifate (și bifabile) pentru import — goală dacă nu s-a
    /// bifat nimic.
    /// </summary>
    public IReadOnlyList<ComparatieImportIE> DeImportat { get; private set; } = [];

    public ImportIEReviewDialog(IEnumerable<CGXmlDoc> documente, PresetReader cititor)
    {
        InitializeComponent();
        _documente = documente.Where(d => !string.IsNullOrWhiteSpace(d.IeEfectiv)).ToList();
        _cititor = cititor;
        // The Math.Max keeps the progress bar maximum at 1 or more, even when no document has an
        // IE to compare.
        progresIncarcare.Maximum = Math.Max(1, _documente.Count);
        txtIncarcare.Text = $"Se comparăi efectivul cu noul IE pentru {_documente.Count} imobil" +
            $"{(_documente.Count == 1 ? "" : "e")}…";
        Loaded += OnLoaded;
        // Anulare cooperativă: dacă utilizatorul închide dialogul cât timp
        // IE-ul se compară, firul de lucru se oprește și nu atinge dialogul
        // închis.
        Closing += OnInchidere;
    }

    // ------------------------------------------------------------------ //
    //  Încărcare                                                          //
    // ------------------------------------------------------------------ //

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing stops a later Loaded event from starting a second comparison.
        Loaded -= OnLoaded;
        var total = _documente.Count;
        // The Progress is created on the UI thread, so its callback runs there and can update the
        // controls directly.
        var progres = new Progress<int>(n =>
        {
            progresIncarcare.Value = n;
            txtIncarcare.Text = $"Se comparăi efectivul cu noul IE… {n} din {total}";
        });
        List<ComparatieImportIE> comparatii;
        try
        {
            // Cancellation ends here with OperationCanceledException if it happens before the task
            // starts, or if PrevizualizeazaImportIE honours the token.
            comparatii = await Task.Run(
                () => _cititor.PrevizualizeazaImportIE(_documente, progres, _anulare.Token),
                _anulare.Token);
        }
        catch (OperationCanceledException)
        {
            // Închis cât timp se compară: nu mai atingem dialogul închis.
            return;
        }
        catch (Exception ex)
        {
            // Nu doar fereastra goală: utilizatorul află motivul.
            txtIncarcare.Text = "Nu s-a putut face compararea: " + ex.Message;
            progresIncarcare.Visibility = Visibility.Collapsed;
            txtRezumat.Text = "Compararea a eșuat.";
            return;
        }
        // If the window closed without the reader throwing on cancellation, the results are
        // discarded.
        if (IsLoaded) AfiseazaComparatiile(comparatii);
    }

    private void AfiseazaComparatiile(List<ComparatieImportIE> comparatii)
    {
        _imobile = comparatii.Select(c => new ImobilIEVM(c)).ToList();
        // ToDictionary throws if two comparisons share an Id.
        _dupaId = _imobile.ToDictionary(i => i.Id);
        foreach (var i in _imobile) i.BifatSchimbat += OnBifatSchimbat;

        // Numărările rapide — același înțeles pe butoane și în rezumat.
        var cuModificari = _imobile.Count(i => i.Stare == StareComparatieIE.Modificari);
        var identice = _imobile.Count(i => i.Stare == StareComparatieIE.FaraModificari);
        // Any state other than Modificari or FaraModificari counts as a problem. For example, 10
        // properties with 6 modified and 3 identical give 1.
        var problematice = _imobile.Count - cuModificari - identice;
        rbModificari.Content = $"Cu modificări ({cuModificari})";
        rbIdentice.Content = $"Identice ({identice})";
        rbProbleme.Content = $"Cu probleme ({problematice})";
        rbToate.Content = $"Toate ({_imobile.Count})";

        var rezumat = new List<string>
        {
            $"{_imobile.Count} imobil{(_imobile.Count == 1 ? "" : "e")}.",
            $"{cuModificari} cu modificări de comentat.",
            $"{identice} cu IE-ul identic cu efectivul.",
        };
        if (problematice > 0)
            rezumat.Add($"{problematice} cu situații care nu se pot compară automat (vezi produsul fiecăruia).");
        txtRezumat.Text = string.Join("\n", rezumat) +
            "\nOrice modificare se reproduce ADUCÂND inscripțiile în forma transcrisă din IE, în " +
            "pașii din produs (nu se publică nimic). Inscripțiile eliminate se bifează în " +
            "fiecare produs.";

        // View cu filtru + căutare
        _vedere = CollectionViewSource.GetDefaultView(_imobile);
        _vedere.Filter = FiltreazaImobil;
        listaImobile.ItemsSource = _vedere;
        // This is set before the radio button changes below, so FiltruSchimbat will refresh the
        // view.
        _gata = true;
        suprapunereIncarcare.Visibility = Visibility.Collapsed;

        // Filtrul inițial: „Cu modificări" dacă există, altfel „Toate".
        var initial = cuModificari > 0 ? rbModificari : rbToate;
        // Setting IsChecked to true on a button that is already checked raises no Checked event,
        // so in that case the refresh is called directly.
        if (initial.IsChecked == true) FiltreazaListaImobile();
        else initial.IsChecked = true;
        ActualizeazaTotaluri();
        listaImobile.Focus();
    }

    // ------------------------------------------------------------------ //
    //  Filtrare / căutare / selecție                                      //
    // ------------------------------------------------------------------ //

    private bool FiltreazaImobil(object obj)
    {
        if (obj is not ImobilIEVM vm) return false;
        // The Probleme filter tests PoateFiBifat, not the state, and the default arm covers Toate.
        var potrivireFiltru = _filtru switch
        {
            FiltruImport.Modificari => vm.Stare == StareComparatieIE.Modificari,
            FiltruImport.Identice => vm.Stare == StareComparatieIE.FaraModificari,
            FiltruImport.Probleme => !vm.PoateFiBifat,
            _ => true,
        };
        if (!potrivireFiltru) return false;
        var cautare = txtCautare.Text?.Trim().ToUpperInvariant() ?? "";
        // An empty query matches everything. Otherwise the trimmed, upper-cased query must appear
        // exactly (ordinal) in TextCautare.
        return cautare.Length == 0 || vm.TextCautare.Contains(cautare, StringComparison.Ordinal);
    }

    private void FiltruSchimbat(object sender, RoutedEventArgs e)
    {
        // Any sender other than these three radio buttons falls back to Modificari.
        _filtru = sender == rbIdentice ? FiltruImport.Identice
            : sender == rbProbleme ? FiltruImport.Probleme
            : sender == rbToate ? FiltruImport.Toate
            : FiltruImport.Modificari;
        if (_gata) FiltreazaListaImobile();
    }

    private void CautareSchimbata(object sender, TextChangedEventArgs e)
    {
        if (_gata) FiltreazaListaImobile();
    }

    private void FiltreazaListaImobile()
    {
        if (_vedere == null) return;
        var selectat = listaImobile.SelectedItem;
        // Refresh runs the filter again for every item against the current filter and search text.
        _vedere.Refresh();
        var aElemente = !_vedere.IsEmpty;
        txtListaGoala.Visibility = aElemente ? Visibility.Collapsed : Visibility.Visible;
        // Reține selecția (revine pe același imobil dacă e în lista nouă; altfel
        // primul vizibil).
        if (selectat != null && _vedere.Cast<object>().Contains(selectat))
            listaImobile.SelectedItem = selectat;
        else
            listaImobile.SelectedIndex = aElemente ? 0 : -1;
        // With nothing selected, the details pane is cleared explicitly, because the selection may
        // not have changed and its handler would not run.
        if (listaImobile.SelectedItem != null)
            listaImobile.ScrollIntoView(listaImobile.SelectedItem);
        else
            AfiseazaDetalii(null);
    }

    private void SelectieListaImobileSchimbata(object sender, SelectionChangedEventArgs e)
    {
        AfiseazaDetalii(listaImobile.SelectedItem as ImobilIEVM);
    }

    private void ArataNeschimbateSchimbat(object sender, RoutedEventArgs e)
    {
        _arataNeschimbate = chkNeschimbate.IsChecked == true;
        // Only the rows shown in the details change here, so the scroll position is kept.
        if (_gata) AfiseazaDetalii(listaImobile.SelectedItem as ImobilIEVM, pastreazaScroll: true);
    }

    private void AfiseazaDetalii(ImobilIEVM? vm, bool pastreazaScroll = false)
    {
        if (vm == null)
        {
            panouDetalii.DataContext = null;
            scrollDetalii.Visibility = Visibility.Collapsed;
            txtFaraSelectie.Visibility = Visibility.Visible;
            return;
        }

        // A new details view model is built on each call, so _arataNeschimbate is read at that
        // moment.
        panouDetalii.DataContext = new DetaliiImobilVM(vm, _arataNeschimbate);
        txtFaraSelectie.Visibility = Visibility.Collapsed;
        scrollDetalii.Visibility = Visibility.Visible;
        if (!pastreazaScroll) scrollDetalii.ScrollToTop();
    }

    /// <summary>Spațiu comută bifa imobilului selectat (tastatură).</summary>
    private void ApasareChei(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Space) return;
        if (listaImobile.SelectedItem is not ImobilIEVM vm) return;
        vm.Bifat = !vm.Bifat;
        // Marking the key handled stops Space from also reaching the list's own key handling.
        e.Handled = true;
    }

    // ------------------------------------------------------------------ //
    //  Bifare (toggle) — sursă unică de adevăr                            //
    // ------------------------------------------------------------------ //

    /// <summary>
    /// Propagă bifa pe toate imobilele din aceleași părți și re-calculează
    /// de zero totalurile. Re-entrarea din propagare nu mai propagă.
    /// </summary>
    private void OnBifatSchimbat(ImobilIEVM schimbat)
    {
        // Only a change made by the user copies its tick. For example, ticking A with
        // PartiImpreuna {B, C} sets B and C, and their own calls skip this block but still
        // recompute the totals.
        if (!_sincronizeazaParti && schimbat.Comparatie.PartiImpreuna.Count > 0)
        {
            _sincronizeazaParti = true;
            try
            {
                foreach (var id in schimbat.Comparatie.PartiImpreuna)
                    if (_dupaId.TryGetValue(id, out var alta)) alta.Bifat = schimbat.Bifat;
            }
            finally
            {
                // The finally block resets the flag even if a handler throws, so later ticks still
                // copy to linked properties.
                _sincronizeazaParti = false;
            }
        }
        ActualizeazaTotaluri();
    }

    private void BifeazaModificarile(object sender, RoutedEventArgs e)
    {
        foreach (var i in _imobile)
            i.Bifat = i.Stare == StareComparatieIE.Modificari;
    }

    private void BifeazaTot(object sender, RoutedEventArgs e)
    {
        if (_vedere == null) return;
        // Only items visible under the current filter are ticked. The list is copied first so the
        // ticks are set on a fixed set of items.
        foreach (var i in _vedere.Cast<ImobilIEVM>().ToList()) i.Bifat = true;
    }

    private void DebifeazaTot(object sender, RoutedEventArgs e)
    {
        foreach (var i in _imobile) i.Bifat = false;
    }

    private void ActualizeazaTotaluri()
    {
        // The count includes every ticked item, whereas Importa also requires PoateFiBifat.
        var bifate = _imobile.Where(i => i.Bifat).Select(i => i.Comparatie).ToList();
        var selectabile = _imobile.Count(i => i.PoateFiBifat);
        var eliminari = bifate.Count;

        // The import button is enabled only when at least one item is ticked.
        btnImporta.IsEnabled = eliminari > 0;
        btnImporta.Content = eliminari == 0 ? "Importă"
            : $"Aplică {eliminari} imobil{(eliminari == 1 ? "" : "e")}";

        if (eliminari == 0)
        {
            txtBifate.Text = $"Nimic bifat pentru aplicare — {selectabile} disponibile.";
            return;
        }

        var detalii = new List<string>();
        var inscrisi = bifate.Sum(c => c.InscrieriAdaugate);
        var radiate = bifate.Sum(c => c.InscrieriEliminate);
        var modificate = bifate.Sum(c => c.InscrieriModificate);
        if (inscrisi > 0) detalii.Add(ImobilIEVM.TextAdaugate(inscrisi));
        if (radiate > 0) detalii.Add(ImobilIEVM.TextEliminate(radiate));
        if (modificate > 0) detalii.Add(ImobilIEVM.PluralModificariInscriere(modificate));
        // For example, 3 ticked out of 7 selectable gives "3 din 7 bifate", followed by the summed
        // change counts that are greater than zero.
        txtBifate.Text = $"{eliminari} din {selectabile} bifate" +
            (detalii.Count > 0 ? "\n" + string.Join("; ", detalii) : "");
    }

    // ------------------------------------------------------------------ //
    //  Acțiuni                                                            //
    // ------------------------------------------------------------------ //

    private void Importa(object sender, RoutedEventArgs e)
    {
        // Keeps only items that are both ticked and tickable, in list order.
        DeImportat = _imobile.Where(i => i.Bifat && i.PoateFiBifat).Select(i => i.Comparatie).ToList();
        // With nothing valid to import, the dialog stays open.
        if (DeImportat.Count == 0) return;
        // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog returns this
        // value.
        DialogResult = true;
    }

    private void Renuntare(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void OnInchidere(object? sender, CancelEventArgs e)
    {
        // Closing fires for every way of closing the window, so an unfinished comparison is always
        // asked to stop.
        _anulare.Cancel();
    }

    /// <summary>
    /// The Toate value is matched by the default arm in FiltreazaImobil, and any unknown sender in
    /// FiltruSchimbat maps to Modificari.
    /// </summary>
    private enum FiltruImport
    {
        Modificari = 0,
        Identice = 1,
        Probleme = 2,
        Toate = 3,
    }
}
