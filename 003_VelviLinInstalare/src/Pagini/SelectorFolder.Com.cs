using System.Runtime.InteropServices;

namespace VelviLin.Instalare.Pagini
{
    internal static partial class SelectorFolder
    {
        /// <summary>Clasa COM a dialogului (CLSID_FileOpenDialog); se folosește prin <c>IFileDialog</c>.</summary>
        [ComImport, Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
        private class FileOpenDialogRcw { }
    }
}
