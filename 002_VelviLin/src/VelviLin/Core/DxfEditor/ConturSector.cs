using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.OverlayNG;
using System.Linq;
using Point = System.Windows.Point;

namespace VelviLin.Core.DxfEditor;

/// <summary>
/// Contur sector: uniunea clădirilor imobile întoarsă ca poligoanele de demarcat.
/// Fisurile înguste dintre imobile se închid printr-un buffer pozitiv înainte de uniune
/// și unul negativ după ea.
/// </summary>
public static class ConturSector
{
    /// <summary>
    /// Lățimea de închidere a fisurilor: fiecare imobil se umflă cu această valoare
    /// înainte de uniune, iar uniunea se strânge înapoi cu aceeași valoare.
    /// </summary>
    public const double InchidereFisuri = 0.05;

    private static readonly GeometryFactory Fabrica = new();

    /// <remarks>
    /// Îmbinare în MITRĂ cu QUAD_SEGS=1: colțurile drepte rămân colțuri drepte după
    /// umflare și strângere, fără puncte de arc.
    /// </remarks>
    private static readonly BufferParameters Colturi = new()
    {
        JoinStyle = JoinStyle.Mitre,
        MitreLimit = 10,
        QuadrantSegments = 1,
    };

    /// <summary>
    /// Unește imobilele și întoarce inelele uniunii (exterior + goluri), fiecare închis.
    /// Listă goală dacă nu există imobile.
    /// </summary>
    public static List<Point[]> Calculeaza(IReadOnlyList<Point[]> imobile)
    {
        var geometrii = new List<Geometry>(imobile.Count);
        foreach (var n in imobile)
        {
            var p = PoligonInchis(n);
            if (p is null)
                continue;
            // Swelling each outline by 0.05 before the union makes neighbours that lie up to 0.1
            // apart overlap, so they merge.
            var umflat = p.Buffer(InchidereFisuri, Colturi);
            if (!umflat.IsEmpty)
                geometrii.Add(umflat);
        }

        // With no usable outline there is nothing to union, so an empty list is returned.
        if (geometrii.Count == 0)
            return [];

        // The negative buffer must run on the union, not per polygon: gaps under twice 0.05, i.e.
        // 0.1, were filled by the swelling and stay closed, while outer edges return to their
        // original place.
        var uniune = OverlayNGRobust.Union(geometrii).Buffer(-InchidereFisuri, Colturi);

        var rezultat = new List<Point[]>();
        for (var i = 0; i < uniune.NumGeometries; i++)
        {
            // The union may be a single Polygon or a MultiPolygon, and GetGeometryN covers both.
            if (uniune.GetGeometryN(i) is not Polygon p)
                continue; // nu poate ieși din uniunea poligoanelor, dar NTS e tipat
            rezultat.Add(PuncteInel(p.ExteriorRing));
            foreach (LineString gol in p.InteriorRings)
                rezultat.Add(PuncteInel(gol));
        }

        return rezultat;
    }

    private static Geometry? PoligonInchis(Point[] n)
    {
        if (n.Length < 3)
            return null;
        var coords = n.Select(p => new Coordinate(p.X, p.Y)).ToList();
        if (!coords[0].Equals2D(coords[^1]))
            coords.Add(coords[0].Copy());
        // A closed ring needs at least four coordinates, meaning three distinct vertices plus the
        // repeated first one; two points plus closure fall below this.
        if (coords.Count < 4)
            return null; // < 3 vârfuri distincte
        try
        {
            Geometry p = Fabrica.CreatePolygon(coords.ToArray());
            if (!p.IsValid)
                p = p.Buffer(0);
            return p.IsEmpty || p.Area <= 0 ? null : p;
        }
        catch (ArgumentException)
        {
            return null; // NTS refuză inelul nevalid
        }
    }

    private static Point[] PuncteInel(LineString ls)
        => ls.Coordinates.Select(c => new Point(c.X, c.Y)).ToArray();
}
