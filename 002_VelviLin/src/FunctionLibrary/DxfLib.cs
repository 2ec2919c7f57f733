using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;

namespace FunctionLibrary
{
    /// <summary>Citirea entităților unui layer din desen.</summary>
    public static class DxfLib
    {
        /// <summary>Textele din layer-ul dat.</summary>
        public static List<Text> TextFromDxf(string layer, DxfDocument dxf)
            => dxf.Entities.Texts.Where(t => t.Layer?.Name == layer).ToList();

        /// <summary>Polilinile închise din layer-ul dat.</summary>
        public static List<Polyline2D> PolylineFromDxf(string layer, DxfDocument dxf)
            => dxf.Entities.Polylines2D.Where(p => p.IsClosed && p.Layer?.Name == layer).ToList();
    }
}
