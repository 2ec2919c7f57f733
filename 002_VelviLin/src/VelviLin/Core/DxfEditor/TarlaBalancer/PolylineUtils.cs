using System.Collections.Generic;
using System.Linq;
using NetTopologySuite;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using netDxf;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor.TarlaBalancer
{
    /// <summary>Poliliniile parcelelor ca poligoane NetTopologySuite.</summary>
    public static class PolylineUtils
    {
        public static readonly GeometryFactory Factory = NtsGeometryServices.Instance.CreateGeometryFactory();

        /// <summary>Poligonul poliliniei închise (null sub trei vârfuri distincte).</summary>
        public static Polygon ToPolygon(Polyline2D poly)
        {
            var puncte = poly.Vertexes.Select(v => new Coordinate(v.Position.X, v.Position.Y)).ToList();
            if (puncte.Count > 1 && puncte[0].Equals2D(puncte[^1])) puncte.RemoveAt(puncte.Count - 1);
            if (puncte.Count < 3) return null;
            puncte.Add(puncte[0].Copy());
            return Factory.CreatePolygon(puncte.ToArray());
        }

        /// <summary>Punctul în care se scrie eticheta parcelei: un punct sigur în interiorul ei.</summary>
        public static Vector2 CalculeazaVarf(this Polyline2D poly)
        {
            var poligon = ToPolygon(poly);
            if (poligon == null) return poly.Vertexes.Count > 0 ? poly.Vertexes[0].Position : new Vector2(0, 0);
            var c = InteriorPoint.GetInteriorCoord(poligon);
            return new Vector2(c.X, c.Y);
        }
    }

    /// <summary>Aria unui contur dat prin vârfuri (formula lui Gauss, în valoare absolută).</summary>
    public static class GeometriePoligon
    {
        public static double Arie(IReadOnlyList<(double X, double Y)> puncte)
        {
            double s = 0;
            for (int i = 0; i < puncte.Count; i++)
            {
                var a = puncte[i];
                var b = puncte[(i + 1) % puncte.Count];
                s += a.X * b.Y - b.X * a.Y;
            }
            return System.Math.Abs(s) / 2;
        }
    }
}
