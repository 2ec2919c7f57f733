using System.Windows.Media.Imaging;
using Path = System.IO.Path;

namespace VelviLin
{
    /// <summary>
    /// Item pentru o imagine în lista OCR. Imaginea se citește așa cum e, fără rotație sau zonă.
    /// </summary>
    public class OcrImageItem
    {
        public string ImagePath { get; set; } = string.Empty;

        public string DisplayName => Path.GetFileName(ImagePath);

        public BitmapSource? ImageSource { get; set; }

        public bool IsSelected { get; set; } = true;
    }
}
