// Stand-in for the Tesseract package's PageSegMode: the value is passed to the tesseract program as --psm.
namespace Tesseract
{
    public enum PageSegMode
    {
        Auto = 3
    }
}
