/*
 * Lets the user drag a rectangle over a rendered PDF page and returns it in PDF points. The
 * constructor renders the page at 150 DPI and sizes the image and the overlay canvas to the
 * bitmap's pixels. It also resolves the appearance lines and the watermark once. Zoom is a
 * ScaleTransform shared by page and overlay, so overlay mouse positions are already in render
 * pixels. A mouse-down starts a dashed rectangle, and each move resizes it and restarts a debounce
 * timer. Mouse-up converts it to a bottom-left-origin XRect and draws a scaled mock of the
 * signature appearance beneath the outline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelviLin.Core.PdfEditor;
using MahApps.Metro.Controls;
using PdfSharp.Drawing;
using Canvas = System.Windows.Controls.Canvas;
using Image = System.Windows.Controls.Image;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace VelviLin.Content
{
    public partial class SignaturePlacementDialog : MetroWindow
    {
        /// <summary>
        /// Pixels per inch of the page bitmap; every pt/px conversion below scales by this over 72,
        /// so changing it rescales selections and previews together.
        /// </summary>
        private const int RenderDpi = 150;
        // render-ul paginii e la RenderDpi px/inch; factorul de conversie pt → px
        private const double PtToPx = RenderDpi / 72.0;
        /// <summary>
        /// Limits that SetZoom applies to every zoom request, including fit-to-window.
        /// </summary>
        private const double MinZoom = 0.05;
        private const double MaxZoom = 8.0;
        /// <summary>
        /// Buttons multiply or divide the scale by 1.25; Ctrl+wheel uses the gentler 1.15.
        /// </summary>
        private const double ZoomStep = 1.25;
        private const double WheelZoomStep = 1.15;
        /// <summary>
        /// Thickness of the outline as seen on screen; it is divided by the zoom so the dashed
        /// border looks constant.
        /// </summary>
        private const double BaseStrokeThickness = 1.5;

        // aparenta semnaturii in PDF — oglindeste SignatureFieldAppearance:
        // watermark la ~90% din inaltime, text small (Courier New) asezat sus
        private const double AppearanceFontSizePt = 8;
        /// <summary>
        /// These are in points and are converted with PtToPx when drawing, so at 150 DPI the 8 pt
        /// font becomes about 16.7 px.
        /// </summary>
        private const double AppearancePaddingPt = 5;
        private const double AppearanceLineFactor = 1.15;
        private const double WatermarkHeightFactor = 0.9;

        /// <summary>
        /// Quiet time after the last mouse move before the appearance mock is rebuilt during a
        /// drag.
        /// </summary>
        private static readonly TimeSpan PreviewDebounce = TimeSpan.FromMilliseconds(90);

        /// <summary>
        /// Page height in points, needed to flip Y from top-left pixels to the PDF's bottom-left
        /// origin.
        /// </summary>
        private readonly double _pageHeightPt;
        private readonly List<string> _appearanceLines;
        private readonly BitmapImage? _watermark;
        private readonly DispatcherTimer _previewTimer;

        /// <summary>
        /// _userZoomed stops window resizes from refitting once the user has picked a zoom;
        /// FitToWindow clears it again.
        /// </summary>
        private bool _isDragging;
        private bool _userZoomed;
        private Point _dragStart;
        /// <summary>
        /// _previewRect is the dashed outline of the current selection; _previewContent is the
        /// appearance mock drawn under it.
        /// </summary>
        private Rectangle? _previewRect;
        private Canvas? _previewContent;

        /// <summary>Rect.Left/Top/Width/Height in puncte PDF (sistem de coordonate PDF: origine jos-stanga).</summary>
        public XRect? SelectedRectPoints { get; private set; }

        public SignaturePlacementDialog(string pdfFilePath, int pageIndex = 0,
            IEnumerable<string>? appearanceLines = null)
        {
            InitializeComponent();

            // A failed render throws here, so the dialog cannot be constructed for a page that
            // does not render.
            var bitmap = PdfPageRenderer.RenderPage(pdfFilePath, pageIndex, RenderDpi)
                         ?? throw new InvalidOperationException("Pagina " + (pageIndex + 1) + " din \"" + Path.GetFileName(pdfFilePath) + "\" nu a putut fi randată.");
            pageImage.Source = bitmap;
            pageImage.Width = bitmap.PixelWidth;
            pageImage.Height = bitmap.PixelHeight;
            overlayCanvas.Width = bitmap.PixelWidth;
            overlayCanvas.Height = bitmap.PixelHeight;

            // Inverts the render scale: a 1650 px tall bitmap at 150 DPI gives 1650 × 72 / 150 =
            // 792 pt.
            _pageHeightPt = bitmap.PixelHeight * 72.0 / RenderDpi;
            _appearanceLines = ResolveAppearanceLines(appearanceLines);
            _watermark = LoadWatermark();

            _previewTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = PreviewDebounce };
            _previewTimer.Tick += PreviewTimer_Tick;

            // Fitting waits for Loaded because before layout the scroll host's actual size is
            // zero, and FitToWindow would return without zooming.
            Loaded += (_, _) => FitToWindow();
        }

        #region Zoom

        private void ScrollHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing refits only while the zoom is automatic, so a zoom the user chose is kept.
            if (!_userZoomed)
                FitToWindow();
        }

        private void btnFit_Click(object sender, RoutedEventArgs e) => FitToWindow();

        private void btnZoomIn_Click(object sender, RoutedEventArgs e) => SetZoom(zoomTransform.ScaleX * ZoomStep, userDriven: true);

        private void btnZoomOut_Click(object sender, RoutedEventArgs e) => SetZoom(zoomTransform.ScaleX / ZoomStep, userDriven: true);

        private void FitToWindow()
        {
            if (pageImage.Source == null || pageImage.Width <= 0 || pageImage.Height <= 0)
                return;
            // The 4-pixel margin keeps the fitted page just inside the viewport. For a 1275×1650
            // bitmap in an 804×604 host, min(800/1275, 600/1650) ≈ 0.364, so the page fits by
            // height.
            double availW = scrollHost.ActualWidth - 4;
            double availH = scrollHost.ActualHeight - 4;
            if (availW <= 0 || availH <= 0)
                return;
            _userZoomed = false;
            SetZoom(Math.Min(availW / pageImage.Width, availH / pageImage.Height), userDriven: false);
        }

        private void SetZoom(double zoom, bool userDriven)
        {
            // Clamping happens first, so pressing a zoom button at a limit re-applies 5% or 800%.
            zoom = Math.Clamp(zoom, MinZoom, MaxZoom);
            if (userDriven)
                _userZoomed = true;

            zoomTransform.ScaleX = zoom;
            zoomTransform.ScaleY = zoom;
            txtZoom.Text = $"{zoom * 100:0}%";

            // linia de selectie ramane subtire indiferent de nivelul de zoom
            if (_previewRect != null)
            {
                _previewRect.StrokeThickness = BaseStrokeThickness / zoom;
                _previewRect.StrokeDashArray = new DoubleCollection { 4 / zoom, 3 / zoom };
            }
        }

        private void ScrollHost_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only Ctrl on its own, with no Shift or Alt, triggers zoom; any other combination
            // leaves the event to normal scrolling.
            if (Keyboard.Modifiers != ModifierKeys.Control)
                return; // scroll normal (vertical) in pagina

            e.Handled = true;
            // Both positions are read before zooming. The offset maths below treats contentPoint
            // as unscaled, so that point stays under the cursor after the scale changes.
            Point contentPoint = e.GetPosition(canvasContainer);
            Point viewportPoint = e.GetPosition(scrollHost);
            SetZoom(zoomTransform.ScaleX * (e.Delta > 0 ? WheelZoomStep : 1 / WheelZoomStep), userDriven: true);

            // UpdateLayout applies the new extent first, so the scroll offsets are not clamped to
            // the old content size.
            scrollHost.UpdateLayout();
            scrollHost.ScrollToHorizontalOffset(contentPoint.X * zoomTransform.ScaleX - viewportPoint.X);
            scrollHost.ScrollToVerticalOffset(contentPoint.Y * zoomTransform.ScaleY - viewportPoint.Y);
        }

        #endregion

        #region Selectie

        private void OverlayCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starting a drag discards any earlier selection and its mock.
            _isDragging = true;
            _dragStart = e.GetPosition(overlayCanvas);
            ClearPreview();

            // grosime vizibila in coordonate-ecran, indiferent de zoom
            _previewRect = new Rectangle
            {
                Stroke = Brushes.DodgerBlue,
                StrokeThickness = BaseStrokeThickness / zoomTransform.ScaleX,
                StrokeDashArray = new DoubleCollection { 4.0 / zoomTransform.ScaleX, 3.0 / zoomTransform.ScaleX },
                Fill = new SolidColorBrush(Color.FromArgb(0x28, 0x1E, 0x90, 0xFF)), // interiorul transparent (nu sterge pagina)
                IsHitTestVisible = false
            };
            Canvas.SetLeft(_previewRect, _dragStart.X);
            Canvas.SetTop(_previewRect, _dragStart.Y);
            overlayCanvas.Children.Add(_previewRect);
            // Capture keeps move and up events arriving while the pointer is outside the canvas.
            overlayCanvas.CaptureMouse();
        }

        private void OverlayCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging || _previewRect == null) return;

            var current = e.GetPosition(overlayCanvas);
            // Min and Abs turn a drag in any direction into a positive-size rectangle anchored at
            // its upper-left corner.
            double left = Math.Min(current.X, _dragStart.X);
            double top = Math.Min(current.Y, _dragStart.Y);
            double width = Math.Abs(current.X - _dragStart.X);
            double height = Math.Abs(current.Y - _dragStart.Y);

            Canvas.SetLeft(_previewRect, left);
            Canvas.SetTop(_previewRect, top);
            _previewRect.Width = width;
            _previewRect.Height = height;

            // realineaza aparenta dupa o pauza scurta, ca sa nu blocheze UI-ul la drag rapid
            _previewTimer.Stop();
            _previewTimer.Start();
        }

        private void OverlayCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging || _previewRect == null) return;

            _isDragging = false;
            _previewTimer.Stop();
            overlayCanvas.ReleaseMouseCapture();

            // canvasul overlay acopera exact aceleasi coordonate-ecran ca pagina
            // transformata prin ScaleTransform, deci nu trebuie corectat factorul de zoom
            double left = Canvas.GetLeft(_previewRect);
            double top = Canvas.GetTop(_previewRect);
            double width = _previewRect.Width;
            double height = _previewRect.Height;

            // A release under 15 px in either dimension, such as a plain click, clears the
            // selection and disables OK.
            if (width < 15 || height < 15)
            {
                ClearPreview();
                btnOk.IsEnabled = false;
                SelectedRectPoints = null;
                return;
            }

            // converteste din pixeli-render in puncte PDF, cu originea jos-stanga
            double xPt = left * 72.0 / RenderDpi;
            double widthPt = width * 72.0 / RenderDpi;
            double heightPt = height * 72.0 / RenderDpi;
            double yPt = _pageHeightPt - (top * 72.0 / RenderDpi) - heightPt;

            SelectedRectPoints = new XRect(xPt, yPt, widthPt, heightPt);
            btnOk.IsEnabled = true;

            // rectangul e temporar — PDF-ul final va avea in locul lui aparenta reala de semnatura
            ShowRealAppearancePreview();
        }

        private void ClearPreview()
        {
            // Stopping the timer means no pending tick fires after the selection is cleared.
            _previewTimer.Stop();
            if (_previewContent != null)
            {
                overlayCanvas.Children.Remove(_previewContent);
                _previewContent = null;
            }
            if (_previewRect != null)
            {
                overlayCanvas.Children.Remove(_previewRect);
                _previewRect = null;
            }
        }

        private void PreviewTimer_Tick(object? sender, EventArgs e)
        {
            // The timer is stopped inside the tick so it acts once per pause in mouse movement
            // rather than repeatedly.
            _previewTimer.Stop();
            ShowRealAppearancePreview();
        }

        private void ShowRealAppearancePreview()
        {
            // The old mock is always removed first, so a missing or tiny rectangle leaves no stale
            // preview behind.
            if (_previewContent != null)
            {
                overlayCanvas.Children.Remove(_previewContent);
                _previewContent = null;
            }
            if (_previewRect == null) return;

            double width = _previewRect.Width;
            double height = _previewRect.Height;
            // Below 4 px the mock is skipped; the 15 px release threshold is checked separately.
            if (width < 4 || height < 4) return;

            Canvas c = new Canvas { Width = width, Height = height, IsHitTestVisible = false };
            // The clip keeps an overflowing watermark and text lines from drawing outside the box.
            c.Clip = new RectangleGeometry(new Rect(0, 0, width, height));

            c.Children.Add(new Rectangle
            {
                Width = width,
                Height = height,
                Fill = new SolidColorBrush(Color.FromArgb(0xD7, 245, 245, 245))
            });

            if (_watermark != null)
            {
                double wmH = height * WatermarkHeightFactor;
                double wmW = wmH * ((double)_watermark.PixelWidth / _watermark.PixelHeight);
                Image wmImg = new Image { Source = _watermark, Width = wmW, Height = wmH };
                Canvas.SetLeft(wmImg, (width - wmW) / 2);
                Canvas.SetTop(wmImg, (height - wmH) / 2);
                c.Children.Add(wmImg);
            }

            // text asezat sus-stanga cu linii consecutive, la aceeasi scara ca in PDF
            double paddingPt = AppearancePaddingPt * PtToPx;
            double fontSizePt = AppearanceFontSizePt * PtToPx;
            double lineHeightPt = fontSizePt * AppearanceLineFactor;
            double y = paddingPt;

            foreach (string line in _appearanceLines)
            {
                if (y >= height) break; // textul nu incape intr-o caseta extrem de mica
                TextBlock tb = new TextBlock
                {
                    Text = line,
                    FontFamily = new FontFamily("Courier New"), // acelasi font ca in PDF
                    FontSize = fontSizePt,
                    Foreground = Brushes.Black
                };
                Canvas.SetLeft(tb, paddingPt);
                Canvas.SetTop(tb, y);
                c.Children.Add(tb);
                y += lineHeightPt;
            }

            Canvas.SetLeft(c, Canvas.GetLeft(_previewRect));
            Canvas.SetTop(c, Canvas.GetTop(_previewRect));
            // Inserting at the outline's index places the mock beneath it, so the dashed border
            // stays on top.
            int idx = overlayCanvas.Children.IndexOf(_previewRect);
            overlayCanvas.Children.Insert(idx, c);
            _previewContent = c;
        }

        #endregion

        private static List<string> ResolveAppearanceLines(IEnumerable<string>? explicitLines)
        {
            // Explicit non-blank lines take precedence. With null or all-blank input the saved
            // config's lines are used, and any failure while loading them yields an empty list.
            var lines = explicitLines?.Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
            if (lines != null && lines.Count > 0)
                return lines;
            try
            {
                return SignatureAppearanceConfig.Load().ResolveLines("")
                    .Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
            }
            catch
            {
                return new List<string>();
            }
        }

        private static BitmapImage? LoadWatermark()
        {
            string path = PdfSigningHelper.SignatureWatermarkImagePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            try
            {
                // With CacheOption OnLoad the file is read fully during EndInit, and Freeze makes
                // the bitmap immutable so every preview can share it.
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(path);
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.EndInit();
                bmp.Freeze();
                return bmp;
            }
            catch
            {
                return null;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The timer is stopped before closing so no tick runs afterwards; SelectedRectPoints
            // keeps the last accepted selection.
            _previewTimer.Stop();
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _previewTimer.Stop();
            DialogResult = false;
            Close();
        }
    }
}
