/*
 * Collects how to split a PDF: by bookmark ranges, equal page steps, chapter starts or a maximum
 * size. The constructor enables only the modes with data and preselects one, and every control
 * change reruns Previzualizeaza, which calls Planuieste for the current mode, segments and titles
 * and shows a description with sample names. Ok_Click plans again, validates, copies the result
 * into the public properties, asks before overwriting matching files, and closes with DialogResult
 * true. Size mode plans no segments here; it only passes MaximMegaocteti on.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Motor;
using Ookii.Dialogs.Wpf;

namespace VelviLin.Content;

/// <summary>
/// Împărțirea unui document PDF în mai multe documente: după marcaje, la
/// intervale egale, după capitole sau după dimensiunea maximă a unui document.
/// </summary>
public partial class ImpartireDialog
{
    private readonly int _numarPagini;
    /// <summary>
    /// Bookmark page ranges, returned unchanged in bookmark mode.
    /// </summary>
    private readonly List<(int Primul, int Ultimul)> _marcaje;
    /// <summary>
    /// Chapter start pages with titles, used for both segments and names in chapter mode.
    /// </summary>
    private readonly List<(int Pagina, string Titlu)> _capitole;

    /// <summary>Modul ales (marcaje, intervale egale, capitole, dimensiune).</summary>
    public ModImpartire Mod { get; private set; }

    /// <summary>Segmentele planificate, dacă dialogul a fost acceptat.</summary>
    public List<(int Start, int End)> Segmente { get; private set; } = new();

    /// <summary>Titlurile segmentelor (doar în modul capitole).</summary>
    public List<string> Titluri { get; private set; } = new();

    /// <summary>Folderul ales pentru documentele rezultate, dacă dialogul a fost acceptat.</summary>
    public string Folder { get; private set; } = string.Empty;

    /// <summary>Prefixul denumirilor, dacă dialogul a fost acceptat.</summary>
    public string Prefix { get; private set; } = string.Empty;

    /// <summary>Limita (megaocteți) pentru ModImpartire.Marime.</summary>
    public double MaximMegaocteti { get; private set; }

    public ImpartireDialog(string numeDocument, string folder, int numarPagini,
                           List<(int Primul, int Ultimul)> marcaje,
                           List<(int Pagina, string Titlu)> capitole)
    {
        // Must run first so the radio buttons and text boxes exist before they are filled.
        InitializeComponent();
        _numarPagini = numarPagini;
        _marcaje = marcaje;
        _capitole = capitole;

        // An empty bookmark list gets a different label and a disabled radio, so that mode cannot
        // be chosen.
        rbMarcaje.Content = marcaje.Count > 0
            ? baa.cal.aQk() + marcaje.Count + baa.cal.aQL()
            : baa.cal.aQK();
        rbMarcaje.IsEnabled = marcaje.Count > 0;
        // Same rule for chapters: zero chapters disables the mode.
        rbCapitole.Content = capitole.Count > 0
            ? baa.cal.aQM() + capitole.Count + baa.cal.aq()
            : baa.cal.aQl();
        rbCapitole.IsEnabled = capitole.Count > 0;

        txtFolder.Text = folder;
        txtPrefix.Text = numeDocument;
        (marcaje.Count > 0 ? rbMarcaje : rbLaFiecare).IsChecked = true;
        // Fills the preview once, since the initial settings may not raise change events after the
        // controls exist.
        Previzualizeaza();
    }

    private void Schimbat(object d, RoutedEventArgs e)
    {
        // Change events can fire while the XAML is still loading; this guard and the null check in
        // Previzualizeaza skip those calls.
        if (IsLoaded || txtPrevizualizare != null) Previzualizeaza();
    }

    // Scrierea pasului alege modul intervalelor egale
    private void RbLaFiecare_Click(object d, RoutedEventArgs e) =>
        rbLaFiecare.IsChecked = true;

    // Scrierea limitei alege modul după dimensiune
    private void RbCapitole_Click(object d, RoutedEventArgs e) =>
        rbMarime.IsChecked = true;

    private void Previzualizeaza()
    {
        if (txtPrevizualizare == null || txtExempluNume == null) return;
        var (mod, segmente, titluri) = Planuieste();
        // Size mode has no segments yet, so a fixed text replaces the description.
        txtPrevizualizare.Text = mod == ModImpartire.Marime
            ? baa.cal.aQm()
            : Impartire.Descriere(segmente);

        // Exemplul denumirii arată primele denumiri ale documentelor rezultate.
        string baza = string.IsNullOrWhiteSpace(txtPrefix.Text)
            ? baa.cal.Be() : txtPrefix.Text.Trim();
        var cu = mod == ModImpartire.Capitole ? _capitole.Select(c => c.Titlu).ToList() : null;
        // At least one name is requested even when no segments exist, such as in size mode, so
        // there is a first name to show.
        var nume = Impartire.Nume(baza, Math.Max(1, segmente.Count), cu);
        // Shows the first name, the second when there is one, and a different ending when more
        // than two follow.
        txtExempluNume.Text = baa.cal.aQN() + nume[0]
            + (nume.Count > 1 ? baa.cal.aQ() + nume[1]
                + (nume.Count > 2 ? baa.cal.OL() : baa.cal.v()) : baa.cal.v());
    }

    private (ModImpartire mod, List<(int, int)> segmente, List<string> titluri) Planuieste()
    {
        // Radios are checked in order; when none of the first three is set, the equal-step mode
        // below applies.
        if (rbMarcaje.IsChecked == true) return (ModImpartire.Marcaje, _marcaje, new List<string>());
        if (rbCapitole.IsChecked == true)
        {
            // Each chapter start opens a segment that runs until the next start or the last page.
            var segmente = Impartire.DupaInceputuri(_numarPagini, _capitole.Select(c => c.Pagina));
            var titluri = new List<string>();
            // A segment with no matching chapter gets a null title from the default tuple; a
            // segment at page 0 then takes baa.cal.aQn, any other an empty string.
            foreach (var (start, _) in segmente)
                titluri.Add(_capitole.FirstOrDefault(c => c.Pagina == start).Titlu
                            ?? (start == 0 ? baa.cal.aQn() : string.Empty));
            return (ModImpartire.Capitole, segmente, titluri);
        }
        if (rbMarime.IsChecked == true)
            // Mărimea stabilește singură segmentele, din maximul ales.
            return (ModImpartire.Marime, new(), new());
        // Unparsable text such as "abc" becomes step 0; Ok_Click rejects the plan if LaFiecare
        // returns no segments.
        int pas = int.TryParse(txtPas.Text.Trim(), out var p) ? p : 0;
        return (ModImpartire.LaFiecare, Impartire.LaFiecare(_numarPagini, pas), new());
    }

    private void Browse_Click(object d, RoutedEventArgs e)
    {
        var dialog = new VistaFolderBrowserDialog
        {
            Description = baa.cal.aQO(),
            UseDescriptionForTitle = true,
            SelectedPath = txtFolder.Text
        };
        // Only an accepted selection replaces the folder text.
        if (dialog.ShowDialog(this) == true)
            txtFolder.Text = dialog.SelectedPath;
    }

    private void Ok_Click(object d, RoutedEventArgs e)
    {
        var (mod, segmente, titluri) = Planuieste();
        // Stays 0 unless size mode parses a positive value.
        double maxim = 0;
        // Arms run top to bottom and the first failing one sets the error; replacing a comma lets
        // "1,5" parse as 1.5 under the invariant culture, and a single segment is rejected outside
        // size mode.
        string eroare = mod switch
        {
            ModImpartire.LaFiecare when segmente.Count == 0 =>
                baa.cal.aQo(),
            ModImpartire.Marime
                when !double.TryParse(txtMb.Text.Trim().Replace(',', '.'),
                        NumberStyles.Float, CultureInfo.InvariantCulture, out maxim) || maxim <= 0 =>
                baa.cal.aQP(),
            _ when segmente.Count == 1 && mod != ModImpartire.Marime =>
                baa.cal.aQp(),
            _ when !Directory.Exists(txtFolder.Text.Trim()) =>
                baa.cal.aQQ(),
            _ when Impartire.CurataNume(txtPrefix.Text).Length == 0 =>
                baa.cal.aQq(),
            _ => null
        };
        if (eroare != null)
        {
            // The error stays on screen and the dialog stays open for correction.
            txtEroare.Text = eroare;
            txtEroare.Visibility = System.Windows.Visibility.Visible;
            return;
        }

        Mod = mod;
        Segmente = segmente;
        Titluri = titluri;
        MaximMegaocteti = maxim;
        Folder = txtFolder.Text.Trim();
        // The cleaned prefix that passed validation is the one stored and used in the file
        // pattern.
        Prefix = Impartire.CurataNume(txtPrefix.Text);

        // Documentele existente cu același prefix se suprapun doar după confirmare
        string model = Prefix + baa.cal.aQR();
        // Any file in the folder matching the prefix plus the baa.cal.aQR pattern triggers the
        // confirmation.
        if (Directory.EnumerateFiles(Folder, model).Any())
        {
            var raspuns = MessageBox.Show(this,
                baa.cal.aQr() + Prefix + baa.cal.aQS(),
                baa.cal.On(),
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            // Declining keeps the dialog open, with the properties holding the values just stored.
            if (raspuns != MessageBoxResult.Yes) return;
        }
        DialogResult = true;
        Close();
    }

    private void Renunta_Click(object d, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
