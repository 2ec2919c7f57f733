// Stands in for the netDxf package's internal DXF writer (DxfFisier reruns it to report why a save failed).
using System.IO;

namespace netDxf.IO
{
    internal sealed class DxfWriter
    {
        public void Write(Stream stream, DxfDocument document, bool binary) => document.Write(stream);
    }
}
