using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using NetTopologySuite.Operation.Union;

namespace VelviLin.Core.DxfEditor.TarlaBalancer;

/// <summary>
/// The MAL side of the split: MALs are the connected pieces of the selected parcels (the dividing
/// polygons lie between them), an account made of parts in several MALs is linked, each MAL is cut
/// into strips along the boundary direction, one per account, in order across the MAL.
/// </summary>
public static partial class TarlaBalancerEngine
{
    private const double AreaEpsilon = 0.01;
    private const int MaxMalBalanceRounds = 10;
    /// <summary>Half length of a strip along the boundary direction; covers any national-grid drawing.</summary>
    private const double BandReach = 1e7;

    /// <summary>The strip axes: <c>dir</c> along the parcel boundaries, <c>perp</c> across them.</summary>
    private struct Frame
    {
        public Vector2 dir, perp;
    }

    /// <summary>Grid of coordinates already placed, so shared vertices are written once.</summary>
    private struct GridIndex
    {
        public Dictionary<(long, long), List<Coordinate>> grid;
    }

    private static string TypeLabel(ParcelType type) => type switch
    {
        ParcelType.Primary => "PRIMAR",
        ParcelType.Secondary => "SECUNDAR",
        _ => "AUXILIAR",
    };

    private static void AppendHeader(StringBuilder report, string title, List<TarlaParcel> parcels, TarlaBalancerOptions options)
    {
        report.AppendLine("========================================");
        report.AppendLine(title);
        report.AppendLine("========================================");
        report.AppendLine($"Parcele selectate: {parcels.Count} ({parcels.Count(p => p.Type == ParcelType.Primary)} primare)");
        report.AppendLine(FormattableString.Invariant(
            $"Optiuni: auxiliari la secundari {(options.AuxiliaryToSecondaries ? "da" : "nu")}, minim auxiliar {options.MinAuxiliaryArea:F2} mp, minim secundar {options.MinSecondaryArea:F2} mp"));
    }

    private static void AppendOrder(StringBuilder report, List<TarlaParcel> ordered)
    {
        report.AppendLine("Ordinea parcelelor:");
        for (int i = 0; i < ordered.Count; i++)
        {
            var p = ordered[i];
            report.AppendLine(FormattableString.Invariant(
                $"  {i + 1,3}. [{TypeLabel(p.Type)}] {p.Label}: {p.CurrentArea:F2} mp{(p.TargetArea > 0 ? $", tinta {p.TargetArea:F2} mp" : "")}"));
        }
        report.AppendLine();
    }

    /// <summary>Refuses overlaps above <see cref="AreaEpsilon"/> (when <paramref name="refuseOverlaps"/>); holes in the union are warned about.</summary>
    private static string ValidateCoverage(List<Polygon> polygons, StringBuilder report, out Geometry union, bool refuseOverlaps, List<string> warnings)
    {
        union = null;
        var index = new STRtree<int>();
        for (int i = 0; i < polygons.Count; i++) index.Insert(polygons[i].EnvelopeInternal, i);
        index.Build();
        for (int i = 0; i < polygons.Count; i++)
        {
            foreach (int j in index.Query(polygons[i].EnvelopeInternal).Where(j => j > i))
            {
                double overlap = OverlayNGRobust.Overlay(polygons[i], polygons[j], SpatialFunction.Intersection).Area;
                if (overlap <= AreaEpsilon) continue;
                string message = FormattableString.Invariant($"Poligoanele {i + 1} si {j + 1} se suprapun pe {overlap:F2} mp.");
                if (refuseOverlaps) return message;
                warnings.Add(message);
            }
        }
        union = UnaryUnionOp.Union(polygons.Cast<Geometry>().ToList());
        foreach (var piece in ExtractPolygons(union))
        {
            foreach (var hole in piece.Holes)
            {
                double area = PolylineUtils.Factory.CreatePolygon(hole).Area;
                if (area > AreaEpsilon) warnings.Add(FormattableString.Invariant($"Gol de {area:F2} mp intre parcele."));
            }
        }
        report.AppendLine("  Fara suprapuneri.");
        return null;
    }

    private static List<Polygon> ExtractPolygons(Geometry geometry)
    {
        var result = new List<Polygon>();
        if (geometry == null) return result;
        for (int i = 0; i < geometry.NumGeometries; i++)
        {
            var g = geometry.GetGeometryN(i);
            if (g is Polygon p && !p.IsEmpty) result.Add(p);
            else if (g is GeometryCollection && g != geometry) result.AddRange(ExtractPolygons(g));
        }
        return result;
    }

    private static double Project(Coordinate c, Vector2 axis) => c.X * axis.X + c.Y * axis.Y;

    /// <summary>The MALs are the connected pieces of the parcels, numbered along the boundary direction.</summary>
    private static string BuildMals(List<Polygon> dividerPolygons, Dictionary<TarlaParcel, Polygon> parcelPolygons, Vector2 dir, Vector2 perp,
        StringBuilder report, out List<MalStrip> mals, out Dictionary<TarlaParcel, int> malOf)
    {
        mals = new List<MalStrip>();
        malOf = new Dictionary<TarlaParcel, int>();
        var pieces = ExtractPolygons(UnaryUnionOp.Union(parcelPolygons.Values.Cast<Geometry>().ToList()))
            .Where(p => p.Area > AreaEpsilon)
            .OrderBy(p => Project(p.Centroid.Coordinate, dir))
            .ToList();
        if (pieces.Count == 0) return "Parcelele selectate nu formeaza nicio suprafata.";

        for (int i = 0; i < pieces.Count; i++)
        {
            var shape = pieces[i];
            var across = shape.Coordinates.Select(c => Project(c, perp)).ToList();
            mals.Add(new MalStrip
            {
                Number = i + 1,
                Shape = shape,
                Shell = ToPoints(shape.ExteriorRing),
                Holes = shape.Holes.Select(ToPoints).ToList(),
                Area = shape.Area,
                MinProj = across.Min(),
                MaxProj = across.Max(),
                StraightStart = false,
            });
        }

        var strips = mals;
        foreach (var (parcel, polygon) in parcelPolygons)
        {
            var inside = polygon.InteriorPoint;
            int index = strips.FindIndex(m => m.Shape.Covers(inside));
            if (index < 0) return $"Parcela {parcel.Label} nu se afla in niciun MAL.";
            malOf[parcel] = index;
        }

        int touching = dividerPolygons.Count(d => strips.Any(m => m.Shape.Distance(d) < 0.05));
        report.AppendLine($"MAL-uri: {mals.Count}; linii de separare care ating un MAL: {touching} din {dividerPolygons.Count}");
        return null;
    }

    /// <summary>
    /// One entry per account: a parcel on its own, or the parts of a divided document (same group key)
    /// lying in different MALs, which become one linked account.
    /// </summary>
    private static string BuildEntries(List<TarlaParcel> parcels, Dictionary<TarlaParcel, Polygon> parcelPolygons,
        Dictionary<TarlaParcel, int> malOf, Vector2 perp, out List<LinkedAccount> entries)
    {
        entries = new List<LinkedAccount>();
        double PositionOf(TarlaParcel p) => Project(parcelPolygons[p].Centroid.Coordinate, perp);

        foreach (var group in parcels.GroupBy(p => p.GroupKey ?? ("\0" + parcels.IndexOf(p))))
        {
            var parts = group.ToList();
            if (parts.Count == 1 || parts.Select(p => malOf[p]).Distinct().Count() == 1)
            {
                foreach (var p in parts)
                {
                    var single = new LinkedAccount { Account = p, Mals = new List<int> { malOf[p] }, Position = PositionOf(p) };
                    single.Parts[malOf[p]] = p;
                    single.PositionOn[malOf[p]] = single.Position;
                    entries.Add(single);
                }
                continue;
            }

            var duplicate = parts.GroupBy(p => malOf[p]).FirstOrDefault(g => g.Count() > 1);
            if (duplicate != null)
                return $"Parcela legata {parts[0].GroupLabel ?? parts[0].Label} are mai multe parti in MAL {duplicate.Key + 1}.";

            var account = new TarlaParcel
            {
                Label = parts[0].GroupLabel ?? parts[0].Label,
                Type = parts.Any(p => p.Type == ParcelType.Primary) ? ParcelType.Primary : parts[0].Type,
                CurrentArea = parts.Sum(p => p.CurrentArea),
                OriginalArea = parts.Sum(p => p.OriginalArea),
                TargetArea = parts.Sum(p => p.TargetArea),
                Poly = parts[0].Poly,
                LinkedDoc = parts[0].LinkedDoc,
                LabelPoint = parts[0].LabelPoint,
                GroupKey = parts[0].GroupKey,
                GroupLabel = parts[0].GroupLabel,
            };
            var linked = new LinkedAccount { Account = account, Mals = parts.Select(p => malOf[p]).OrderBy(m => m).ToList() };
            foreach (var p in parts)
            {
                linked.Parts[malOf[p]] = p;
                linked.PositionOn[malOf[p]] = PositionOf(p);
            }
            linked.Position = linked.PositionOn.Values.Average();
            entries.Add(linked);
        }
        return null;
    }

    /// <summary>Balances the accounts; parcels without a target keep the area they end with as target, so the layout gives it to them.</summary>
    private static (List<TarlaParcel> auxiliaries, List<TarlaParcel> absorbed) SplitAuxiliaries(List<TarlaParcel> ordered,
        Func<TarlaParcel, double> pos, TarlaBalancerOptions options, TarlaBalancerResult result, StringBuilder report)
    {
        var (surplus, absorbed) = Balance(ordered, pos, options, result, report);
        foreach (var parcel in ordered.Where(p => !absorbed.Contains(p) && p.TargetArea <= 0))
            parcel.TargetArea = parcel.CurrentArea;
        return (surplus, absorbed);
    }

    /// <summary>A surplus left by a primary becomes its own strip right after that primary.</summary>
    private static LinkedAccount CreateAuxiliaryEntry(TarlaParcel auxiliary, LinkedAccount origin, int number)
    {
        auxiliary.Label = "AUX" + number;
        auxiliary.TargetArea = auxiliary.CurrentArea;
        auxiliary.Poly = origin.Account.Poly;
        auxiliary.Note ??= $"Surplus de la {origin.Account.Label}";
        int mal = origin.Mals[^1];
        var entry = new LinkedAccount { Account = auxiliary, Mals = new List<int> { mal }, Sub = number, Position = origin.Position + 1e-6 * number };
        entry.PositionOn[mal] = origin.PositionOn.TryGetValue(mal, out double p) ? p + 1e-6 * number : entry.Position;
        return entry;
    }

    /// <summary>Spreads the difference between the MAL surface and the targets over the accounts that are not primary.</summary>
    private static void DistributeDifference(List<TarlaParcel> targets, double difference, TarlaBalancerResult result, StringBuilder report)
    {
        var flexible = targets.Where(p => p.Type != ParcelType.Primary).ToList();
        if (flexible.Count == 0) flexible = targets;
        foreach (var p in flexible) p.CurrentArea = p.TargetArea;
        FixLeftovers(flexible, difference, result, report);
        foreach (var p in flexible) p.TargetArea = p.CurrentArea;
    }

    /// <summary>An account that lies in one MAL only has nowhere else to take area from.</summary>
    private static bool FixedMal(LinkedAccount entry, int mal) => !entry.IsLinked;

    /// <summary>The area an account gets in one MAL: all of it, or for a linked account the share of its part.</summary>
    private static double Share(LinkedAccount entry, int mal, Func<LinkedAccount, double> target)
    {
        double total = target(entry);
        if (!entry.IsLinked) return total;
        double Weight(TarlaParcel p) => p.TargetArea > 0 ? p.TargetArea : p.CurrentArea;
        double sum = entry.Parts.Values.Sum(Weight);
        return sum > 0 && entry.Parts.TryGetValue(mal, out var part) ? total * Weight(part) / sum : total / entry.Mals.Count;
    }

    /// <summary>
    /// Cuts each MAL across, in the order of its accounts, at the positions where the area before the cut
    /// reaches the running sum of the shares (scaled to the MAL's surface).
    /// </summary>
    private static string LayoutMals(List<MalStrip> mals, List<List<LinkedAccount>> malEntries, Vector2 perp, Func<LinkedAccount, double> target,
        Func<LinkedAccount, int, bool> fixedMal, HashSet<(LinkedAccount, int, bool)> frozen, double minGap, out AlignmentState layout)
    {
        layout = new AlignmentState();
        for (int m = 0; m < mals.Count; m++)
        {
            var mal = mals[m];
            var list = malEntries[m];
            var shares = list.Select(e => Share(e, m, target)).ToList();
            double sum = shares.Sum();
            if (sum <= 0) return $"MAL {mal.Number} nu are suprafata tinta.";
            double fit = mal.Area / sum;
            double running = 0, start = mal.MinProj;
            for (int k = 0; k < list.Count; k++)
            {
                running += shares[k] * fit;
                double reach = running;
                double end = k == list.Count - 1 ? mal.MaxProj : FindThreshold(t => mal.AreaBefore(perp, t) >= reach, mal.MinProj, mal.MaxProj);
                list[k].Interval[m] = (start, end);
                if (!fixedMal(list[k], m)) layout.Responsive.Add(list[k]);
                start = end;
            }
        }
        return null;
    }

    /// <summary>
    /// Moves part of a linked account's area from one MAL to another where a MAL's shares do not add up
    /// to its surface; each (account, MAL) is moved once. Returns whether anything moved.
    /// </summary>
    private static bool RebalanceMals(List<MalStrip> mals, List<List<LinkedAccount>> malEntries, List<LinkedAccount> active, Vector2 perp,
        double scale, TarlaBalancerOptions options, AlignmentState layout, HashSet<(LinkedAccount, int, bool)> frozen, StringBuilder report, ref int auxCounter)
    {
        bool changed = false;
        Func<LinkedAccount, double> target = e => e.Account.TargetArea * scale;
        for (int m = 0; m < mals.Count; m++)
        {
            double difference = mals[m].Area - malEntries[m].Sum(e => Share(e, m, target));
            if (Math.Abs(difference) <= AreaEpsilon) continue;
            var entry = malEntries[m].FirstOrDefault(e => layout.Responsive.Contains(e) && !frozen.Contains((e, m, false)));
            if (entry == null) continue;
            int other = entry.Mals.First(x => x != m);
            // The parts' targets become their shares, then the difference moves between the two parts.
            var shares = entry.Mals.ToDictionary(x => x, x => Share(entry, x, target));
            double moved = Math.Clamp(difference, -shares[m], shares[other]);
            shares[m] += moved;
            shares[other] -= moved;
            foreach (var (x, share) in shares) entry.Parts[x].TargetArea = share / scale;
            frozen.Add((entry, m, false));
            report.AppendLine(FormattableString.Invariant($"  {entry.Account.Label}: {moved:F2} mp mutati din MAL {mals[other].Number} in MAL {mals[m].Number}"));
            changed = true;
        }
        return changed;
    }

    /// <summary>The strip between two positions across the boundaries, long enough to cross every MAL.</summary>
    private static Polygon BuildBand(Vector2 dir, Vector2 perp, double bandStart, double bandEnd, double from, double to)
    {
        var frame = new Frame { dir = dir, perp = perp };
        double a = Math.Clamp(from, bandStart, bandEnd), b = Math.Clamp(to, bandStart, bandEnd);
        var ring = new[]
        {
            ToWorld(-BandReach, a, ref frame), ToWorld(BandReach, a, ref frame),
            ToWorld(BandReach, b, ref frame), ToWorld(-BandReach, b, ref frame), ToWorld(-BandReach, a, ref frame),
        };
        return PolylineUtils.Factory.CreatePolygon(ring);
    }

    /// <summary>
    /// The half of a ring lying before <paramref name="position"/> along <paramref name="direction"/>
    /// (clipping by a half-plane, which keeps the area of any simple ring).
    /// </summary>
    internal static List<(double X, double Y)> ClipBefore(List<(double X, double Y)> ring, Vector2 direction, double position)
    {
        var result = new List<(double X, double Y)>();
        double Side((double X, double Y) p) => p.X * direction.X + p.Y * direction.Y - position;
        for (int i = 0; i < ring.Count; i++)
        {
            var current = ring[i];
            var next = ring[(i + 1) % ring.Count];
            double sc = Side(current), sn = Side(next);
            if (sc <= 0) result.Add(current);
            if ((sc < 0 && sn > 0) || (sc > 0 && sn < 0))
            {
                double t = sc / (sc - sn);
                result.Add((current.X + t * (next.X - current.X), current.Y + t * (next.Y - current.Y)));
            }
        }
        return result;
    }

    /// <summary>The pieces as closed polylines on the parcels' layer, with vertices shared with the old outlines where they coincide.</summary>
    private static List<Polyline2D> ToPolylines(List<Polygon> shapes, IEnumerable<Polyline2D> existing, Layer layer)
    {
        var index = new GridIndex { grid = new Dictionary<(long, long), List<Coordinate>>() };
        foreach (var poly in existing)
            foreach (var v in poly.Vertexes) SnapCoordinate(v.Position.X, v.Position.Y, ref index);

        var result = new List<Polyline2D>();
        foreach (var shape in shapes)
        {
            var vertices = ToPoints(shape.ExteriorRing)
                .Select(p => SnapCoordinate(p.X, p.Y, ref index))
                .Select(c => new Polyline2DVertex(c.X, c.Y))
                .ToList();
            result.Add(new Polyline2D(vertices, true) { Layer = layer });
        }
        return result;
    }

    /// <summary>Replaces the selected parcels (and the parts of absorbed ones) with the new pieces, keeping both sets for undo.</summary>
    private static string ApplyToDocument(DxfDocument document, List<TarlaParcel> parcels, List<(TarlaParcel Parcel, Polygon Shape)> pieces,
        List<Polyline2D> newPolylines, List<TarlaParcel> removed, TarlaBalancerOptions options, TarlaBalancerResult result, StringBuilder report)
    {
        if (newPolylines.Count != pieces.Count) return "Numarul poliliniilor noi nu corespunde bucatilor.";
        result.OriginalPolylines.AddRange(parcels.Select(p => p.Poly).Concat(removed.Select(p => p.Poly)).Where(p => p != null).Distinct());
        result.NewPolylines.AddRange(newPolylines);
        ReapplyState(result, document);
        report.AppendLine($"Desen: {result.OriginalPolylines.Count} contururi inlocuite cu {newPolylines.Count}.");
        return null;
    }

    /// <summary>Puts the new outlines in place of the original ones (redo).</summary>
    public static void ReapplyState(TarlaBalancerResult result, DxfDocument document)
    {
        foreach (var p in result.OriginalPolylines) document.Entities.Remove(p);
        foreach (var p in result.NewPolylines) document.Entities.Add(p);
    }

    /// <summary>Puts the original outlines back (undo).</summary>
    public static void RestoreOriginalState(TarlaBalancerResult result, DxfDocument document)
    {
        foreach (var p in result.NewPolylines) document.Entities.Remove(p);
        foreach (var p in result.OriginalPolylines) document.Entities.Add(p);
    }
}
