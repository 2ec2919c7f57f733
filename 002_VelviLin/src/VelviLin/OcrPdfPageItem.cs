/*
 * Holds one PDF page in the OCR list as a bindable item: its preview bitmap, a rotation angle, a
 * selection flag and the ROI rectangles drawn on it. Setting ImageSource, or changing
 * RotationAngle, re-renders RotatedImageSource as a frozen bitmap of the preview turned by that
 * angle. Every change raises PropertyChanged, so bound views and a RoiCanvas watching the item can
 * refresh.
 */
using System;
using Path = System.IO.Path;
using Colectii = System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelviLin
{
    /// <summary>
    /// Item pentru o pagină PDF în lista OCR.
    /// Permite rotaire individuală per pagină.
    /// </summary>
    public class OcrPdfPageItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Raw angle in degrees as it was set. It is reduced to 0..360 only when rendering, so
        /// values such as 450 or -90 are stored unchanged.
        /// </summary>
        private double _rotationAngle;
        private BitmapSource? _imageSource;
        private BitmapSource? _rotatedImageSource;
        /// <summary>
        /// New pages start checked, so each added page is read unless the user unticks it.
        /// </summary>
        private bool _isSelected = true;

        public string PdfFilePath { get; set; } = string.Empty;
        public int PageIndex { get; set; }

        /// <summary>
        /// PageIndex is zero-based and the label shows it one-based, so index 0 reads as pagina 1.
        /// </summary>
        public string DisplayName => $"{Path.GetFileName(PdfFilePath)} - pagina {PageIndex + 1}";

        public bool IsPdfPage => true;

        public BitmapSource? ImageSource
        {
            get => _imageSource;
            // There is no equality check here, so every assignment re-renders the rotated copy,
            // even when the bitmap is the same.
            set
            {
                _imageSource = value;
                OnPropertyChanged();
                RecalculeazaRotatia();
            }
        }

        /// <summary>Imaginea cu rotația aplicată (materializată)</summary>
        public BitmapSource? RotatedImageSource
        {
            get => _rotatedImageSource;
            private set
            {
                _rotatedImageSource = value;
                OnPropertyChanged();
            }
        }

        public double RotationAngle
        {
            get => _rotationAngle;
            set
            {
                // Skipping equal values avoids a needless re-render and a notification that would
                // make a watching RoiCanvas lay out its ROIs again.
                if (_rotationAngle != value)
                {
                    _rotationAngle = value;
                    OnPropertyChanged();
                    RecalculeazaRotatia();
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public int FullResolutionWidth { get; set; }
        public int FullResolutionHeight { get; set; }
        public bool Localizata { get; set; }

        public Colectii.ObservableCollection<RoiRect> RoiRects { get; set; } = new Colectii.ObservableCollection<RoiRect>();

        private void RecalculeazaRotatia()
        {
            if (_imageSource == null)
            {
                RotatedImageSource = null;
                return;
            }

            // Brings the angle into 0..360. C# % keeps the sign of the dividend, so -90 stays -90
            // until the correction turns it into 270, and 450 becomes 90.
            double unghi = _rotationAngle % 360.0;
            if (unghi < 0) unghi += 360.0;

            // At zero degrees the original bitmap instance is reused rather than rendered again.
            if (unghi == 0)
            {
                RotatedImageSource = _imageSource;
                return;
            }

            // Sizes are converted to 96-dpi units, falling back to 96 when the bitmap reports no
            // dpi. For example, an 800-pixel-wide page at 192 dpi is 400 units wide.
            double dpiX = _imageSource.DpiX > 0 ? _imageSource.DpiX : 96.0;
            double dpiY = _imageSource.DpiY > 0 ? _imageSource.DpiY : 96.0;
            double latime = _imageSource.PixelWidth * 96.0 / dpiX;
            double inaltime = _imageSource.PixelHeight * 96.0 / dpiY;

            double radiani = unghi * Math.PI / 180.0;
            double cos = Math.Abs(Math.Cos(radiani));
            double sin = Math.Abs(Math.Sin(radiani));
            // This is the bounding box of the rotated rectangle. A 400×300 image at 90° gives
            // 300×400, and a 100×100 image at 45° gives about 141.4×141.4, which is rounded up to
            // 142 pixels.
            double latimeNoua = latime * cos + inaltime * sin;
            double inaltimeNoua = latime * sin + inaltime * cos;

            int pixeliLatime = (int)Math.Ceiling(latimeNoua);
            int pixeliInaltime = (int)Math.Ceiling(inaltimeNoua);
            if (pixeliLatime <= 0 || pixeliInaltime <= 0)
            {
                RotatedImageSource = _imageSource;
                return;
            }

            // The target is 96 dpi, so its pixel size equals the unit size computed above, and a
            // high-dpi source comes out with fewer pixels than it had.
            var bitmap = new RenderTargetBitmap(pixeliLatime, pixeliInaltime, 96.0, 96.0, PixelFormats.Pbgra32);
            var vizual = new DrawingVisual();
            using (var dc = vizual.RenderOpen())
            {
                // Moves the image centre to the origin, rotates about it, then moves it to the
                // centre of the new box, so no corner falls outside the bitmap.
                var transformare = new TransformGroup();
                transformare.Children.Add(new TranslateTransform(-latime / 2.0, -inaltime / 2.0));
                transformare.Children.Add(new RotateTransform(unghi));
                transformare.Children.Add(new TranslateTransform(latimeNoua / 2.0, inaltimeNoua / 2.0));
                dc.PushTransform(transformare);
                dc.DrawImage(_imageSource, new Rect(0, 0, latime, inaltime));
                dc.Pop();
            }
            bitmap.Render(vizual);
            // Freezing makes the bitmap immutable and usable from other threads before it is
            // published through the property.
            bitmap.Freeze();
            RotatedImageSource = bitmap;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
