using System.Windows;
using System.Windows.Media.Imaging;

namespace VelviLin.Core.DxfEditor.Raster
{
    /// <summary>
    /// Un element de desen raster: bitmap + cele 4 colțuri în lume, opacitate și
    /// clip opțional în coordonate lume.
    /// </summary>
    public sealed class RasterDrawItem
    {
        /// <summary>
        /// This may be a reduced decode. The four corners, not the pixel size, place it in the
        /// world.
        /// </summary>
        public BitmapSource Image { get; init; }
        public Point CornerNW { get; init; }
        public Point CornerNE { get; init; }
        public Point CornerSE { get; init; }
        public Point CornerSW { get; init; }
        /// <summary>
        /// Null means no clip is applied.
        /// </summary>
        public Rect? WorldClip { get; init; }
        public double Opacity { get; init; } = 1.0;
    }
}
