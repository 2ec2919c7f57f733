/*
 * Modal editor that lets the user rotate, crop and free-warp one raster tile, returning the
 * choices through ResultCrop, ResultRotation and ResultSkew. On Loaded the image is decoded on a
 * background task at a capped width and handed to the crop canvas together with the existing crop
 * and skew. Rotation is kept as quarter turns plus a fine angle and combined into TotalAngle for
 * the canvas. In crop mode with a skew present, the straightened image is computed off the UI
 * thread and cached by the skew's signature. The canvas's skew-changed event clears that cache,
 * and Done copies the canvas state into the results.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VelviLin.Core.DxfEditor.Raster;

namespace VelviLin.Content;

public partial class RasterTileEditorDialog : Window
{
    /// <summary>
    /// Decode width cap in pixels. DecodePixelWidth alone keeps the aspect ratio, so height scales
    /// with it.
    /// </summary>
    private const int PreviewMaxWidth = 1600;

    private readonly RasterSource _source;
    private int _quarterTurns;
    private double _fineAngle;
    private bool _suppressSliderEvent;
    private bool _suppressModeEvent;
    private System.Windows.Media.Imaging.BitmapSource _originalPreview;

    /// <summary>Tile-ul intins (deformarea libera) deja calculat si semnatura formei
    /// pentru care a fost calculat.</summary>
    private System.Windows.Media.Imaging.BitmapSource _straightenedPreview;
    private string _straightenedSignature;

    public RasterCrop ResultCrop { get; private set; }
    public double ResultRotation { get; private set; }
    public RasterSkew ResultSkew { get; private set; }

    public RasterTileEditorDialog(RasterSource source, RasterCrop crop, double rotation, RasterSkew skew)
    {
        InitializeComponent();
        _source = source;
        txtFileName.Text = source.FileName;
        Title = "Editor raster - " + source.FileName;

        // Splits the rotation into whole quarter turns plus a remainder. Example: 100° → sfert 1,
        // fine 10°, quarter 1. For -135°, Math.Round(-1.5) goes to even, -2, giving fine 45° and
        // quarter ((-2 % 4) + 4) % 4 = 2.
        double norm = Wrap(rotation);
        int sfert = (int)Math.Round(norm / 90.0);
        _fineAngle = norm - sfert * 90.0;
        _quarterTurns = ((sfert % 4) + 4) % 4;

        // Suppressed so the slider handler does not copy the clamped value back into _fineAngle or
        // push an angle to the canvas while the dialog is still being built.
        _suppressSliderEvent = true;
        sliderFine.Value = Math.Clamp(_fineAngle, -45, 45);
        _suppressSliderEvent = false;

        // Results start as the inputs, so Done before the image loads returns the crop and skew
        // unchanged.
        ResultCrop = crop;
        ResultRotation = rotation;
        ResultSkew = skew;

        cropCanvas.CropChanged += () => UpdateInfo();
        cropCanvas.SkewChanged += cropCanvases_SkewChanged;

        // Fereastra se deschide deja in modul Decupare.
        SetMode(RasterEditMode.Crop);
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The existing crop is resolved to a rectangle against the source's Geo before the await,
        // and all source fields are copied into locals for the background lambda.
        Rect? existing = ResultCrop?.Resolve(_source.Geo);
        string calea = _source.FilePath;
        int latimePx = _source.PixelWidth;
        System.Windows.Media.Imaging.BitmapSource img = null;
        string eroare = null;
        try
        {
            // Decodarea (JPEG-2000 etc.) intr-un task: fereastra afiseaza imediat indicatorul de
            // incarcare si ramane reactiva.
            img = await Task.Run(() => LoadImage(calea, latimePx));
        }
        catch (Exception ex) { eroare = ex.Message; }
        // img stays null only when loading threw; the exception message is then shown in place of
        // the loading text.
        if (img == null)
        {
            txtLoading.Text = "Nu s-a putut incarca imaginea." + eroare;
            return;
        }

        _originalPreview = img;
        txtLoading.Visibility = Visibility.Collapsed;
        // Order matters: the canvas needs the image before the skew corners, and UpdatePreview
        // returns early until _originalPreview is set.
        cropCanvas.SetImage(img, _source, TotalAngle, existing);
        cropCanvas.SetSkew(ResultSkew?.Corners);
        UpdatePreview();
        UpdateInfo();
    }

    /// <summary>Decizia dupa mod: in Skew arata originalul; in Decupare arata poza intinsa
    /// (daca exista deformare).</summary>
    private void UpdatePreview()
    {
        if (_originalPreview == null) return;
        // Skew mode always shows the unwarped original so the corners are dragged on the real
        // image; crop mode without a skew has nothing to straighten.
        if (cropCanvas.Mode == RasterEditMode.Skew || !cropCanvas.HasSkew)
        {
            cropCanvas.SetPreview(_originalPreview);
            return;
        }

        var skew = RasterSkew.FromCorners(cropCanvas.SkewCorners[0], cropCanvas.SkewCorners[1],
            cropCanvas.SkewCorners[2], cropCanvas.SkewCorners[3]);
        string semnatura = skew.Signature();

        // Reutilizam un rezultat deja calculat pentru aceeasi forma (de ex. cand revii din
        // Decupare fara sa fi miscat cozile) - fara recalculare.
        if (_straightenedPreview != null && _straightenedSignature == semnatura)
        {
            cropCanvas.SetPreview(_straightenedPreview);
            return;
        }

        // Deformarea libera e grea (un Bilinear per pixel): pe fundal, nu pe firul UI.
        System.Windows.Media.Imaging.BitmapSource sursa = _originalPreview;
        int latimeNativa = _source.PixelWidth;
        _ = Task.Run(() => RasterWarp.Straighten(sursa, skew, latimeNativa))
          .ContinueWith(t =>
          {
              // The continuation runs on the UI context captured here, so the fields and canvas
              // are touched on the UI thread. The result is cached even if the mode has changed,
              // but shown only in crop mode.
              if (t.Result == null) return;
              _straightenedPreview = t.Result;
              _straightenedSignature = semnatura;
              // Se aplica doar daca fereastra e inca in modul Decupare.
              if (cropCanvas.Mode == RasterEditMode.Crop) cropCanvas.SetPreview(t.Result);
          }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Any corner move makes the cached straightened image stale, so both the image and its
    /// signature are dropped.
    /// </summary>
    private void cropCanvases_SkewChanged()
    {
        _straightenedPreview = null;
        _straightenedSignature = null;
        UpdateInfo();
    }

    private void ModeCrop_Checked(object sender, RoutedEventArgs e) => SetMode(RasterEditMode.Crop);
    private void ModeSkew_Checked(object sender, RoutedEventArgs e) => SetMode(RasterEditMode.Skew);

    private void SetMode(RasterEditMode mod)
    {
        // Setting IsChecked below raises the Checked handlers, which call back into SetMode. The
        // flag stops that re-entry, and the null check covers Checked events fired before
        // cropCanvas is assigned.
        if (_suppressModeEvent || cropCanvas == null) return;
        _suppressModeEvent = true;
        btnModeCrop.IsChecked = mod == RasterEditMode.Crop;
        btnModeSkew.IsChecked = mod == RasterEditMode.Skew;
        _suppressModeEvent = false;
        cropCanvas.SetMode(mod);
        UpdatePreview();
        UpdateInfo();
    }

    private static System.Windows.Media.Imaging.BitmapSource LoadImage(string path, int nativeWidth)
    {
        var bi = new System.Windows.Media.Imaging.BitmapImage();
        bi.BeginInit();
        // OnLoad reads the whole file during EndInit and releases it. Freeze makes the bitmap
        // usable from the UI thread even though it was created on a pool thread.
        bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        bi.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache
                         | System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile;
        bi.UriSource = new Uri(path, UriKind.Absolute);
        // Tile-urile JPEG-2000 pot avea zeci de megapixeli: decodam la preview (downscale in
        // codec, nu aloca imaginea intreaga).
        if (nativeWidth > PreviewMaxWidth) bi.DecodePixelWidth = PreviewMaxWidth;
        bi.EndInit();
        bi.Freeze();
        return bi;
    }

    private double TotalAngle => Wrap(_quarterTurns * 90.0 + _fineAngle);

    /// <summary>
    /// C#'s % keeps the sign, so the two corrections map any angle into (-180, 180]. Example: 270 →
    /// -90, -180 → 180, 540 → 180.
    /// </summary>
    private static double Wrap(double angle)
    {
        double a = angle % 360.0;
        if (a > 180) a -= 360;
        if (a <= -180) a += 360;
        return a;
    }

    private void RotateLeft_Click(object sender, RoutedEventArgs e) => Rotate(-1);
    private void RotateRight_Click(object sender, RoutedEventArgs e) => Rotate(+1);

    private void Rotate(int quarters)
    {
        // Keeps _quarterTurns in 0..3: 0 turned left gives ((−1 % 4) + 4) % 4 = 3. With fine 10°,
        // TotalAngle = Wrap(280) = -80.
        _quarterTurns = ((_quarterTurns + quarters) % 4 + 4) % 4;
        cropCanvas.SetAngle(TotalAngle);
        UpdateInfo();
    }

    private void sliderFine_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Skips the change raised when the code itself sets the slider, as in the constructor and
        // Reset.
        if (_suppressSliderEvent) return;
        _fineAngle = e.NewValue;
        cropCanvas.SetAngle(TotalAngle);
        UpdateInfo();
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // Resets rotation, crop and skew together. The slider is zeroed under suppression so its
        // handler does not repeat the angle update.
        _quarterTurns = 0;
        _fineAngle = 0;
        _suppressSliderEvent = true;
        sliderFine.Value = 0;
        _suppressSliderEvent = false;
        cropCanvas.SetAngle(0);
        cropCanvas.ResetCrop();
        cropCanvas.ResetSkew();
        UpdatePreview();
        UpdateInfo();
    }

    private void UpdateInfo()
    {
        // Guards against calls before the text blocks exist, such as a canvas event raised during
        // construction.
        if (txtAngle == null || txtInfo == null) return;
        txtAngle.Text = FormattableString.Invariant($"{TotalAngle:0.##}°");
        txtModeHint.Text = cropCanvas.Mode == RasterEditMode.Skew
            ? "Trage colturile spre zona dreapta."
            : "Seteaza decuparea. Trage din margine pentru a misca imaginea.";
        // With no image loaded yet there is no world crop to describe, so the info line stays
        // empty.
        if (cropCanvas.Preview == null) { txtInfo.Text = ""; return; }

        if (cropCanvas.Mode == RasterEditMode.Skew)
        {
            var c = cropCanvas.SkewCorners;
            txtInfo.Text = cropCanvas.HasSkew
                ? "Colturi: " + string.Join(" · ", c.Select(p => FormattableString.Invariant($"({p.X:0.#}, {p.Y:0.#})")))
                : "Fara deformare libera.";
            return;
        }

        var wc = cropCanvas.WorldCrop;
        txtInfo.Text =
            FormattableString.Invariant($"Dimensiune zona: {wc.Width:0.###} × {wc.Height:0.###}") +
            FormattableString.Invariant($"   (X {wc.X:0.###} → {wc.Right:0.###}, Y {wc.Y:0.###} → {wc.Bottom:0.###})") +
            (cropCanvas.HasCrop ? "" : "   Fara decupare.") +
            (cropCanvas.HasSkew ? "   Cu deformare libera." : "");
    }

    private void Done_Click(object sender, RoutedEventArgs e)
    {
        // Crop and skew are read from the canvas only after an image was loaded; otherwise the
        // input values stay. Rotation is always taken from TotalAngle, so an input of 370° comes
        // back as 10°.
        if (cropCanvas.Preview != null)
        {
            ResultCrop = cropCanvas.HasCrop ? RasterCrop.FromWorldRect(cropCanvas.WorldCrop) : null;
            ResultSkew = cropCanvas.HasSkew
                ? RasterSkew.FromCorners(cropCanvas.SkewCorners[0], cropCanvas.SkewCorners[1], cropCanvas.SkewCorners[2], cropCanvas.SkewCorners[3])
                : null;
        }
        ResultRotation = TotalAngle;
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
