// Stands in for the netDxf package's netDxf.Blocks namespace, which VelviLin names in a using directive only.
namespace netDxf.Blocks
{
    internal static class NamespaceMarker { }
}
