// Stand-in for the Tesseract package's EngineMode: the value is passed to the tesseract program as --oem.
namespace Tesseract
{
    public enum EngineMode
    {
        Default = 3
    }
}
