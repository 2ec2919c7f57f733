using System.Linq;
using NetTopologySuite.Geometries;
using netDxf.Entities;

namespace FunctionLibrary
{
    /// <summary>Teste geometrice pe contururile din desen, prin NetTopologySuite.</summary>
    public static class NetTopology
    {
        private static readonly GeometryFactory Fabrica = new();

        /// <summary>Punctul e în interiorul conturului sau pe limita lui.</summary>
        public static bool IsPointInsidePolygonOrLimit(DxfClasses.Vertex punct, Polyline2D contur)
        {
            var coordonate = contur.Vertexes.Select(v => new Coordinate(v.Position.X, v.Position.Y)).ToList();
            if (coordonate.Count < 3) return false;
            coordonate.Add(coordonate[0]);
            return Fabrica.CreatePolygon(coordonate.ToArray()).Covers(Fabrica.CreatePoint(new Coordinate(punct.X, punct.Y)));
        }
    }
}
