// Stand-in for the Tesseract package's Page: the text the tesseract program recognised on one image.
using System;

namespace Tesseract
{
    public sealed class Page : IDisposable
    {
        private readonly string _text;

        internal Page(string text)
        {
            _text = text;
        }

        public string GetText() => _text;

        public void Dispose()
        {
        }
    }
}
