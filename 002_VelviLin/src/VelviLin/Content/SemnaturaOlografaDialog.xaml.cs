/*
 * Captures a handwritten signature drawn on the ink canvas panza and turns it into PNG bytes in
 * Png. The colour and thickness controls restyle the default for new strokes and every stroke
 * already drawn. OnSalveaza crops to the strokes plus a margin, renders them at three times their
 * size onto a transparent bitmap and encodes it. Pastreaza only reports the checkbox for the
 * caller.
 */
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VelviLin.Core.PdfEditor.Motor;
using MahApps.Metro.Controls;

namespace VelviLin.Content;

/// <summary>Panou de desen al semnăturii olografe, cu mouse-ul sau stylus-ul.
/// Rezultatul e un PNG transparent, decupat pe conturul trăsăturilor.</summary>
public partial class SemnaturaOlografaDialog : MetroWindow
{
    public byte[]? Png { get; private set; }
    public bool Pastreaza => chkPastreaza.IsChecked == true;

    public SemnaturaOlografaDialog()
    {
        InitializeComponent();
        // FitToCurve smooths strokes into curves; keeping pressure lets a stylus vary the line
        // width.
        panza.DefaultDrawingAttributes.FitToCurve = true;
        panza.DefaultDrawingAttributes.IgnorePressure = false;
        AplicaCuloarea();
    }

    /// <summary>
    /// Any state other than the black option checked gives the blue ink.
    /// </summary>
    private Color Culoare => rbNegru.IsChecked == true
        ? Colors.Black
        : Color.FromRgb(16, 42, 140);

    private void AplicaCuloarea()
    {
        if (panza is null)
            return;                                    // în timpul InitializeComponent
        panza.DefaultDrawingAttributes.Color = Culoare;
        panza.DefaultDrawingAttributes.Width = sliderGrosime.Value;
        panza.DefaultDrawingAttributes.Height = sliderGrosime.Value;
        // Existing strokes are restyled too, so the whole signature always has one colour and
        // width.
        foreach (var trait in panza.Strokes)
        {
            trait.DrawingAttributes.Color = Culoare;
            trait.DrawingAttributes.Width = sliderGrosime.Value;
            trait.DrawingAttributes.Height = sliderGrosime.Value;
        }
    }

    private void OnCuloareSchimbata(object sender, RoutedEventArgs e) => AplicaCuloarea();
    private void OnGrosimeSchimbata(object sender, RoutedPropertyChangedEventArgs<double> e) => AplicaCuloarea();

    private void OnSterge(object sender, RoutedEventArgs e)
    {
        panza.Strokes.Clear();
        txtEroare.Visibility = Visibility.Collapsed;
    }

    private void OnSalveaza(object sender, RoutedEventArgs e)
    {
        // An empty canvas is refused, since it would have no stroke bounds to crop to.
        if (panza.Strokes.Count == 0)
        {
            txtEroare.Text = "Trasaţi cu mouse-ul sau stylus-ul semnătura înainte de a o salva.";
            txtEroare.Visibility = Visibility.Visible;
            return;
        }
        // Decupaj pe conturul trăsăturilor + 4 px margine, scalat la 3×
        // pentru claritate.
        Rect bounds = panza.Strokes.GetBounds();
        // Inflate adds 4 on each side: bounds of 100×40 become 108×48, which is 324×144 pixels at
        // scale 3.
        bounds.Inflate(4, 4);
        const double scara = 3;
        var latime = Math.Max(1, (int)Math.Ceiling(bounds.Width * scara));
        var inaltime = Math.Max(1, (int)Math.Ceiling(bounds.Height * scara));
        var vizual = new DrawingVisual();
        using (var dc = vizual.RenderOpen())
        {
            // The translate is pushed last, so it applies first: the crop corner moves to the
            // origin and is then scaled.
            dc.PushTransform(new ScaleTransform(scara, scara));
            dc.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
            panza.Strokes.Draw(dc);
        }
        // At 96 DPI one unit is one pixel, and Pbgra32 keeps the undrawn background transparent.
        var raster = new RenderTargetBitmap(latime, inaltime, 96, 96, PixelFormats.Pbgra32);
        raster.Render(vizual);
        raster.Freeze();
        Png = PaginiDinImagini.CaPng(raster);
        DialogResult = true;
        Close();
    }

    private void OnAnuleaza(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
