// Stands in for the ACadSharp package's CadDocument, ACadVersion and CadHeader: a drawing read
// by the DxfReader stand-in, held as a netDxf document. Only the members VelviLin calls.
using ACadSharp.Header;

namespace ACadSharp
{
    public enum ACadVersion
    {
        Unknown = 0,
        AC1027,
    }

    public class CadDocument
    {
        internal CadDocument(netDxf.DxfDocument drawing) { Drawing = drawing; }

        internal netDxf.DxfDocument Drawing { get; }

        public CadHeader Header { get; } = new CadHeader();
    }
}

namespace ACadSharp.Header
{
    public class CadHeader
    {
        /// <summary>The version the drawing is written as.</summary>
        public ACadVersion Version { get; set; }
    }
}

namespace ACadSharp.Blocks
{
    // VelviLin names this namespace in a using directive only.
    internal static class NamespaceMarker { }
}
