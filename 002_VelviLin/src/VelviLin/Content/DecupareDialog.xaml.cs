/*
 * Shows a page image under a shaded overlay and lets the user choose the area to keep in three
 * ways: by dragging on the preview, by typing the four margins in millimetres, or by an automatic
 * scan for non-white pixels. Every route goes through ArataZona, which clips the rectangle to the
 * page, stores it in _zona as page fractions and redraws the overlay. Unless the edit came from
 * the boxes themselves, it also rewrites the boxes. Apply turns those fractions back into margins
 * in points. The caller reads Margini, DoarSelectate and EliminaDecuparea once DialogResult is
 * true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MahApps.Metro.Controls;

namespace VelviLin.Content;

/// <summary>Decuparea paginilor: imaginea paginii cu un dreptunghi tras cu mouse-ul; coordonatele se pot ajusta
/// manual în milimetri. Zona păstrată se exprimă ca fracție (0–1) față de pagină.</summary>
public partial class DecupareDialog : MetroWindow
{
    /// <summary>
    /// Millimetres per point, where a point is 1/72 inch, so about 0.3528. Mm multiplies by this
    /// value and CitesteMm divides by it.
    /// </summary>
    private const double MmPePunct = 25.4 / 72d;
    /// <summary>
    /// Target preview height in device-independent pixels. The constructor lowers it when the width
    /// would pass 340.
    /// </summary>
    private const double InaltimeMaxima = 460;

    private readonly BitmapSource _pagina;
    private readonly Size _marimePuncte; // pagina vizibilă, în puncte

    /// <summary>Marginile de tăiat, în puncte, față de colțul paginii.</summary>
    public Thickness Margini { get; private set; }
    public bool DoarSelectate { get; private set; }
    public bool EliminaDecuparea { get; private set; }

    public DecupareDialog(BitmapSource pagina, Size marimePuncte, int selectate, int total)
    {
        InitializeComponent();
        _pagina = pagina;
        _marimePuncte = marimePuncte;

        // previzualizarea se dimensionează pe raportul real al paginii
        double raport = marimePuncte.Width > 0 ? marimePuncte.Height / marimePuncte.Width : 1.414;
        double h = InaltimeMaxima;
        double w = h / raport;
        if (w > 340) { w = 340; h = w * raport; }
        previzualizare.Width = w;
        previzualizare.Height = h;

        imagine.Source = pagina;

        // With nothing selected, the "selected" choice is disabled and "all pages" is preselected
        // instead.
        rbSelectate.Content = selectate > 0 ? $"Obiectele selectate ({selectate})" : "Obiectele selectate (nici unul)";
        rbSelectate.IsEnabled = selectate > 0;
        rbToate.Content = $"Toate paginile ({total})";
        (selectate > 0 ? rbSelectate : rbToate).IsChecked = true;

        // Starts with the whole page kept, so all four boxes show 0.
        ArataZona(new Rect(0, 0, 1, 1));
    }

    /// <summary>Zona păstrată, ca fracție (0–1) față de pagină.</summary>
    private Rect _zona;

    /// <param name="scrieCifrele">false la modificarea cifrelor, ca să nu se rescrie cifrele în curs de tastare.</param>
    private void ArataZona(Rect d, bool scrieCifrele = true)
    {
        // Clipping to the unit square drops any part off the page. If nothing is left, the Rect is
        // empty and the previous zone and overlay stay unchanged.
        d.Intersect(new Rect(0, 0, 1, 1));
        if (d.IsEmpty) return;
        _zona = d;
        DeseneazaZona();
        if (!scrieCifrele) return;

        // Setting the four boxes fires Margine_Modificata for each one. The flag stops those events
        // from re-parsing half-updated values back into the zone.
        _scriuCifrele = true;
        // Bottom and right are distances from the far edges, hence 1 - Bottom and 1 - Right. For
        // example, Bottom 0.9 on an 841.89 pt page gives about 84.19 pt, shown as 29.7.
        txtSus.Text = Mm(d.Top * _marimePuncte.Height);
        txtJos.Text = Mm((1 - d.Bottom) * _marimePuncte.Height);
        txtStanga.Text = Mm(d.Left * _marimePuncte.Width);
        txtDreapta.Text = Mm((1 - d.Right) * _marimePuncte.Width);
        _scriuCifrele = false;
    }

    /// <summary>
    /// Uses the current culture, so the decimal separator may be a comma. CitesteMm accepts either
    /// separator.
    /// </summary>
    private static string Mm(double puncte) => (puncte * MmPePunct).ToString("0.##", CultureInfo.CurrentCulture);

    // scrierea cifrelor în cele patru casete rescrie zona, dar nu trebuie să ștergă ce se tastează
    private bool _scriuCifrele;

    /// <summary>Citește o valoare din caseta dată: marginea, în puncte. Gol = margine zero.</summary>
    private static bool CitesteMm(System.Windows.Controls.TextBox t, out double puncte)
    {
        puncte = 0;
        // "12,5" becomes "12.5", parsed with the invariant culture, and gives about 35.43 pt. A
        // negative or unparsable value returns false, and the caller then ignores the whole edit.
        string s = t.Text.Trim().Replace(',', '.');
        if (s.Length == 0) return true;
        if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double mm) || mm < 0)
            return false;
        puncte = mm / MmPePunct;
        return true;
    }

    // ajustare precisă: modifici o valoare, se mută marginea corespunzătoare
    private void Margine_Modificata(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // Skips events raised by ArataZona's own writes and events that arrive before the last box
        // exists. It also avoids dividing by a zero page width below.
        if (_scriuCifrele || txtDreapta == null || _marimePuncte.Width <= 0) return;
        if (!CitesteMm(txtSus, out double su) || !CitesteMm(txtJos, out double jos) ||
            !CitesteMm(txtStanga, out double st) || !CitesteMm(txtDreapta, out double dr)) return;

        double lat = _marimePuncte.Width, lun = _marimePuncte.Height;
        // Left and top margins become fractions from the near edges; right and bottom are
        // subtracted from 1.
        var z = new Rect(new Point(st / lat, su / lun), new Point(1 - dr / lat, 1 - jos / lun));
        if (z.Width <= 0 || z.Height <= 0) return;
        // scrieCifrele is false so the box being typed in is not overwritten mid-entry.
        ArataZona(z, scrieCifrele: false);
    }

    private void DeseneazaZona()
    {
        // The overlay canvas is rebuilt from nothing on each call.
        strat.Children.Clear();
        double W = previzualizare.Width, H = previzualizare.Height;
        // Converts the zone from page fractions to preview pixels.
        var r = new Rect(_zona.X * W, _zona.Y * H, _zona.Width * W, _zona.Height * H);
        // dincolo de zona păstrată, pagina se estompează
        var umbra = new SolidColorBrush(Color.FromArgb(0x99, 0x10, 0x10, 0x10));
        void Banda(double x, double y, double w, double hh)
        {
            if (w <= 0 || hh <= 0) return;
            var b = new Rectangle { Width = w, Height = hh, Fill = umbra };
            Canvas.SetLeft(b, x);
            Canvas.SetTop(b, y);
            strat.Children.Add(b);
        }
        // Full-width bands go above and below; the side bands span only the zone's height, so no
        // band overlaps another. Banda skips zero-size bands, such as when the zone touches an
        // edge.
        Banda(0, 0, W, r.Top);
        Banda(0, r.Bottom, W, H - r.Bottom);
        Banda(0, r.Top, r.Left, r.Height);
        Banda(r.Right, r.Top, W - r.Right, r.Height);

        // Dashed frame in the theme accent colour, at least 1 pixel in each direction.
        var cadru = new Rectangle
        {
            Width = Math.Max(1, r.Width),
            Height = Math.Max(1, r.Height),
            Stroke = (Brush)FindResource("MahApps.Brushes.Accent"),
            StrokeThickness = 2,
            StrokeDashArray = new DoubleCollection { 4, 2 }
        };
        Canvas.SetLeft(cadru, r.X);
        Canvas.SetTop(cadru, r.Y);
        strat.Children.Add(cadru);
    }

    private Point PunctFractie(MouseEventArgs e)
    {
        Point p = e.GetPosition(previzualizare);
        // Clamped to 0–1, so dragging past the preview edge pins the corner to that edge.
        return new Point(Math.Clamp(p.X / previzualizare.Width, 0, 1), Math.Clamp(p.Y / previzualizare.Height, 0, 1));
    }

    private Point? _start;

    private void Previzualizare_MouseDown(object sender, MouseButtonEventArgs e)
    {
        _start = PunctFractie(e);
        // Capture keeps move and up events arriving while the pointer is outside the preview.
        previzualizare.CaptureMouse();
    }

    private void Previzualizare_MouseMove(object sender, MouseEventArgs e)
    {
        // Acts only during a drag that started on the preview with the left button still held.
        if (_start is not { } s || e.LeftButton != MouseButtonState.Pressed) return;
        // Rect built from two points normalises itself, so the drag can go in any direction.
        var r = new Rect(s, PunctFractie(e));
        // Drags under 1% of the preview in either direction are ignored, so a plain click leaves
        // the zone as it was.
        if (r.Width > 0.01 && r.Height > 0.01) ArataZona(r);
    }

    private void Previzualizare_MouseUp(object sender, MouseButtonEventArgs e)
    {
        _start = null;
        previzualizare.ReleaseMouseCapture();
    }

    private void Auto_Click(object sender, RoutedEventArgs e)
    {
        if (_pagina is null) return;
        // Bgra32 gives 4 bytes per pixel in blue, green, red, alpha order. The row stride is
        // therefore W * 4.
        var px = new FormatConvertedBitmap(_pagina, PixelFormats.Bgra32, null, 0);
        int W = px.PixelWidth, H = px.PixelHeight;
        int rand = W * 4;
        var date = new byte[rand * H];
        px.CopyPixels(date, rand, 0);

        // fundalul alb: pixelii cu luminozitate de cel puțin 235 se ignoră
        int xStg = W, yStg = H, xDr = -1, yJs = -1;
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
            {
                int i = y * rand + x * 4;
                // Rec. 601 luma weights applied to blue, green and red. Alpha is not considered.
                double luminos = 0.114 * date[i] + 0.587 * date[i + 1] + 0.299 * date[i + 2];
                if (luminos >= 235) continue;
                if (x < xStg) xStg = x;
                if (x > xDr) xDr = x;
                if (y < yStg) yStg = y;
                if (y > yJs) yJs = y;
            }
        // xDr stays -1 only when every pixel is at or above 235.
        if (xDr < 0) { txtEroare.Text = "Pagina nu are un conținut distinct."; txtEroare.Visibility = Visibility.Visible; return; }

        // o margine de 2 mm în jurul conținutului
        double marH = 2 * 72 / 25.4 / _marimePuncte.Width;
        double marV = 2 * 72 / 25.4 / _marimePuncte.Height;
        ArataZona(new Rect(new Point(xStg / (double)W - marH, yStg / (double)H - marV),
                           new Point((xDr + 1) / (double)W + marH, (yJs + 1) / (double)H + marV)));
    }

    private void Aplica_Click(object sender, RoutedEventArgs e)
    {
        double W = _marimePuncte.Width, H = _marimePuncte.Height;
        // Order is left, top, right, bottom, in points from each page edge.
        Margini = new Thickness(_zona.Left * W, _zona.Top * H,
                                (1 - _zona.Right) * W, (1 - _zona.Bottom) * H);
        // A total under half a point means the zone is practically the whole page.
        if (Margini.Left + Margini.Top + Margini.Right + Margini.Bottom < 0.5)
        {
            txtEroare.Text = "Zona de decupat să fie mai mică decât pagina.";
            txtEroare.Visibility = Visibility.Visible;
            return;
        }
        DoarSelectate = rbSelectate.IsChecked == true;
        DialogResult = true;
        Close();
    }

    private void EliminaDecuparea_Click(object sender, RoutedEventArgs e)
    {
        // Records only the scope; Margini is not set on this path.
        EliminaDecuparea = true;
        DoarSelectate = rbSelectate.IsChecked == true;
        DialogResult = true;
        Close();
    }

    private void Anuleaza_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
