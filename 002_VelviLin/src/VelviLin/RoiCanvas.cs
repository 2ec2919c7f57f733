/*
 * Lets the user draw, show and delete regions of interest over a displayed image. Each region is
 * stored in normalized 0..1 coordinates, so it is independent of the display size and can be
 * turned into an OCR zone. RoiCanvas mirrors a bound ObservableCollection<RoiRect>: any change to
 * the collection removes and redraws its ROI shapes, a left-drag inside the image adds a new
 * RoiRect, and a right-click on a shape removes it. ImageDisplayWidth and ImageDisplayHeight must
 * be positive before drawing or mapping takes place. When the bound OcrPdfPageItem re-renders its
 * rotated image, the canvas re-raises Loaded so the layout can be refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace VelviLin
{
    /// <summary>
    /// Model pentru un dreptunghi ROI desenat pe imagine.
    /// Coordonatele sunt normalizate (0..1) relativ la dimensiunea imaginii.
    /// </summary>
    public class RoiRect : INotifyPropertyChanged
    {
        private double _x, _y, _width, _height;

        /// <summary>X normalizat (0..1) relativ la imaginea completă</summary>
        public double NormalizedX { get; set; }
        public double NormalizedY { get; set; }
        public double NormalizedWidth { get; set; }
        public double NormalizedHeight { get; set; }

        /// <summary>
        /// Dacă ROI-ul vine dintr-o detecție automată (quad), colțurile normalizate
        /// (TL, TR, BR, BL) sunt păstrate separat — folosite pentru warp perspectivă
        /// în loc de crop-ul rectangular.
        /// </summary>
        public IReadOnlyList<Point>? ColturiAutomate { get; init; }

        /// <summary>true dacă acest ROI provine dintr-o detecție automată (quad)</summary>
        public bool Automat => ColturiAutomate is not null;

        /// <summary>
        /// Construiește un ROI (bounding box normalizat) dintr-un quad detectat,
        /// păstrând și colțurile exacte pentru decupaje cu perspectivă.
        /// </summary>
        public static RoiRect DinColturi(IReadOnlyList<Point> colturi, double margine = 0.01)
        {
            // Widens the quad's bounding box by the margin on each side and clamps it to the
            // image. Corners spanning x 0.2..0.8 give X 0.19 and width 0.62, and a corner at x
            // 0.005 clamps X to 0. An empty corner list makes Min throw.
            var minX = Math.Max(0.0, colturi.Min(p => p.X) - margine);
            var minY = Math.Max(0.0, colturi.Min(p => p.Y) - margine);
            var maxX = Math.Min(1.0, colturi.Max(p => p.X) + margine);
            var maxY = Math.Min(1.0, colturi.Max(p => p.Y) + margine);
            // The corners are stored without the margin, so the drawn quad sits inside the box by
            // up to the margin.
            return new RoiRect
            {
                ColturiAutomate = colturi,
                NormalizedX = minX,
                NormalizedY = minY,
                NormalizedWidth = maxX - minX,
                NormalizedHeight = maxY - minY,
            };
        }

        /// <summary>X pe canvas (pixeli absoluți)</summary>
        public double PreviewX { get => _previewX; set { _previewX = value; OnPropertyChanged(); } }
        /// <summary>
        /// Preview values are canvas positions derived from the normalized ones. They are
        /// recomputed on every redraw that has a display size.
        /// </summary>
        public double PreviewY { get => _previewY; set { _previewY = value; OnPropertyChanged(); } }
        public double PreviewWidth { get => _previewWidth; set { _previewWidth = value; OnPropertyChanged(); } }
        public double PreviewHeight { get => _previewHeight; set { _previewHeight = value; OnPropertyChanged(); } }

        private double _previewX, _previewY, _previewWidth, _previewHeight;

        public double X { get => _x; set { _x = value; OnPropertyChanged(); } }
        public double Y { get => _y; set { _y = value; OnPropertyChanged(); } }
        public double Width { get => _width; set { _width = value; OnPropertyChanged(); } }
        public double Height { get => _height; set { _height = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Canvas pentru a desena dreptunghiuri ROI peste o imagine.
    /// Permite click-dreapta pentru ștergere și afișare colecția de ROI.
    /// </summary>
    public class RoiCanvas : Canvas
    {
        /// <summary>
        /// Binding a collection here makes the canvas show and edit that list directly. The default
        /// is null, so nothing is drawn until a collection is bound.
        /// </summary>
        public static readonly DependencyProperty RoiRectsProperty =
            DependencyProperty.Register(nameof(RoiRects), typeof(ObservableCollection<RoiRect>), typeof(RoiCanvas),
                new PropertyMetadata(null, OnRoiRectsChanged));

        public ObservableCollection<RoiRect> RoiRects
        {
            get => (ObservableCollection<RoiRect>)GetValue(RoiRectsProperty);
            set => SetValue(RoiRectsProperty, value);
        }

        private static void OnRoiRectsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RoiCanvas canvas)
            {
                // Unhooking the old collection stops it from redrawing this canvas once the
                // binding moves to another list.
                if (e.OldValue is ObservableCollection<RoiRect> oldCol)
                    oldCol.CollectionChanged -= canvas.OnRoiRectsCollectionChanged;
                if (e.NewValue is ObservableCollection<RoiRect> newCol)
                {
                    newCol.CollectionChanged += canvas.OnRoiRectsCollectionChanged;
                    canvas.RefreshRoiDisplay();
                }
            }
        }

        private void OnRoiRectsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset causes a full redraw rather than an incremental update.
            RefreshRoiDisplay();
        }

        /// <summary>
        /// Dimensiunea afișată a imaginii pe canvas (pentru conversia coordonatelor)
        /// </summary>
        public double ImageDisplayWidth { get; set; }
        /// <summary>
        /// While either size is zero, clicks are ignored and existing ROIs keep their old preview
        /// positions.
        /// </summary>
        public double ImageDisplayHeight { get; set; }
        /// <summary>
        /// Offsets place the image inside the canvas and default to 0.
        /// </summary>
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        /// <summary>
        /// State of one drag: set on left press, read on move and cleared on release.
        /// </summary>
        private bool _isDrawing;
        private Point _startPoint;
        private Rectangle? _currentRect;
        private RoiRect? _currentRoiRect;

        /// <summary>
        /// Public entry for callers that change the display size, since those plain properties
        /// raise no notification.
        /// </summary>
        public void Reaseaza() => RefreshRoiDisplay();

        private void RefreshRoiDisplay()
        {
            // Walks backwards so removals do not shift indices still to be visited. Only shapes
            // tagged with a RoiRect are removed, and any other children stay.
            for (int i = Children.Count - 1; i >= 0; i--)
                if (Children[i] is Shape s && s.Tag is RoiRect)
                    Children.RemoveAt(i);

            if (RoiRects == null) return;
            foreach (var r in RoiRects)
                AddRoiToCanvas(r);
        }

        private void AddRoiToCanvas(RoiRect roi)
        {
            // Without a display size the previews are not updated, so the rectangle below uses
            // whatever preview values the ROI already has, zero for one never placed.
            if (ImageDisplayWidth > 0 && ImageDisplayHeight > 0)
            {
                // Example: with a 600×400 display and zero offset, X 0.25 and width 0.5 give a
                // left edge at 150 and a width of 300.
                roi.PreviewX = OffsetX + roi.NormalizedX * ImageDisplayWidth;
                roi.PreviewY = OffsetY + roi.NormalizedY * ImageDisplayHeight;
                roi.PreviewWidth = roi.NormalizedWidth * ImageDisplayWidth;
                roi.PreviewHeight = roi.NormalizedHeight * ImageDisplayHeight;
            }

            // ROI cu colțuri automate (detecție quad) → reconstituire quad exact,
            // nu bounding box — se vede unghiul pe care va fi aplicat warp-ul.
            if (roi.ColturiAutomate is { } colturi)
            {
                // Quad points are mapped straight from the normalized corners and ignore the
                // preview box, so the polygon shows the exact detected shape.
                var poligon = new Polygon
                {
                    Points = new PointCollection(colturi.Select(c =>
                        new Point(OffsetX + c.X * ImageDisplayWidth,
                                  OffsetY + c.Y * ImageDisplayHeight))),
                    Fill = new SolidColorBrush(Color.FromArgb(45, 30, 136, 229)), // albastru (#1E88E5)
                    Stroke = new SolidColorBrush(Color.FromRgb(30, 136, 229)),
                    StrokeThickness = 2,
                    Tag = roi,
                    Cursor = Cursors.Hand,
                    ToolTip = "Quad detectat automat — click dreapta pentru ștergere"
                };
                poligon.MouseRightButtonDown += OnRoiMouseRightButtonDown;
                Children.Add(poligon);
                // Returning here means an automatic ROI is drawn only as a polygon, never also as
                // a rectangle.
                return;
            }

            var rect = new Rectangle
            {
                Width = roi.PreviewWidth,
                Height = roi.PreviewHeight,
                Fill = new SolidColorBrush(Color.FromArgb(50, 0, 103, 79)),
                Stroke = new SolidColorBrush(Color.FromRgb(0, 103, 79)),
                StrokeThickness = 2,
                Tag = roi,
                Cursor = Cursors.Hand,
                ToolTip = "Click dreapta pentru ștergere"
            };

            SetLeft(rect, roi.PreviewX);
            SetTop(rect, roi.PreviewY);

            // Click-dreapta pe ROI → ștergere
            rect.MouseRightButtonDown += OnRoiMouseRightButtonDown;

            Children.Add(rect);
        }

        /// <summary>
        /// Removing the ROI from the bound collection fires its change event, which redraws the
        /// canvas without this shape. Marking the click handled keeps it from reaching the canvas.
        /// </summary>
        private void OnRoiMouseRightButtonDown(object? sender, MouseButtonEventArgs e)
        {
            if (sender is Shape shape && shape.Tag is RoiRect roi)
            {
                RoiRects?.Remove(roi);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clamp a point to the image boundaries.
        /// </summary>
        private Point ClampToImage(Point pt)
        {
            // Pins each coordinate into the image area. With zero offset and width 600, x -20
            // becomes 0 and x 700 becomes 600.
            double clampedX = Math.Max(OffsetX, Math.Min(pt.X, OffsetX + ImageDisplayWidth));
            double clampedY = Math.Max(OffsetY, Math.Min(pt.Y, OffsetY + ImageDisplayHeight));
            return new Point(clampedX, clampedY);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Nu permitem desenare peste un ROI existent
            if (e.OriginalSource is Shape s && s.Tag is RoiRect)
                return;

            // Without a known display size there is nothing to map to, so no drag starts.
            if (ImageDisplayWidth <= 0 || ImageDisplayHeight <= 0)
                return;

            var pt = e.GetPosition(this);

            // Verificăm dacă click-ul e în zona imaginii
            if (pt.X < OffsetX || pt.X > OffsetX + ImageDisplayWidth ||
                pt.Y < OffsetY || pt.Y > OffsetY + ImageDisplayHeight)
                return;

            // The start point was checked to lie inside the image, so only the moving corner needs
            // clamping later.
            _isDrawing = true;
            _startPoint = pt;
            // The RoiRect is created now so the preview shape can carry it as its Tag, like
            // finished ROI shapes do.
            _currentRoiRect = new RoiRect();

            _currentRect = new Rectangle
            {
                Fill = new SolidColorBrush(Color.FromArgb(40, 0, 103, 79)),
                Stroke = new SolidColorBrush(Color.FromRgb(26, 138, 98)),
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                Tag = _currentRoiRect
            };

            SetLeft(_currentRect, _startPoint.X);
            SetTop(_currentRect, _startPoint.Y);
            Children.Add(_currentRect);

            // Capturing the mouse keeps move and release events coming to this canvas even after
            // the cursor leaves it.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!_isDrawing || _currentRect == null)
                return;

            // Clamp cursor position to image boundaries
            var currentPt = ClampToImage(e.GetPosition(this));

            // Min and Abs let the drag go in any direction. For example, start (50,50) and cursor
            // (20,80) give a box at (20,50) sized 30×30.
            double x = Math.Min(_startPoint.X, currentPt.X);
            double y = Math.Min(_startPoint.Y, currentPt.Y);
            double w = Math.Abs(currentPt.X - _startPoint.X);
            double h = Math.Abs(currentPt.Y - _startPoint.Y);

            SetLeft(_currentRect, x);
            SetTop(_currentRect, y);
            _currentRect.Width = w;
            _currentRect.Height = h;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // A release without an active drag still releases capture and resets the flag.
            if (!_isDrawing || _currentRect == null || _currentRoiRect == null)
            {
                _isDrawing = false;
                ReleaseMouseCapture();
                return;
            }

            _isDrawing = false;
            ReleaseMouseCapture();

            double rectX = Canvas.GetLeft(_currentRect);
            double rectY = Canvas.GetTop(_currentRect);
            double rectW = _currentRect.Width;
            double rectH = _currentRect.Height;

            // The dashed preview is always removed. A kept ROI reappears through the redraw that
            // follows adding it to the collection.
            Children.Remove(_currentRect);

            // A click without movement leaves Width and Height unset (NaN). Boxes under 10 units
            // on either side are discarded.
            if (double.IsNaN(rectW) || double.IsNaN(rectH) || rectW < 10 || rectH < 10)
            {
                _currentRect = null;
                _currentRoiRect = null;
                return;
            }

            // Example: on a 600×400 display with zero offset, a box at (150,100) sized 300×200
            // normalizes to 0.25, 0.25, 0.5, 0.5.
            _currentRoiRect.PreviewX = rectX;
            _currentRoiRect.PreviewY = rectY;
            _currentRoiRect.PreviewWidth = rectW;
            _currentRoiRect.PreviewHeight = rectH;

            // Normalizăm relativ la dimensiunea imaginii afișate
            _currentRoiRect.NormalizedX = (rectX - OffsetX) / ImageDisplayWidth;
            _currentRoiRect.NormalizedY = (rectY - OffsetY) / ImageDisplayHeight;
            _currentRoiRect.NormalizedWidth = rectW / ImageDisplayWidth;
            _currentRoiRect.NormalizedHeight = rectH / ImageDisplayHeight;

            // Clamp normalized values
            _currentRoiRect.NormalizedX = Math.Max(0, Math.Min(1, _currentRoiRect.NormalizedX));
            _currentRoiRect.NormalizedY = Math.Max(0, Math.Min(1, _currentRoiRect.NormalizedY));
            // Width and height are cut so that X plus width, and Y plus height, never exceed 1,
            // keeping the box inside the image.
            _currentRoiRect.NormalizedWidth = Math.Min(_currentRoiRect.NormalizedWidth, 1 - _currentRoiRect.NormalizedX);
            _currentRoiRect.NormalizedHeight = Math.Min(_currentRoiRect.NormalizedHeight, 1 - _currentRoiRect.NormalizedY);

            // Adding to the bound collection triggers the redraw that shows the finished
            // rectangle. With no collection bound, the ROI is not kept.
            RoiRects?.Add(_currentRoiRect);

            _currentRect = null;
            _currentRoiRect = null;
            e.Handled = true;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Tracking DataContext lets the canvas follow the page item it sits on. The previous
            // item is unsubscribed first so an old page no longer triggers this canvas.
            if (e.Property == DataContextProperty)
            {
                if (_subscribedItem != null)
                {
                    _subscribedItem.PropertyChanged -= OnDataContextItemPropertyChanged;
                    _subscribedItem = null;
                }
                // Only PDF page items are watched, so image items never trigger a refresh.
                if (e.NewValue is OcrPdfPageItem item)
                {
                    _subscribedItem = item;
                    _subscribedItem.PropertyChanged += OnDataContextItemPropertyChanged;
                }
            }
        }

        private OcrPdfPageItem? _subscribedItem;

        /// <summary>
        /// Când ImageSource materializat (RotatedImageSource) se schimbă, se ridică din nou
        /// evenimentul Loaded, pentru ca ROI-urile să fie repoziționate.
        /// </summary>
        private void OnDataContextItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only changes to the rotated image matter here, because a rotation can swap the
            // displayed width and height, and the ROI shapes must then be laid out again.
            if (e.PropertyName == nameof(OcrPdfPageItem.RotatedImageSource))
                RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));
        }
    }
}
