using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VelviLin.Core.DxfEditor.Raster
{
    /// <summary>
    /// Un fragment raster deschis: la deschidere se citește doar header-ul (PixelWidth/
    /// PixelHeight) printr-un FileStream, plus georeferențierea.
    ///
    /// Decodarea pixelilor e asincronă: nativă pentru imaginile mici, altfel la lățimea
    /// cerută de ecran (redusă în puteri de 2). La terminare se cere re-desenarea (onDecoded).
    /// </summary>
    public sealed class RasterSource
    {
        // Sub acest prag (octeți la 4 B/pixel) imaginea se decodează nativ.
        private const long FullDecodeMaxBytes = 64L * 1024 * 1024;
        /// <summary>
        /// The floor for reduced decodes, which also stops halving in DecodeTargetWidth.
        /// </summary>
        private const int MinDecodeWidth = 256;                    // lățimea minimă de decodare

        private readonly object _lock = new();
        private BitmapSource? _image;
        /// <summary>
        /// Width in pixels of the held bitmap, or 0 when none is held.
        /// </summary>
        private int _decodedWidth;        // lățimea (px imagine) a variantei decodate
        /// <summary>
        /// Allows at most one decode in flight per source.
        /// </summary>
        private bool _decodePending;
        /// <summary>
        /// This flag is never reset, so after one failure GetImage always returns null for this
        /// source.
        /// </summary>
        private bool _decodeFailed;

        public string FilePath { get; }

        /// <summary>
        /// Drepturarea fragmentului. Fiind readonly, o drepturare nouă cere o sursă nouă
        /// (TryOpen cu noul Skew).
        /// </summary>
        public RasterSkew? Skew { get; }
        public string FileName => Path.GetFileName(FilePath);
        public RasterGeoReference Geo { get; }
        public int PixelWidth { get; }
        public int PixelHeight { get; }
        public Point CornerNW { get; }
        public Point CornerNE { get; }
        public Point CornerSE { get; }
        public Point CornerSW { get; }
        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public double WorldWidth => MaxX - MinX;

        /// <summary>Cadrul BuildFrame în care fragmentul a fost ultima dată cerut (LRU memorie).</summary>
        public long LastUsedFrame { get; private set; }

        /// <summary>Octeți ocupați de bitmapul decodat curent.</summary>
        public long CachedBytes
        {
            get
            {
                // Assumes 4 bytes per pixel. Example: 4000 × 3000 gives 48,000,000 bytes.
                lock (_lock)
                    return _image is null ? 0 : (long)_image.PixelWidth * _image.PixelHeight * 4;
            }
        }

        public string? DecodeError { get; private set; }

        private RasterSource(string filePath, RasterGeoReference geo, int w, int h,
                             RasterSkew? skew)
        {
            FilePath = filePath;
            Geo = geo;
            PixelWidth = w;
            PixelHeight = h;
            Skew = skew;
            // Cele 4 colțuri ale imaginii în lume (marginile exterioare ale pixelilor).
            CornerNW = geo.PixelToWorld(-0.5, -0.5);
            CornerNE = geo.PixelToWorld(w - 0.5, -0.5);
            CornerSE = geo.PixelToWorld(w - 0.5, h - 0.5);
            CornerSW = geo.PixelToWorld(-0.5, h - 0.5);
            // This is the axis-aligned box of the corners, which may form a rotated or sheared
            // quad.
            MinX = Math.Min(Math.Min(CornerNW.X, CornerNE.X), Math.Min(CornerSE.X, CornerSW.X));
            MinY = Math.Min(Math.Min(CornerNW.Y, CornerNE.Y), Math.Min(CornerSE.Y, CornerSW.Y));
            MaxX = Math.Max(Math.Max(CornerNW.X, CornerNE.X), Math.Max(CornerSE.X, CornerSW.X));
            MaxY = Math.Max(Math.Max(CornerNW.Y, CornerNE.Y), Math.Max(CornerSE.Y, CornerSW.Y));
        }

        /// <returns>Sursa deschisă, sau null dacă fișierul nu poate fi georeferențiat
        /// (lipsă / fișier de calibrare lipsă sau invalid) — eroarea în <paramref name="error"/>.</returns>
        public static RasterSource? TryOpen(string filePath, RasterSkew? skew, out string error)
        {
            error = string.Empty;
            // Cheap file-system checks run before the image is opened.
            if (!File.Exists(filePath))
            {
                error = "fișierul lipsește";
                return null;
            }
            string? worldFile = RasterGeoReference.FindWorldFile(filePath);
            if (worldFile is null)
            {
                error = "fișierul de calibrare lipsește";
                return null;
            }
            RasterGeoReference? geo = RasterGeoReference.TryLoad(worldFile);
            if (geo is null)
            {
                error = $"fișierul de calibrare nu are loc ({Path.GetFileName(worldFile)})";
                return null;
            }
            try
            {
                using FileStream stream = new(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                // DelayCreation with CacheOption None reads only the header, so the stream can be
                // closed right after.
                var decoder = BitmapDecoder.Create(stream,
                                                    BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile,
                                                    BitmapCacheOption.None);
                if (decoder.Frames.Count == 0)
                {
                    error = "fișierul nu conține imagine";
                    return null;
                }
                BitmapFrame frame = decoder.Frames[0];
                if (frame.PixelWidth <= 0 || frame.PixelHeight <= 0)
                {
                    error = "imagine goală";
                    return null;
                }
                return new RasterSource(filePath, geo, frame.PixelWidth, frame.PixelHeight, skew);
            }
            catch (Exception ex)
            {
                error = $"fișier indesciprat ({ex.Message})";
                return null;
            }
        }

        /// <summary>Intersecția AABB-urilor.</summary>
        public bool IntersectsViewport(double viewMinX, double viewMinY, double viewMaxX, double viewMaxY)
        {
            return MaxX >= viewMinX && MinX <= viewMaxX && MaxY >= viewMinY && MinY <= viewMaxY;
        }

        /// <summary>
        /// Bitmapul potrivit pentru rezoluția cerută (px ecran — lățimea fragmentului).
        /// Dacă varianta reținută e prea mică, decodarea la lățimea cerută pornește asincron
        /// (ThreadPool), iar până atunci se întoarce varianta veche (sau null).
        /// </summary>
        public BitmapSource? GetImage(double screenWidthPx, long frame, Action? onDecoded)
        {
            // Computed outside the lock, because it depends only on immutable fields.
            int target = DecodeTargetWidth(screenWidthPx);
            lock (_lock)
            {
                // Recorded even on failure or while a decode is pending, so LRU sees the source as
                // in use.
                LastUsedFrame = frame;
                if (_decodeFailed) return null;
                // The held bitmap is good enough when it reaches the target or is already native
                // width.
                if (_image is not null && (_decodedWidth >= target || _decodedWidth >= PixelWidth))
                    return _image;
                if (_decodePending)
                    return _image;   // varianta veche (sau null) cât timp decodarea nu e gata
                // Set before queueing so that concurrent callers do not start a second decode.
                _decodePending = true;
            }
            System.Threading.ThreadPool.QueueUserWorkItem(_ => Decode(target, onDecoded));
            lock (_lock) return _image;
        }

        private int DecodeTargetWidth(double screenWidthPx)
        {
            // Example: 4000 × 3000 is 48 MB, within the 64 MB limit, so it is decoded natively.
            // 8000 × 6000 is 192 MB, so it is reduced.
            long nativeBytes = (long)PixelWidth * PixelHeight * 4;
            if (nativeBytes <= FullDecodeMaxBytes)
                return PixelWidth;
            int want = (int)Math.Ceiling(Math.Max(screenWidthPx, MinDecodeWidth));
            if (want >= PixelWidth) return PixelWidth;
            // Lățimea se reduce în puteri de 2, cât timp rămâne peste nevoie și peste minim.
            int width = PixelWidth;
            // Example: width 8000 with want 900 halves to 4000, 2000, 1000. It stops there because
            // 500 < 900, giving 1000.
            while (width / 2 >= want && width / 2 >= MinDecodeWidth)
                width /= 2;
            return width;
        }

        private void Decode(int decodeWidth, Action? onDecoded)
        {
            BitmapSource? ready = null;
            string? error = null;
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads all pixels during EndInit, so the file is not held open afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile
                                       | BitmapCreateOptions.IgnoreImageCache;
                bitmap.UriSource = new Uri(FilePath, UriKind.Absolute);
                if (decodeWidth < PixelWidth)
                    bitmap.DecodePixelWidth = decodeWidth;   // proporțional (o singură dimensiune)
                bitmap.EndInit();
                // Frozen so a bitmap built on a pool thread can be used by the UI thread.
                bitmap.Freeze();
                ready = bitmap;
                if (Skew is not null)
                {
                    // The native width is passed alongside the possibly reduced bitmap.
                    ready = RasterWarp.Straighten(bitmap, Skew, PixelWidth);
                    if (ready is null)
                        error = "poza nu are loc pentru drepturare";
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            lock (_lock)
            {
                _decodePending = false;
                if (ready is not null)
                {
                    _image = ready;
                    _decodedWidth = ready.PixelWidth;
                    DecodeError = null;
                }
                else
                {
                    // Any failure, including a warp that returns null, marks the source as
                    // permanently failed.
                    _decodeFailed = true;
                    DecodeError = error;
                }
            }
            // A redraw is requested only on success. A failed source simply disappears from
            // frames.
            if (ready is not null)
                onDecoded?.Invoke();
        }

        /// <summary>Decodează fișierul la rezoluția nativă (cu drepturare, dacă există).</summary>
        public BitmapSource? DecodeazaNativ(out string? eroare)
        {
            // Synchronous, and bypasses the cache, the memory budget and the decode flags.
            eroare = string.Empty;
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile
                                       | BitmapCreateOptions.IgnoreImageCache;
                bitmap.UriSource = new Uri(FilePath, UriKind.Absolute);
                bitmap.EndInit();
                bitmap.Freeze();
                if (Skew is null) return bitmap;
                BitmapSource? warped = RasterWarp.Straighten(bitmap, Skew, PixelWidth);
                if (warped is null) eroare = "poza nu are loc pentru drepturare";
                return warped;
            }
            catch (Exception ex)
            {
                eroare = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Eliberează bitmapul decodat; nu atinge o decodare în curs. Următorul GetImage
        /// pornește o decodare nouă.
        /// </summary>
        public void ReleaseImage()
        {
            lock (_lock)
            {
                // An image is not released while a decode is pending. Its bytes stay until that
                // decode replaces them.
                if (_decodePending) return;
                _image = null;
                _decodedWidth = 0;
            }
        }
    }
}
