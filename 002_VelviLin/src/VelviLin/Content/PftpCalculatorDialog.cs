/*
 * Runs as a WPF dialog where the user picks a layer of vector outlines and a layer of code texts,
 * and tunes thresholds with sliders and checkboxes. It then runs PftpTool.Calculeaza on a
 * background thread and shows the result as a text report. The constructor fills the layer lists
 * from the DxfDocument before setting _construit, so handlers that fire during setup do nothing
 * until the controls are ready. An options snapshot is taken on the UI thread for each run. The
 * caller reads Rezultat and DeAdaugat after the dialog closes through "Add", which is enabled only
 * when the result has new texts.
 */
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using VelviLin.Core.DxfEditor;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace VelviLin.Content;

/// <summary>Dialogul de calcul al PFTP: suprapune o componenta vectorizata (Parcela / Tarla / Parcela functiara)
/// cu imobilele DXF si determina codul ce se scrie pe layerul imobilelor.</summary>
public partial class PftpCalculatorDialog : Window
{
    private readonly DxfDocument _document;
    private readonly string _layerImobile;
    private readonly string _layerIdImobile;
    /// <summary>
    /// Stays false until the constructor has filled the layer lists, because WPF can raise
    /// ValueChanged or Checked while the XAML is still loading and other named controls may not
    /// exist yet.
    /// </summary>
    private bool _construit;
    /// <summary>
    /// Blocks a second calculation while one is awaited; AfiseazaRezultat clears it on both the
    /// success and the error path.
    /// </summary>
    private bool _ruleaza;

    /// <summary>
    /// Set only by AfiseazaRezultat, and null after a failed calculation.
    /// </summary>
    public RezultatPftp? Rezultat { get; private set; }

    /// <summary>true daca utilizatorul a apasat „Adauga în DXF".</summary>
    public bool DeAdaugat { get; private set; }

    public PftpCalculatorDialog(DxfDocument document, string layerImobile, string layerIdImobile)
    {
        InitializeComponent();
        _document = document;
        _layerImobile = layerImobile;
        _layerIdImobile = layerIdImobile;
        // Runs before _construit is set, yet the selection made here still triggers
        // LayerContururiSchimbat, which is not guarded, so the text layer can be preselected as
        // well.
        PopuleazaLayerele();
        _construit = true;
        ActualizeazaEtichete();
        // Tolerante_Changed returned early during setup, so it is called once here to sync the
        // enabled state of chkLaturiLungi with its checkbox.
        Tolerante_Changed(this, new RoutedEventArgs());
        ActualizeazaDestinatie();
    }

    private void PopuleazaLayerele()
    {
        // Lists only 2D polylines with at least three vertices, since fewer cannot enclose an
        // area; names differing only in case appear once.
        var poligoane = _document.Entities.Polylines2D
            .Where(p => p.Vertexes.Count >= 3 && p.Layer != null)
            .Select(p => p.Layer.Name)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Text layers come from both single-line and multiline texts, merged and deduplicated the
        // same way.
        var texte = _document.Entities.Texts.Where(t => t.Layer != null).Select(t => t.Layer.Name)
            .Concat(_document.Entities.MTexts.Where(t => t.Layer != null).Select(t => t.Layer.Name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList();
        foreach (var nume in poligoane) cmbLayerContururi.Items.Add(nume);
        foreach (var nume in texte) cmbLayerTexte.Items.Add(nume);
        // pre-selectie: primul layer ce se termina cu „acoperire"
        var lit = poligoane.FirstOrDefault(n => n.EndsWith("acoperire", StringComparison.OrdinalIgnoreCase));
        // Falls back to the first layer in alphabetical order, or null when the drawing has no
        // suitable polylines.
        cmbLayerContururi.SelectedItem = lit ?? poligoane.FirstOrDefault();
    }

    private void LayerContururiSchimbat(object sender, SelectionChangedEventArgs e)
    {
        // daca layerul contururilor are si texte, il folosesc implicit si pentru codurile cadastrale
        var txt = cmbLayerContururi.SelectedItem as string;
        if (txt == null) return;
        // Fills the text layer only while none is chosen, so a choice the user already made is
        // never overwritten.
        if (cmbLayerTexte.SelectedItem == null && cmbLayerTexte.Items.Contains(txt)) cmbLayerTexte.SelectedItem = txt;
    }

    private void Sl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => ActualizeazaEtichete();
    private void Rb_Checked(object sender, RoutedEventArgs e) => ActualizeazaDestinatie();

    private void Tolerante_Changed(object sender, RoutedEventArgs e)
    {
        if (!_construit) return;
        // The long-sides option takes effect only when neighbours without overlap are allowed, so
        // it is disabled otherwise.
        chkLaturiLungi.IsEnabled = chkVeciniFaraSuprapunere.IsChecked == true;
    }

    private void ActualizeazaEtichete()
    {
        if (!_construit) return;
        txtPrag.Text = $"{sliderPrag.Value:0} %";
        txtMaxim.Text = $"{sliderMaxim.Value:0}";
        txtMarja.Text = $"+{sliderMarja.Value:0} %";
        // A value of 0 turns mandatory use off; PragFolosireObligatorie is then 0.
        txtObligatoriu.Text = sliderObligatoriu.Value <= 0 ? "(dezactivat)" : $"{sliderObligatoriu.Value:0} %";
        txtToleranta.Text = sliderToleranta.Value.ToString("0.#", CultureInfo.InvariantCulture);
        txtInaltime.Text = sliderInaltime.Value.ToString("0.#", CultureInfo.InvariantCulture);
    }

    private void ActualizeazaDestinatie()
    {
        if (!_construit) return;
        txtDestinatie.Text = $"Codul « {PftpTool.NumeLayer(Componenta)} » se scrie in textele textele de pe layerul « {_layerImobile} »";
    }

    private ComponentaPftp Componenta =>
        radT.IsChecked == true ? ComponentaPftp.Tarla :
        radP.IsChecked == true ? ComponentaPftp.Parcela : ComponentaPftp.ParcelaFunciara;

    /// <summary>
    /// Builds a fresh object on each read. Percent sliders are divided by 100: a threshold of 15
    /// gives PragListare 0.15, and a margin of 10 gives MarjaBuget 1.10. A maximum of 3 gives
    /// MaximSurse 3 and MaximSurseLaNevoie 4, with the (int) cast truncating any fraction.
    /// </summary>
    private OptiuniPftp Optiuni => new()
    {
        Componenta = Componenta,
        LayerVectorizat = cmbLayerContururi.SelectedItem as string ?? "",
        LayerTexte = cmbLayerTexte.SelectedItem as string ?? cmbLayerContururi.SelectedItem as string ?? "",
        LayerImobile = _layerImobile, LayerIdImobile = _layerIdImobile,
        PragListare = sliderPrag.Value / 100.0,
        MaximSurse = (int)sliderMaxim.Value, MaximSurseLaNevoie = (int)sliderMaxim.Value + 1,
        MarjaBuget = 1.0 + sliderMarja.Value / 100.0,
        PragFolosireObligatorie = sliderObligatoriu.Value / 100.0,
        TolerantaVecinatate = sliderToleranta.Value,
        PermiteVeciniFaraSuprapunere = chkVeciniFaraSuprapunere.IsChecked == true,
        DoarLaturiLungi = chkLaturiLungi.IsChecked == true,
        InaltimeText = sliderInaltime.Value,
    };

    private async void BtnCalculeaza_Click(object sender, RoutedEventArgs e)
    {
        if (_ruleaza) return;
        // Stops before any state changes, so the buttons and _ruleaza stay as they were.
        if (cmbLayerContururi.SelectedItem is not string)
        {
            txtRaport.Text = "Selectati layerul cu contururile de referinta.";
            return;
        }
        _ruleaza = true;
        btnCalculeaza.IsEnabled = false;
        btnAdauga.IsEnabled = false;
        txtRaport.Text = "Se calculeaza … (se suprapun contururile cu imobilele)";
        RezultatPftp? rezultat;
        try
        {
            // The options are read here on the UI thread because the Task.Run lambda runs on a
            // pool thread, where WPF controls cannot be accessed.
            var optiuni = Optiuni;
            var document = _document;
            rezultat = await Task.Run(() => PftpTool.Calculeaza(document, optiuni));
        }
        catch (Exception ex)
        {
            // The error path also goes through AfiseazaRezultat, so the buttons are re-enabled and
            // _ruleaza is reset.
            AfiseazaRezultat(null, ex);
            return;
        }
        // After an await started from a UI event, the continuation normally resumes on the
        // dispatcher; Invoke covers the case where it does not.
        if (Dispatcher.CheckAccess()) AfiseazaRezultat(rezultat, null);
        else Dispatcher.Invoke(() => AfiseazaRezultat(rezultat, null));
    }

    private void AfiseazaRezultat(RezultatPftp? d, Exception? eroare)
    {
        Rezultat = d;
        txtRaport.Text = eroare != null ? $"Eroare: {eroare.GetType().Name}: {eroare.Message}" : Formateaza(d!);
        // Enabled only when there is a result and it holds at least one new text.
        btnAdauga.IsEnabled = d is { TexteNoi.Count: > 0 };
        btnCalculeaza.IsEnabled = true;
        _ruleaza = false;
    }

    private static string Formateaza(RezultatPftp d)
    {
        var s = new StringBuilder();
        s.AppendLine($"Imobile: {d.Imobile}");
        s.AppendLine($"Imobile cu codul determinat: {d.ImobileRezolvate}");
        s.AppendLine($"Suprafete ramase de rezolvat: {d.Surse}");
        s.AppendLine($"Suprafetele ramase de rezolvat care au codul determinat: {d.SurseFolosite}");
        if (d.PoliliniiFaraText > 0) s.AppendLine($"Contururi ramase fara cod: {d.PoliliniiFaraText}.");
        if (d.PoliliniiCuTexteMultiple > 0) s.AppendLine($"Contururi ramase cu mai multe coduri: {d.PoliliniiCuTexteMultiple}.");
        if (d.SurseOrfane > 0) s.AppendLine($"Suprafete ramase fara niciun imobil: {d.SurseOrfane}");
        if (d.TinteLargite > 0) s.AppendLine($"Contururi ramase cu mai multe coduri dupa largire: {d.TinteLargite}");
        if (d.Schimburi > 0) s.AppendLine($"Schimburi reciproce intre imobile: {d.Schimburi}");
        // AcoperireMedie is a fraction, so 0.873 prints as "87 %".
        s.AppendLine($"Acoperirea medie: {d.AcoperireMedie * 100:0} %");
        s.AppendLine($"Durata: {d.DurataMs} ms");
        s.AppendLine();

        if (d.Randuri.Count > 0)
        {
            // Rows below 90% coverage are listed first, lowest coverage first, and capped at 20;
            // the full list that follows keeps its original order and is capped at 60.
            var partiale = d.Randuri.Where(r => r.Acoperire < 0.9).OrderBy(r => r.Acoperire).ToList();
            if (partiale.Count > 0)
            {
                s.AppendLine($"— Suprafete partiale ({partiale.Count}) — aici ar trebui introduse manual codurile:");
                foreach (var r in partiale.Take(20))
                    s.AppendLine($"   {r.Imobil,-12} {r.Arie,9:0} m²   {r.Acoperire * 100,3:0} %   {r.Lista}");
                if (partiale.Count > 20) s.AppendLine($"   … inca {partiale.Count - 20}");
                s.AppendLine();
            }
            s.AppendLine("— Toate suprafetele tratate —");
            foreach (var r in d.Randuri.Take(60))
                s.AppendLine($"   {r.Imobil,-12} {r.Arie,9:0} m²   {r.Acoperire * 100,3:0} %   {r.Lista}");
            if (d.Randuri.Count > 60) s.AppendLine($"   … inca {d.Randuri.Count - 60}");
            s.AppendLine();
        }

        if (d.Avertismente.Count > 0)
        {
            s.AppendLine("— Observatii —");
            // Warnings are capped at 25, with the remaining count shown after them.
            foreach (var a in d.Avertismente.Take(25)) s.AppendLine($"   {a}");
            if (d.Avertismente.Count > 25) s.AppendLine($"   … inca {d.Avertismente.Count - 25}");
            s.AppendLine();
        }

        if (d.TexteNoi.Count == 0)
            s.AppendLine("Nu exista modificari de facut in document.");
        else
            s.AppendLine($"{d.TexteNoi.Count} text(e) cu codul „{d.NumeLayer}” se vor adauga pe layerul imobilelor"
                         + (d.TexteInlocuite.Count > 0 ? $" si se vor elimina {d.TexteInlocuite.Count} cod(uri) eronate." : "."));
        return s.ToString();
    }

    private void BtnAdauga_Click(object sender, RoutedEventArgs e)
    {
        // DeAdaugat tells "Add" apart from the other ways of closing, since closing through "Add"
        // and Cancel both set DialogResult.
        DeAdaugat = true;
        DialogResult = true;
        Close();
    }

    private void BtnAnuleaza_Click(object sender, RoutedEventArgs e)
    {
        // Closes without setting DeAdaugat; DialogResult false is what ShowDialog returns.
        DialogResult = false;
        Close();
    }
}
