using System.Linq;
using netDxf.Entities;

namespace FunctionLibrary
{
    /// <summary>Trecerea contururilor din desen în modelul CGXML.</summary>
    public static class DxfToCGLib
    {
        /// <summary>Conturul ca polilinie CGXML (vârfurile și aria rotunjită la metru pătrat).</summary>
        public static DxfClasses.Polyline ToCGPolyline(Polyline2D contur)
            => new(contur.Vertexes.Select(v => new DxfClasses.Vertex(v.Position.X, v.Position.Y)).ToList());
    }
}
