/*
 * Gathers the signing choices (reason, location, box lines, handwritten image and timestamp flag)
 * and previews the visible signature box. The starting values come from an appearance config and
 * signing settings, either passed in or loaded here. Field edits restart a 150 ms timer, so the
 * preview is rebuilt once typing pauses: AspectSemnatura builds a one-page PDF and DocumentPdfium
 * renders page 0 into the image. The public results are set only by OnSemneaza, which also writes
 * them back into the config objects.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Core.PdfEditor.Semnare;
using MahApps.Metro.Controls;

namespace VelviLin.Content;

/// <summary>Dialogul semnăturii digitale: motivul, locaţia, rândurile casetei,
/// semnătura olografă şi marca temporală, cu previzualizarea casetei. Când
/// dialogul îşi încarcă singur aspectul şi setările, valorile alese sunt
/// persistate la semnare pentru următoarea semnare.</summary>
public partial class SemnareDialog : MetroWindow
{
    public string Motiv { get; private set; } = string.Empty;
    public string Locatie { get; private set; } = string.Empty;
    public List<string> Randuri { get; private set; } = new();
    /// <summary>Png-ul semnăturii olografe de afişat în casetă, null dacă
    /// nu s-a ales o semnătură anume.</summary>
    public byte[]? Olograf { get; private set; }
    public bool MarcaTemporala { get; private set; }

    private readonly X509Certificate2 _certificat;
    /// <summary>
    /// Size of the visible box. When it is null, the box panel is hidden, no preview is made,
    /// Olograf stays null and the lines and handwritten choice are not stored.
    /// </summary>
    private readonly Size? _cadru;
    private readonly DispatcherTimer _temporizator;
    private readonly SignatureAppearanceConfig _aspect;
    private readonly SetariSemnare _setari;
    private readonly bool _pastreaza;

    /// <summary><paramref name="semnaturiOlografe"/> — căile imaginilor PNG oferite
    /// în lista semnăturilor olografe. Când <paramref name="aspect"/> şi
    /// <paramref name="setari"/> lipsesc amândouă, dialogul le încarcă singur şi
    /// le salvează la semnare.</summary>
    public SemnareDialog(X509Certificate2 certificat, Size? cadru,
        IReadOnlyList<string> semnaturiOlografe,
        SignatureAppearanceConfig? aspect = null, SetariSemnare? setari = null)
    {
        InitializeComponent();
        _certificat = certificat;
        _cadru = cadru;
        // Saving happens only when both objects were omitted. If just one is passed in, the other
        // is loaded but neither is saved.
        _pastreaza = aspect is null && setari is null;
        _aspect = aspect ?? SignatureAppearanceConfig.Load();
        _setari = setari ?? SetariSemnare.Citeste();

        txtCertificat.Text = certificat.GetNameInfo(X509NameType.SimpleName, false);
        // Passing true to GetNameInfo returns the issuer's name rather than the subject's.
        txtEmitent.Text = $"Emitent: {certificat.GetNameInfo(X509NameType.SimpleName, true)}" +
                          $" — valid până la {certificat.NotAfter:dd.MM.yyyy}";
        txtMotiv.Text = _aspect.Reason;
        txtLocatie.Text = _aspect.Location;
        txtRanduri.Text = string.Join("\n", _aspect.Lines);
        chkMarcaTemporala.IsChecked = _setari.MarcaTemporala;
        // This first item has a null Tag and stands for "no handwritten signature"; OlografAles
        // returns null for it.
        cmbOlograf.Items.Add(new ComboBoxItem { Content = "(nu afişa o semnătură olografă)", Tag = null, VerticalContentAlignment = VerticalAlignment.Center });
        foreach (string cale in semnaturiOlografe)
        {
            var item = new ComboBoxItem { Tag = cale };
            item.Content = new Border
            {
                Background = Brushes.White,
                Padding = new Thickness(2),
                Child = new Image { Source = Decodeaza(cale), Height = 30, MaxWidth = 200, Stretch = System.Windows.Media.Stretch.Uniform }
            };
            cmbOlograf.Items.Add(item);
        }
        // Reselects the saved image by matching its path in Tag. If nothing was saved, or the path
        // is no longer offered, the "none" item is selected.
        cmbOlograf.SelectedItem = cmbOlograf.Items.OfType<ComboBoxItem>()
            .FirstOrDefault(i => _setari.Olograf is not null && Equals(i.Tag, _setari.Olograf))
            ?? (object)cmbOlograf.Items[0];
        panouCaseta.Visibility = cadru is null ? Visibility.Collapsed : Visibility.Visible;

        _temporizator = new DispatcherTimer(DispatcherPriority.Background)
        { Interval = TimeSpan.FromMilliseconds(150) };
        // Stopping inside Tick makes the timer fire once per burst of edits.
        _temporizator.Tick += (_, _) => { _temporizator.Stop(); ActualizeazaPrevizualizarea(); };
        // The first preview is made on Loaded, because OnCampModificat ignores changes until then.
        Loaded += OnResetCaseta;
    }

    /// <summary>Decodare la 60 px înălţime, cât cere miniatura din listă;
    /// null dacă imaginea nu poate fi citită.</summary>
    private static System.Windows.Media.Imaging.BitmapSource? Decodeaza(string cale)
    {
        try
        {
            var bmp = new System.Windows.Media.Imaging.BitmapImage();
            bmp.BeginInit();
            // OnLoad reads the whole image during EndInit, so the file is not held open. A missing
            // or unreadable file throws and ends up as null.
            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bmp.UriSource = new Uri(cale);
            bmp.DecodePixelHeight = 60;
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private void OnCampModificat(object sender, RoutedEventArgs e)
    {
        // Change events raised while the XAML fills the fields arrive before load and are ignored.
        if (!IsLoaded)
            return;
        // Restarting the timer pushes the preview back 150 ms after every edit.
        _temporizator.Stop();
        _temporizator.Start();
    }

    private List<string> CitesteRanduri() =>
        txtRanduri.Text.Replace("\r", "").Split('\n').Where(l => !string.IsNullOrWhiteSpace(l)).ToList();

    /// <summary>
    /// The typed lines are resolved against the certificate's simple name before they are used in
    /// the preview or the result.
    /// </summary>
    private List<string> PregatesteCaseta() =>
        new SignatureAppearanceConfig { Lines = CitesteRanduri() }
            .ResolveLines(_certificat.GetNameInfo(X509NameType.SimpleName, false));

    private byte[]? OlografAles()
    {
        if (cmbOlograf.SelectedItem is not ComboBoxItem item || item.Tag is not string cale)
            return null;
        // The image file is read fresh on each call; only an IOException is turned into null.
        try { return File.ReadAllBytes(cale); } catch (IOException) { return null; }
    }

    /// <summary>Re-randează caseta semnăturii cu AspectSemnatura şi afişează
    /// rezultatul.</summary>
    private void ActualizeazaPrevizualizarea()
    {
        if (_cadru is not { } cadru)
            return;
        try
        {
            using var doc = DocumentPdfium.Deschide(
                AspectSemnatura.Construieste(cadru, PregatesteCaseta(), OlografAles(), PdfSigningHelper.SignatureWatermarkImagePath),
                null, false);
            const int latimeMax = 486, inaltimeMax = 150;
            // The box is scaled to fit 486×150, with the scale capped at 1.5. A 200×50 box gives
            // min(2.43, 3) = 2.43, which is capped to 1.5, so it is shown at 300×75 and rendered
            // at 600×150 pixels.
            double factor = Math.Min(1.5, Math.Min(latimeMax / cadru.Width, inaltimeMax / cadru.Height));
            // The pixel sizes are doubled for sharpness and kept at a minimum of 1.
            int px = Math.Max(1, (int)(cadru.Width * factor * 2)), py = Math.Max(1, (int)(cadru.Height * factor * 2));
            imgPrevizualizare.Source = doc.Randeaza(0, px, py);
            imgPrevizualizare.Width = cadru.Width * factor;
            imgPrevizualizare.Height = cadru.Height * factor;
            txtEroare.Visibility = Visibility.Collapsed;
        }
        catch (Exception ex)
        {
            // The image is not cleared on failure, so the last good preview stays visible under
            // the error message.
            txtEroare.Text = $"Previzualizarea n-a putut fi generată: {ex.Message}";
            txtEroare.Visibility = Visibility.Visible;
        }
    }

    private void OnSemneaza(object sender, RoutedEventArgs e)
    {
        Motiv = txtMotiv.Text.Trim();
        Locatie = txtLocatie.Text.Trim();
        Randuri = PregatesteCaseta();
        Olograf = _cadru is not null ? OlografAles() : null;
        MarcaTemporala = chkMarcaTemporala.IsChecked == true;
        _aspect.Reason = Motiv;
        _aspect.Location = Locatie;
        // Stored lines are the raw, unresolved text. They are replaced only when there is a box
        // and at least one non-blank line, so clearing the field keeps the earlier lines.
        if (_cadru is not null && CitesteRanduri().Count > 0)
            _aspect.Lines = CitesteRanduri();
        _setari.MarcaTemporala = MarcaTemporala;
        if (_cadru is not null)
            _setari.Olograf = (cmbOlograf.SelectedItem as ComboBoxItem)?.Tag as string;
        // Objects passed in by the caller are still changed in place, but only objects loaded here
        // are saved.
        if (_pastreaza)
        {
            _aspect.Save();
            _setari.Salveaza();
        }
        DialogResult = true;
        Close();
    }

    private void OnAnuleaza(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void OnResetCaseta(object sender, RoutedEventArgs e)
    {
        ActualizeazaPrevizualizarea();
        txtMotiv.Focus();
    }
}
