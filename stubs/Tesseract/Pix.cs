// Stand-in for the Tesseract package's Pix: holds the encoded image (PNG and the other formats the
// tesseract program reads) until TesseractEngine.Process hands it on.
using System;

namespace Tesseract
{
    public sealed class Pix : IDisposable
    {
        internal byte[] Octeti { get; }

        private Pix(byte[] octeti)
        {
            Octeti = octeti;
        }

        public static Pix LoadFromMemory(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) throw new ArgumentException("Imaginea este goală.", nameof(bytes));
            return new Pix(bytes);
        }

        public void Dispose()
        {
        }
    }
}
