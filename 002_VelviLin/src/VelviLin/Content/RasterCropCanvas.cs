/*
 * Interactive surface for cropping or skewing a raster. It draws the preview through a chain of
 * matrices: native pixels to drawing, then drawing to screen. In crop mode a mouse drag builds a
 * rectangle in drawing coordinates, clipped to the rotated image's bounds. In skew mode a drag
 * moves one corner handle, stored in native pixels. SetImage must run before any interaction.
 * Callers listen for CropChanged and SkewChanged, which fire on every drag step and on reset, then
 * read HasCrop/WorldCrop or HasSkew/SkewCorners.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VelviLin.Core.DxfEditor.Raster;

namespace VelviLin.Content;

/// <summary>Modul editorului de imagine: decupare (dreptunghi în desen) sau deformare liberă (colțuri în pixeli).</summary>
public enum RasterEditMode
{
    Crop,
    Skew
}

/// <summary>
/// Suprafața editorului de imagine: arată imaginea rotită așa cum cade în desen, dreptunghiul de decupare
/// (tras cu mouse-ul, în coordonatele desenului) și cele patru colțuri ale deformării libere (trase pe rând,
/// în pixelii nativi ai imaginii).
/// </summary>
public class RasterCropCanvas : FrameworkElement
{
    /// <summary>
    /// Handle radius in screen pixels; hit testing accepts twice this, 12 px.
    /// </summary>
    private const double RazaManer = 6;

    private RasterSource _source;
    private double _angle;
    /// <summary>
    /// Bounds of the whole rotated image in drawing coordinates. It stays Empty until a source
    /// exists and is recomputed by SetAngle.
    /// </summary>
    private Rect _footprint = Rect.Empty;
    private Rect? _crop;
    /// <summary>
    /// Null means no skew; SkewCorners then supplies identity corners.
    /// </summary>
    private Point[] _skew;
    private Point? _startTrage;
    /// <summary>
    /// Index of the corner being dragged, or -1 when none is.
    /// </summary>
    private int _coltTras = -1;

    public event Action CropChanged;
    public event Action SkewChanged;

    public RasterEditMode Mode { get; private set; } = RasterEditMode.Crop;
    public BitmapSource Preview { get; private set; }

    /// <summary>
    /// A crop that contains the whole footprint counts as no crop. A drag clipped to exactly the
    /// footprint therefore reports false.
    /// </summary>
    public bool HasCrop => _crop is { IsEmpty: false } c && !c.Contains(_footprint);
    public Rect WorldCrop => HasCrop ? _crop.Value : _footprint;

    public bool HasSkew => _skew != null && _source != null
        && !RasterSkew.FromCorners(_skew[0], _skew[1], _skew[2], _skew[3]).IsIdentity(_source.PixelWidth, _source.PixelHeight);
    /// <summary>
    /// With no source this yields identity corners for a 0×0 image.
    /// </summary>
    public Point[] SkewCorners => _skew ?? RasterSkew.Identity(_source?.PixelWidth ?? 0, _source?.PixelHeight ?? 0).Corners;

    public RasterCropCanvas()
    {
        ClipToBounds = true;
        Focusable = true;
    }

    public void SetImage(BitmapSource img, RasterSource source, double angle, Rect? worldCrop)
    {
        _source = source;
        Preview = img;
        _crop = worldCrop;
        // SetAngle runs last because it recomputes the footprint from the _source just assigned
        // and then redraws. The skew corners are left as they were.
        SetAngle(angle);
    }

    public void SetPreview(BitmapSource img)
    {
        Preview = img;
        InvalidateVisual();
    }

    public void SetSkew(Point[] corners)
    {
        // The copy matters because dragging writes into _skew in place, which would otherwise
        // change the caller's array.
        _skew = corners == null ? null : (Point[])corners.Clone();
        InvalidateVisual();
    }

    public void SetMode(RasterEditMode mode)
    {
        Mode = mode;
        InvalidateVisual();
    }

    public void SetAngle(double angle)
    {
        _angle = angle;
        // Without a source the previous footprint is kept.
        if (_source != null) _footprint = RasterTileGeometry.FullImageBounds(_source, angle);
        InvalidateVisual();
    }

    public void ResetCrop()
    {
        _crop = null;
        InvalidateVisual();
        CropChanged?.Invoke();
    }

    public void ResetSkew()
    {
        _skew = null;
        InvalidateVisual();
        SkewChanged?.Invoke();
    }

    /// <summary>Pixeli nativi → desen (georeferențiere + rotație), ca la afișarea în editor.</summary>
    private Matrix PixelInDesen => RasterTileGeometry.ImagineInDesen(_source, new RasterTile { Rotation = _angle });

    /// <summary>Desen → ecran: încadrarea imaginii în suprafață, cu axa Y întoarsă.</summary>
    private Matrix DesenPeEcran
    {
        get
        {
            // A degenerate footprint falls back to identity, which also avoids dividing by zero.
            if (_footprint.IsEmpty || _footprint.Width <= 0 || _footprint.Height <= 0) return Matrix.Identity;
            // The footprint fits the surface with a 5% margin. For an 800×600 surface and a
            // 400×200 footprint, s = min(2, 3) × 0.95 = 1.9.
            double s = Math.Min(ActualWidth / _footprint.Width, ActualHeight / _footprint.Height) * 0.95;
            // These offsets centre the image: ox = (800 − 760) / 2 = 20 and oy = (600 − 380) / 2 =
            // 110.
            double ox = (ActualWidth - _footprint.Width * s) / 2, oy = (ActualHeight - _footprint.Height * s) / 2;
            // The negative Y scale flips drawing Y (up) to screen Y (down). A point at y =
            // footprint.Bottom lands at oy, and footprint.X lands at ox.
            return new Matrix(s, 0, 0, -s, ox - _footprint.X * s, oy + _footprint.Bottom * s);
        }
    }

    private Matrix PixelPeEcran
    {
        get
        {
            var m = PixelInDesen;
            // Append applies pixel→drawing first and drawing→screen second.
            m.Append(DesenPeEcran);
            return m;
        }
    }

    protected override void OnRender(DrawingContext dc)
    {
        // The transparent fill makes the whole surface receive mouse hits, not only where the
        // image is drawn.
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
        if (_source == null || Preview == null) return;

        // Imaginea de previzualizare acoperă pixelii nativi (poate fi decodată redus).
        dc.PushTransform(new MatrixTransform(PixelPeEcran));
        // The preview is stretched to the native pixel size, so a reduced decode still lines up
        // with the crop and the corners.
        dc.DrawImage(Preview, new Rect(0, 0, _source.PixelWidth, _source.PixelHeight));
        dc.Pop();

        var creion = new Pen(Brushes.OrangeRed, 1.5);
        if (Mode == RasterEditMode.Crop)
        {
            if (!HasCrop) return;
            var m = DesenPeEcran;
            // The Rect constructor normalises the two corners, which absorbs the flipped Y.
            var r = new Rect(m.Transform(_crop.Value.TopLeft), m.Transform(_crop.Value.BottomRight));
            dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(40, 255, 69, 0)), creion, r);
            return;
        }

        // The corners are joined in order, and (i + 1) % 4 closes the outline from corner 3 back
        // to corner 0.
        var colturi = SkewCorners;
        var pe = PixelPeEcran;
        for (int i = 0; i < 4; i++)
        {
            var a = pe.Transform(colturi[i]);
            dc.DrawLine(creion, a, pe.Transform(colturi[(i + 1) % 4]));
            dc.DrawEllipse(Brushes.White, creion, a, RazaManer, RazaManer);
        }
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (_source == null || Preview == null) return;
        var p = e.GetPosition(this);
        if (Mode == RasterEditMode.Skew)
        {
            var colturi = SkewCorners;
            var pe = PixelPeEcran;
            _coltTras = -1;
            for (int i = 0; i < 4; i++)
            {
                // The first handle within 12 px wins, in index order.
                if ((pe.Transform(colturi[i]) - p).Length <= RazaManer * 2) { _coltTras = i; break; }
            }
            // A miss takes no capture and leaves the event unhandled.
            if (_coltTras < 0) return;
            // This adopts the corners being shown, so a drag that starts from the default identity
            // begins storing an editable array.
            _skew = colturi;
        }
        else
        {
            // The start point is kept in screen coordinates and converted on each move.
            _startTrage = p;
        }
        // Capture keeps move events arriving even when the pointer leaves the surface.
        CaptureMouse();
        e.Handled = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (!IsMouseCaptured) return;
        var p = e.GetPosition(this);
        if (Mode == RasterEditMode.Skew && _coltTras >= 0)
        {
            var inv = PixelPeEcran;
            // A non-invertible transform stops the move from being applied.
            if (!inv.HasInverse) return;
            inv.Invert();
            // The pointer is converted back to native pixels. Nothing keeps corners inside the
            // image.
            _skew[_coltTras] = inv.Transform(p);
            InvalidateVisual();
            SkewChanged?.Invoke();
        }
        else if (_startTrage is { } start)
        {
            var inv = DesenPeEcran;
            if (!inv.HasInverse) return;
            inv.Invert();
            var r = new Rect(inv.Transform(start), inv.Transform(p));
            // Intersect clips to the image. A rectangle with no overlap becomes Empty, so HasCrop
            // turns false.
            r.Intersect(_footprint);
            _crop = r;
            InvalidateVisual();
            CropChanged?.Invoke();
        }
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        // Both drag states are cleared whatever the mode.
        _startTrage = null;
        _coltTras = -1;
        if (IsMouseCaptured) ReleaseMouseCapture();
    }
}
