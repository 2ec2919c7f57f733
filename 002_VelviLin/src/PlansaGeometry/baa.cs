/*
 * Three grid-based geometry helpers. OccupancyGrid divides a rectangle into a fixed square raster
 * of flags: callers mark points, segments, filled rectangles and rotated bands, then count how
 * many marked cells fall inside a query rectangle. PageSetup is a plain holder for a chosen scale,
 * paper format, orientation, paper size in points, two sets of min/max bounds and an optional
 * signature rectangle. ParcelIndex is built once from parcel polylines and answers two queries:
 * which parcel edges a segment crosses, sorted from its start, and whether a point lies in any
 * parcel.
 */
using netDxf;
using PDFManager;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using FunctionLibrary;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using MText = netDxf.Entities.MText;
using Text = netDxf.Entities.Text;
using TextStyle = netDxf.Tables.TextStyle;

namespace PlansaGeometry;

internal sealed class OccupancyGrid
{
    private readonly double _x0, _y0, _cw, _ch;
    private readonly int _nx, _ny;
    private readonly bool[,] _cells;

    /// <summary>
    /// With the default res of 260 the grid has 260×260 cells. A 520-unit-wide box gives a cell
    /// width of 2, so x = x0 + 3 falls in cell 1. The 1e-9 floor keeps a zero-size box from
    /// dividing by zero.
    /// </summary>
    public OccupancyGrid(double x0, double y0, double x1, double y1, int res = 260)
    {
        _x0 = x0;
        _y0 = y0;
        _nx = _ny = res;
        _cw = Math.Max((x1 - x0) / res, 1e-9);
        _ch = Math.Max((y1 - y0) / res, 1e-9);
        _cells = new bool[_nx, _ny];
    }

    private void Mark(int cx, int cy)
    {
        // Out-of-grid cells are dropped silently, so callers need no bounds checks. The int cast
        // truncates toward zero, so a coordinate less than one cell left of or below the origin
        // still lands in cell 0.
        if (cx < 0 || cy < 0 || cx >= _nx || cy >= _ny) return;
        _cells[cx, cy] = true;
    }

    public void MarkPoint(double x, double y)
    {
        Mark((int)((x - _x0) / _cw), (int)((y - _y0) / _ch));
    }

    public void MarkSegment(double ax, double ay, double bx, double by)
    {
        // marchez segmentul la pași mai fini decât celula: nicio celulă atinsă nu rămâne goală
        int steps = (int)Math.Ceiling(Math.Max(Math.Abs(bx - ax) / _cw, Math.Abs(by - ay) / _ch)) + 1;
        // A segment crossing the whole 260-cell grid needs fewer than 400 steps, so this cap only
        // applies to segments reaching far outside the grid.
        if (steps > 4000) steps = 4000;
        for (int i = 0; i <= steps; i++)
        {
            double t = (double)i / steps;
            Mark((int)((ax + (bx - ax) * t - _x0) / _cw), (int)((ay + (by - ay) * t - _y0) / _ch));
        }
    }

    public void MarkRectangle(double x0, double y0, double x1, double y1)
    {
        // dreptunghi plin (marginea inclusă)
        int cx0 = (int)((x0 - _x0) / _cw);
        int cx1 = (int)((x1 - _x0) / _cw);
        int cy0 = (int)((y0 - _y0) / _ch);
        int cy1 = (int)((y1 - _y0) / _ch);
        for (int cx = Math.Max(cx0, 0); cx <= Math.Min(cx1, _nx - 1); cx++)
            for (int cy = Math.Max(cy0, 0); cy <= Math.Min(cy1, _ny - 1); cy++)
                _cells[cx, cy] = true;
    }

    /// <summary>Marchează o bandă de lungime 2w și lățime 2h, centrată în (cx, cy) și rotită cu ang grade.</summary>
    public void MarkThickLine(double cx, double cy, double w, double h, double ang)
    {
        double rad = ang * Math.PI / 180;
        double c = Math.Cos(rad), s = Math.Sin(rad);
        // Adjacent parallel passes are kept at most half of the smaller cell side apart, so the
        // band has no unmarked gaps. Example: h = 5 with 2-unit cells gives hw = 1, 10 steps and
        // 11 passes spaced 1 unit apart.
        double hw = Math.Min(_cw, _ch) / 2;
        int steps = (int)Math.Clamp(Math.Ceiling(2 * h / hw), 1, 400);
        for (int i = 0; i <= steps; i++)
        {
            double lift = -h + 2 * h * i / steps;            // de la -h la +h pe perpendiculară
            // Each pass runs from -w to +w along the direction (c, s) and is shifted by lift along
            // the perpendicular (-s, c).
            double ax = cx - w * c - lift * s;
            double ay = cy - w * s + lift * c;
            double bx = cx + w * c - lift * s;
            double by = cy + w * s + lift * c;
            MarkSegment(ax, ay, bx, by);
        }
    }

    /// <summary>Numărul celulelor marcate din dreptunghiul dat.</summary>
    public int CountMarkedCells(double x0, double y0, double x1, double y1)
    {
        // The truncation and clamping are the same as in MarkRectangle, so counting a rectangle
        // that was just marked returns all its cells. A rectangle entirely outside the grid counts
        // 0.
        int cx0 = (int)((x0 - _x0) / _cw), cx1 = (int)((x1 - _x0) / _cw);
        int cy0 = (int)((y0 - _y0) / _ch), cy1 = (int)((y1 - _y0) / _ch);
        int hits = 0;
        for (int cx = Math.Max(cx0, 0); cx <= Math.Min(cx1, _nx - 1); cx++)
            for (int cy = Math.Max(cy0, 0); cy <= Math.Min(cy1, _ny - 1); cy++)
                if (_cells[cx, cy]) hits++;
        return hits;
    }
}

/// <summary>
/// Mutable holder with no logic of its own. PaperFormat has no initial value and stays null until
/// it is assigned.
/// </summary>
internal sealed class PageSetup
{
    public (double minX, double minY, double maxX, double maxY)? SignatureWorld;
    public int Scale;
    public string PaperFormat;
    public bool Landscape;
    public double PaperWpt, PaperHpt;
    public double InnerMinX, InnerMinY, InnerMaxX, InnerMaxY, OuterMinX, OuterMinY, OuterMaxX, OuterMaxY;
}

/// <summary>
/// Index spațial al parcelelor: muchiile poligoanelor repartizate într-o grilă cu celula de
/// ~1/200 din întinderea geometriei; interogările iau doar muchiile celulelor atinse.
/// </summary>
internal sealed class ParcelIndex
{
    /// <summary>
    /// Each cell holds indices into _edges, or null if no edge bounding box touches it.
    /// </summary>
    private System.Collections.Generic.List<int>[,] _cells;
    private double _gx0, _gy0, _cell;
    private int _nx, _ny;
    /// <summary>
    /// _parcels and _bbox are parallel lists, so index i in both refers to the same parcel.
    /// </summary>
    private readonly List<netDxf.Entities.Polyline2D> _parcels = new List<netDxf.Entities.Polyline2D>();
    private readonly List<(double minX, double minY, double maxX, double maxY)> _bbox = new List<(double minX, double minY, double maxX, double maxY)>();
    private readonly List<(netDxf.Vector2, netDxf.Vector2)> _edges = new List<(netDxf.Vector2, netDxf.Vector2)>();

    public static ParcelIndex Build(System.Collections.Generic.List<netDxf.Entities.Polyline2D> parcels)
    {
        ParcelIndex result = new ParcelIndex();
        double minX = double.MaxValue, minY = double.MaxValue;
        double maxX = double.MinValue, maxY = double.MinValue;
        foreach (netDxf.Entities.Polyline2D parcel in parcels)
        {
            // Polylines with no vertices or fewer than three vertices add nothing: no edges, no
            // bounding box and no entry for ContainsPoint.
            if (parcel.Vertexes == null || parcel.Vertexes.Count < 3) continue;
            List<netDxf.Vector2> points = parcel.Vertexes.Select(v => new netDxf.Vector2(v.Position.X, v.Position.Y)).ToList();
            double pMinX = double.MaxValue, pMinY = double.MaxValue;
            double pMaxX = double.MinValue, pMaxY = double.MinValue;
            for (int i = 0; i < points.Count; i++)
            {
                netDxf.Vector2 p = points[i];
                // The modulo wraps the last vertex back to the first, so every parcel gets its
                // closing edge whatever its closed flag is.
                netDxf.Vector2 q = points[(i + 1) % points.Count];
                result._edges.Add((p, q));
                if (p.X < pMinX) pMinX = p.X;
                if (p.Y < pMinY) pMinY = p.Y;
                if (p.X > pMaxX) pMaxX = p.X;
                if (p.Y > pMaxY) pMaxY = p.Y;
            }
            result._parcels.Add(parcel);
            result._bbox.Add((pMinX, pMinY, pMaxX, pMaxY));
            if (pMinX < minX) minX = pMinX;
            if (pMinY < minY) minY = pMinY;
            if (pMaxX > maxX) maxX = pMaxX;
            if (pMaxY > maxY) maxY = pMaxY;
        }
        // With no usable parcels the grid is a single null cell, so IntersectSegment returns an
        // empty list and ContainsPoint returns false.
        if (result._edges.Count == 0) { result._nx = result._ny = 1; result._cell = 1; result._gx0 = result._gy0 = 0; result._cells = new List<int>[1, 1]; return result; }
        // The larger extent is split into 200 cells. Example: 1000×400 gives cell 5, nx = 201 and
        // ny = 81; the +1 below keeps maxX itself inside the last column.
        double cellSize = Math.Max((maxX - minX) / 200.0, (maxY - minY) / 200.0);
        result._cell = Math.Max(cellSize, 1e-6);
        result._gx0 = minX;
        result._gy0 = minY;
        result._nx = (int)((maxX - minX) / result._cell) + 1;
        result._ny = (int)((maxY - minY) / result._cell) + 1;
        result._cells = new List<int>[result._nx, result._ny];
        for (int e = 0; e < result._edges.Count; e++)
        {
            var (p, q) = result._edges[e];
            int idx = e;
            // Each edge is registered in every cell of its bounding box, not only the cells the
            // line crosses. The exact test in IntersectSegment discards the extra candidates.
            result.Rasterize(Math.Min(p.X, q.X),
                             Math.Min(p.Y, q.Y),
                             Math.Max(p.X, q.X),
                             Math.Max(p.Y, q.Y),
                             (cx, cy) =>
                             {
                                 var cell = result._cells[cx, cy];
                                 if (cell == null) result._cells[cx, cy] = cell = new List<int>();
                                 cell.Add(idx);
                             });
        }
        return result;
    }

    // parcurge celulele care acoperă dreptunghiul [min,max] prin visit(cx,cy)
    private void Rasterize(double minX, double minY, double maxX, double maxY, Action<int, int> visit)
    {
        int cx0 = (int)((minX - _gx0) / _cell), cx1 = (int)((maxX - _gx0) / _cell);
        int cy0 = (int)((minY - _gy0) / _cell), cy1 = (int)((maxY - _gy0) / _cell);
        // Clamping means query parts outside the indexed area only visit border cells. No parcel
        // edges lie beyond that area, so nothing is lost.
        if (cx0 < 0) cx0 = 0;
        if (cy0 < 0) cy0 = 0;
        if (cx1 > _nx - 1) cx1 = _nx - 1;
        if (cy1 > _ny - 1) cy1 = _ny - 1;
        for (int i = cx0; i <= cx1; i++)
            for (int j = cy0; j <= cy1; j++)
                visit(i, j);
    }

    /// <summary>Punctele în care segmentul taie muchiile parcelelor, în ordinea parcurgerii (param crescător).</summary>
    public List<netDxf.Vector2> IntersectSegment(netDxf.Vector2 start, netDxf.Vector2 end)
    {
        List<(double t, netDxf.Vector2 pt)> hits = new();
        // An edge stored in several visited cells would otherwise be tested, and reported, more
        // than once.
        var seen = new HashSet<int>();
        Rasterize(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Max(start.X, end.X), Math.Max(start.Y, end.Y), (cx, cy) =>
        {
            var cell = _cells[cx, cy]; if (cell == null) return;
            foreach (int ei in cell)
            {
                if (!seen.Add(ei)) continue;
                var (p, q) = _edges[ei];
                if (SegmentsIntersect(start, end, p, q, out netDxf.Vector2 pt, out double t)) hits.Add((t, pt));
            }
        });
        if (hits.Count == 0) return new List<netDxf.Vector2>();
        // Sorting by t orders the hits from start toward end, whatever order the cells were
        // visited in.
        hits.Sort((p, q) => p.t.CompareTo(q.t));
        List<netDxf.Vector2> list = new List<netDxf.Vector2>(hits.Count);
        // Un vârf comun a două muchii dă același punct de două ori, unul după altul: se păstrează o dată.
        foreach ((double, netDxf.Vector2) tuple in hits)
        {
            netDxf.Vector2 item = tuple.Item2;
            if (list.Count > 0)
            {
                netDxf.Vector2 last = list[list.Count - 1];
                if (Math.Abs(last.X - item.X) < 1E-07 && Math.Abs(last.Y - item.Y) < 1E-07) continue;
            }
            list.Add(item);
        }
        return list;
    }

    /// <summary>Punctul e în vreuna din parcele (limita inclusă).</summary>
    public bool ContainsPoint(netDxf.Vector2 point)
    {
        for (int i = 0; i < _parcels.Count; i++)
        {
            (double minX, double minY, double maxX, double maxY) = _bbox[i];
            // The bounding-box check is cheap and skips the full polygon test for most parcels.
            if (point.X >= minX && point.X <= maxX && point.Y >= minY && point.Y <= maxY
                && NetTopology.IsPointInsidePolygonOrLimit(new DxfClasses.Vertex(point.X, point.Y), _parcels[i])) return true;
        }
        return false;
    }

    /// <summary>Intersecția a două segmente + parametrul t pe primul (pentru ordonare).</summary>
    private static bool SegmentsIntersect(netDxf.Vector2 p1, netDxf.Vector2 p2, netDxf.Vector2 p3, netDxf.Vector2 p4, out netDxf.Vector2 point, out double t)
    {
        point = default(netDxf.Vector2);
        t = 0;
        double x1 = p1.X, y1 = p1.Y,
               x2 = p2.X, y2 = p2.Y,
               x3 = p3.X, y3 = p3.Y,
               x4 = p4.X, y4 = p4.Y,
               den = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
        // Parallel and collinear segments, even overlapping ones, count as no intersection.
        if (Math.Abs(den) < 1e-12) return false;
        // ta is the parameter along p1→p2 and tb along p3→p4. Example: (0,0)→(10,0) against
        // (5,-5)→(5,5) gives den = 100, ta = tb = 0.5 and the point (5,0).
        double ta = ((x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3)) / den;
        double tb = ((x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3)) / den;
        // The 1e-9 tolerance lets touches at segment endpoints count as hits.
        if (ta < -1e-9 || ta > 1 + 1e-9 || tb < -1e-9 || tb > 1 + 1e-9) return false;
        t = ta;
        point = new netDxf.Vector2(x1 + ta * (x2 - x1), y1 + ta * (y2 - y1));
        return true;
    }
}
