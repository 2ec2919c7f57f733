/*
 * Lets the user pick a source DXF file, loads and validates it, and returns the loaded document,
 * the chosen search layers and the input text layer as properties once DialogResult is true.
 * Loading runs when a file is browsed, when the path box loses focus with a changed path, or on OK
 * if the path changed since the last load. Each load first clears the previous result, so
 * InputDocument and _loadedPath are set together only on success. The constructor enables each
 * layer option only when its name is non-blank, and Cancel clears InputDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using netDxf;
using VelviLin.Core.DxfEditor;

namespace VelviLin.Content;

// Dialog pentru comparatie: alege fisierul DXF sursa, layerele in care se cauta (REŢEAUA, Inserţii
// sau ambele) si layerul ce contine textul INPUT (implicit toate layerele).
public partial class CompareIeDialog : Window
{
    /// <summary>
    /// Sentinel first item of the layer combo; OK maps it to a null InputTextLayer, meaning no
    /// layer restriction.
    /// </summary>
    private const string AllLayersItem = "(toate layerele)";

    // Numele exact al layerelor, copiate direct
    private readonly string _admittedLayerName;
    private readonly string _ieLayerName;

    public DxfDocument InputDocument { get; private set; }
    public List<string> MainSearchLayers { get; private set; } = new();

    // null = toate layerele; altfel doar textele pe layerul respectiv
    public string InputTextLayer { get; private set; }
    public string FilePath { get; private set; } = "";

    /// <summary>
    /// Normalized path of the last successful load, or "" when nothing is loaded; compared with the
    /// path box to decide whether to reload.
    /// </summary>
    private string _loadedPath = "";

    public CompareIeDialog(string admittedLayerName, string ieLayerName)
    {
        InitializeComponent();

        // Numele exact, copiate direct - Trim pentru caractere nevizibile nedorite din DXF;
        // textul "(nepredefinit)" DOAR pentru reprezentare
        _admittedLayerName = (admittedLayerName ?? "").Trim();
        _ieLayerName = (ieLayerName ?? "").Trim();
        rbAdmis.Content = string.IsNullOrEmpty(_admittedLayerName)
            ? "REŢEAUA (nepredefinită)"
            : "REŢEAUA (" + _admittedLayerName + ")";
        rbIe.Content = string.IsNullOrEmpty(_ieLayerName)
            ? "Inserţii (nepredefinit)"
            : "Inserţii (" + _ieLayerName + ")";
        // An option with a blank layer name is disabled, and "both" needs both names.
        rbAdmis.IsEnabled = !string.IsNullOrEmpty(_admittedLayerName);
        rbIe.IsEnabled = !string.IsNullOrEmpty(_ieLayerName);
        rbAmbele.IsEnabled = rbAdmis.IsEnabled && rbIe.IsEnabled;
        // If REŢEAUA is unavailable it is unchecked and Inserţii becomes checked if usable; with
        // neither usable nothing is checked and OK shows a warning.
        if (!rbAdmis.IsEnabled)
        {
            rbAdmis.IsChecked = false;
            rbIe.IsChecked = rbIe.IsEnabled;
        }
        // The interpolated 5.0 formats as "5" in the note.
        txtDestinationNote.Text = $"Segmentele prea aproape de REFERINŢĂ (toleranţă fixă {5.0} mm) sunt eliminate rapid - pasul 0.";

        txtPath.Focus();
    }

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Title = "Selectează fișierul DXF sursă pentru comparație",
            Filter = "Fișiere DXF (*.dxf)|*.dxf",
            DefaultExt = ".dxf"
        };
        if (dlg.ShowDialog() != true) return;
        txtPath.Text = dlg.FileName;
        LoadAndValidate();
    }

    private void TxtPath_LostFocus(object sender, RoutedEventArgs e)
    {
        var path = NormalizePath(txtPath.Text);
        // Skips reloading when the normalized text still matches the loaded file, e.g. the same
        // path pasted with surrounding quotes.
        if (path != _loadedPath) LoadAndValidate();
    }

    private void LoadAndValidate()
    {
        // Reset before any check, so a missing or unreadable file leaves no stale document for OK
        // to accept.
        InputDocument = null;
        _loadedPath = "";
        cmbInputLayer.ItemsSource = null;
        cmbInputLayer.IsEnabled = false;

        var path = NormalizePath(txtPath.Text);
        if (string.IsNullOrEmpty(path))
        {
            // A null brush makes SetStatus fall back to the TextSecondaryBrush resource.
            SetStatus("Niciun fișier selectat - se va folosi rețeaua din desenul curent.", null);
            return;
        }

        if (!System.IO.File.Exists(path))
        {
            SetStatus("Fișierul nu există.", System.Windows.Media.Brushes.OrangeRed);
            return;
        }

        try
        {
            var doc = DxfFisier.Incarca(path);
            var layers = CompareIeTool.GetTextLayerNames(doc);
            // These counts only feed the status message.
            int textCount = doc.Entities.Texts.Count() + doc.Entities.MTexts.Count();
            int closedLineCount = doc.Entities.Polylines2D.Count(pl => pl.IsClosed);

            // primul element = "(toate layerele)" - nicio restrictie; restul = layerele cu text din fisier.
            var items = new List<string> { AllLayersItem };
            items.AddRange(layers);
            cmbInputLayer.ItemsSource = items;
            cmbInputLayer.SelectedIndex = 0;
            cmbInputLayer.IsEnabled = true;

            InputDocument = doc;
            FilePath = path;
            _loadedPath = path;
            // Writes the normalized path back so the next LostFocus comparison matches and does
            // not reload.
            txtPath.Text = path;

            SetStatus(
                $"OK - {textCount} entități text, {layers.Count} layere cu text, {closedLineCount} polilinii închise.",
                System.Windows.Media.Brushes.LightGreen);
        }
        catch (Exception ex)
        {
            SetStatus("Eroare: " + ex.Message, System.Windows.Media.Brushes.OrangeRed);
        }
    }

    /// <summary>
    /// Trims whitespace first, then quotes: '  "C:\a.dxf" ' becomes C:\a.dxf; spaces inside the
    /// quotes would remain.
    /// </summary>
    private static string NormalizePath(string s) => (s ?? "").Trim().Trim('"');

    private void SetStatus(string msg, System.Windows.Media.Brush color)
    {
        txtFileStatus.Text = msg;
        txtFileStatus.Foreground = color ?? (System.Windows.Media.Brush)FindResource("TextSecondaryBrush");
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        // Reloads when the text changed after the last load without a LostFocus, so OK never
        // returns a document for a different path.
        if (InputDocument == null || NormalizePath(txtPath.Text) != _loadedPath)
            LoadAndValidate();

        // Also reached when the path is empty, since LoadAndValidate then loads nothing.
        if (InputDocument == null)
        {
            System.Windows.MessageBox.Show(
                "Selectează um fișier DXF alternativ sau păstrează implicit rețeaua din desenul curent (nu se poate compara rețeaua cu ea însăși).",
                "Selecție necompletă",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        // Layerele de cautare dupa optiunea aleasa; daca nicio optiune nu e activa, se afiseaza avertisment.
        var chosen = new List<string>();
        if (rbAmbele.IsChecked == true)
        {
            chosen.Add(_admittedLayerName);
            chosen.Add(_ieLayerName);
        }
        else if (rbIe.IsChecked == true)
        {
            chosen.Add(_ieLayerName);
        }
        else if (rbAdmis.IsChecked == true)
        {
            chosen.Add(_admittedLayerName);
        }

        // dedup pastrand ordinea (admis, apoi ie daca difera de admis la dual)
        chosen = chosen.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // Empty when no option is checked or the chosen layer names are blank.
        if (chosen.Count == 0)
        {
            System.Windows.MessageBox.Show(
                "Selectează REŢEAUA (ordonatoare) sau Inserţii (căutarea).",
                "Selecție necompletă",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }
        MainSearchLayers = chosen;

        // A null selection is treated like the all-layers item, giving a null InputTextLayer.
        var sel = cmbInputLayer.SelectedItem as string ?? AllLayersItem;
        InputTextLayer = sel == AllLayersItem ? null : sel;
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Cleared so a caller ignoring DialogResult still finds no document after cancelling.
        InputDocument = null;
        DialogResult = false;
    }
}
