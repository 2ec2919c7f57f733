/*
 * Rebalances parcel areas toward their targets and finds the common direction of parcel
 * boundaries. Balance is the main routine. It shrinks every primary above its target to that
 * target and turns the excess into movable surplus items. It then feeds parcels below target,
 * first from the nearest surplus items and then proportionally from other parcels. Finally it
 * merges leftover or undersized pieces, and returns the surplus items still standing plus the
 * parcels that were absorbed. The surplus and absorbed lists are shared by all its steps, and the
 * step order decides who gets area first. DetectBoundaryDirection and DirectionDegrees form a
 * separate geometric path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using netDxf;
using netDxf.Entities;
using NetTopologySuite.Geometries;
using Point = NetTopologySuite.Geometries.Point;

namespace VelviLin.Core.DxfEditor.TarlaBalancer;

/// <summary>
/// Core rebalancing algorithm: the area that primaries hold above their target is handed to
/// parcels still below their target, then leftover and too-small parcels are resolved.
/// </summary>
public static partial class TarlaBalancerEngine
{
    /// <summary>
    /// The pos delegate maps each parcel to a one-dimensional position, and every "nearest" choice
    /// is a distance along it. Parcels are changed in place through CurrentArea. Surplus items are
    /// new objects that are not part of spatialOrder.
    /// </summary>
    private static (List<TarlaParcel> surplus, List<TarlaParcel> absorbed) Balance(
        List<TarlaParcel> spatialOrder,
        Func<TarlaParcel, double> pos,
        TarlaBalancerOptions options,
        TarlaBalancerResult result,
        StringBuilder log)
    {
        List<TarlaParcel> surplus = new();
        List<TarlaParcel> absorbed = new();

        // This is evaluated lazily, so each enumeration reflects whatever has been added to
        // absorbed up to that moment, including inside the absorption loops below.
        IEnumerable<TarlaParcel> Remaining() => spatialOrder.Where(p => !absorbed.Contains(p));

        // Returns null for an empty sequence. OrderBy is stable, so on equal distance the
        // candidate that comes first in the given sequence wins.
        TarlaParcel? NearestInSpatialOrder(IEnumerable<TarlaParcel> parcels, double sourcePos) =>
            parcels.OrderBy(p => Math.Abs(pos(p) - sourcePos)).FirstOrDefault();

        foreach (TarlaParcel primary in spatialOrder.Where(p => p.Type == ParcelType.Primary && p.Delta > AreaEpsilon))
        {
            // Area above the target becomes a movable surplus item
            double movableLeftover = primary.Delta;
            // The excess is captured before this reset. The primary is then exactly on target, and
            // its excess lives only in the new surplus item.
            primary.CurrentArea = primary.TargetArea;
            surplus.Add(ItemFor(movableLeftover, primary));
            log.AppendLine(FormattableString.Invariant($"  {TypeLabel(primary.Type),-13} {primary.Label,-25} lasă spațiu {movableLeftover,12:F2} m²"));
        }

        // 1) Every primary still below its target takes from the spatially nearest surplus items first
        foreach (TarlaParcel primary in spatialOrder.Where(IsHungryPrimary))
        {
            // Primaries are served in spatial order, so an earlier primary can drain the nearest
            // surplus items before a later one reaches them.
            FillFromSurplus(primary, surplus, pos, log);
        }

        // 2) Whatever is still missing is taken proportionally from the remaining parcels
        List<TarlaParcel> hungryAfterSurplus = spatialOrder.Where(IsHungryPrimary).ToList();
        if (hungryAfterSurplus.Count > 0)
        {
            double needed = hungryAfterSurplus.Sum(p => p.TargetArea - p.CurrentArea);
            // Auxiliary parcels are drained first. Secondaries are touched only if the auxiliaries
            // cannot cover the whole shortfall. Deficit never returns more than it is asked for,
            // so consumed stays at or below needed.
            double consumed = Deficit(Remaining().Where(p => p.Type == ParcelType.Auxiliary).ToList(), needed, log);
            if (needed - consumed > AreaEpsilon)
            {
                consumed += Deficit(Remaining().Where(p => p.Type != ParcelType.Primary && p.Type != ParcelType.Auxiliary).ToList(), needed - consumed, log);
            }

            foreach (TarlaParcel primary in hungryAfterSurplus)
            {
                double deficit = primary.TargetArea - primary.CurrentArea;
                // Area taken is shared in proportion to each primary's shortfall. For example,
                // with shortfalls of 10 and 20 (needed 30) and consumed 15, the primaries receive
                // 5 and 10.
                double received = deficit / needed * consumed;
                primary.CurrentArea += received;
                log.AppendLine(FormattableString.Invariant($"  primarin {primary.Label,-25} lipsă {deficit,10:F2} m², primește {received,10:F2} m² (din cei fără Tampon)"));
            }

            // Only a leftover above half a square metre is warned about here. Any smaller gap is
            // still caught by the final below-target report.
            if (needed - consumed > 0.5)
            {
                string warning = FormattableString.Invariant($"Mai rămâne {needed - consumed:F2} m² în primari după rebalansare.");
                result.Warnings.Add(warning);
                log.AppendLine($"  ! {warning}");
            }
        }

        // 3) Remaining parcels still below their target take from the surplus items again,
        //    then proportionally from the other parcels
        List<TarlaParcel> hungryAfterPool = Remaining().Where(IsHungry).ToList();
        foreach (TarlaParcel parcel in hungryAfterPool)
        {
            FillFromSurplus(parcel, surplus, pos, log);
        }

        // Filtered again because FillFromSurplus may already have brought some of them to target.
        hungryAfterPool = hungryAfterPool.Where(IsHungry).ToList();
        if (hungryAfterPool.Count > 0)
        {
            double missing = hungryAfterPool.Sum(p => p.TargetArea - p.CurrentArea);
            // The pool is every remaining non-primary, so a hungry secondary can also be a
            // contributor here before it receives its share.
            double taken = Deficit(Remaining().Where(p => p.Type != ParcelType.Primary).ToList(), missing, log);
            foreach (TarlaParcel parcel in hungryAfterPool)
            {
                double deficit = parcel.TargetArea - parcel.CurrentArea;
                double received = deficit / missing * taken;
                parcel.CurrentArea += received;
                log.AppendLine(FormattableString.Invariant($"  primarin {parcel.Label,-25} (nepreluat: {deficit:F2}) primește {received,10:F2} m²"));
            }
        }

        // 4) Minimum size rules: a too small surplus item is absorbed by its nearest neighbour,
        //    a too small parcel by the nearest one that is large enough
        surplus.RemoveAll(a => a.CurrentArea < AreaEpsilon);

        if (options.AuxiliaryToSecondaries && surplus.Count > 0)
        {
            // 4a) Surplus items which could not be moved are merged into the nearest remaining secondary
            // Merging only adds area, so the set of remaining secondaries does not change in the loop.
            List<TarlaParcel> secondaries = Remaining().Where(p => p.Type != ParcelType.Primary && p.Type != ParcelType.Auxiliary).ToList();
            if (secondaries.Count > 0)
            {
                foreach (TarlaParcel item in surplus.ToList())
                {
                    // The null-forgiving operator holds because secondaries is non-empty, so a
                    // nearest element always exists.
                    TarlaParcel secondary = NearestInSpatialOrder(secondaries, pos(item))!;
                    secondary.CurrentArea += item.CurrentArea;
                    // Removal is done on surplus itself while the loop walks a ToList copy, which
                    // keeps the enumeration valid.
                    surplus.Remove(item);
                    log.AppendLine(FormattableString.Invariant($"  auxiliarul {item.CurrentArea,10:F2} m² îmbinat cu {item.Origin?.Label ?? "(necunoscut)"} rămas neluat -> secundar {secondary.Label}."));
                }
            }
            else
            {
                log.AppendLine("  auxiliarii rămași neluați nu pot fi îmbinați cu secundari, pentru că nu mai există.");
            }
        }

        // The minimum is clamped to at least 1 m², so a zero or negative option still triggers
        // absorption of tiny pieces.
        double minAux = Math.Max(options.MinAuxiliaryArea, 1.0);
        HashSet<TarlaParcel> keptSmallAux = new();
        while (true)
        {
            // The smallest item is handled first. keptSmallAux excludes items already reported as
            // unabsorbable, which ends the loop instead of retrying them forever.
            TarlaParcel? small = surplus
                .Where(p => p.CurrentArea < minAux && !keptSmallAux.Contains(p)).OrderBy(p => p.CurrentArea).FirstOrDefault();
            if (small == null)
            {
                break;
            }
            // Candidates are the other surplus items plus every remaining parcel of any type and
            // size. This is null only when both sets are empty.
            TarlaParcel? absorberPrim =
                NearestInSpatialOrder(surplus.Where(p => !ReferenceEquals(p, small)).Concat(Remaining()), pos(small));
            // The fallback to an origin or nearest primary applies only to fragments under 1 m².
            if (absorberPrim == null && small.CurrentArea < 1.0)
            {
                // Falls back to the item's own primary, or the nearest primary when that one is gone
                absorberPrim = small.Origin == null || absorbed.Contains(small.Origin)
                    ? NearestInSpatialOrder(spatialOrder.Where(p => p.Type == ParcelType.Primary && !absorbed.Contains(p)), pos(small))
                    : small.Origin;
            }
            if (absorberPrim == null)
            {
                keptSmallAux.Add(small);
                string message = FormattableString.Invariant(
                    $"Un Tampon de {small.CurrentArea:F2} m² (sub minimul {minAux:F2} m²) nu poate fi absorbit: nu există primarul lui, iar mai altă parte primari nu mai are nici un rest de suprafață.");
                result.Warnings.Add(message);
                log.AppendLine($"  ! {message}");
                continue;
            }
            log.AppendLine(FormattableString.Invariant($"  Tamponul {small.CurrentArea:F2} m² (sub {minAux:F2} m²) absorbit în {TypeLabel(absorberPrim.Type)} {absorberPrim.Label} (+{absorberPrim.CurrentArea:F2} -> +{absorberPrim.CurrentArea + small.CurrentArea:F2} m²)"));
            // If the absorber is another surplus item, it grows and is rechecked against minAux on
            // a later pass.
            absorberPrim.CurrentArea += small.CurrentArea;
            surplus.Remove(small);
        }

        // Remaining() is not filtered by type, so any parcel, a primary included, below this
        // minimum is a candidate for absorption.
        double minSec = Math.Max(options.MinSecondaryArea, 1.0);
        HashSet<TarlaParcel> keptSmallSec = new();
        while (true)
        {
            TarlaParcel? small = Remaining()
                .Where(p => p.CurrentArea < minSec && !keptSmallSec.Contains(p)).OrderBy(p => p.CurrentArea).FirstOrDefault();
            if (small == null)
            {
                break;
            }
            // The receiver is preferred in this order: the nearest remaining parcel that already
            // meets the minimum, then the nearest surplus item. Below 1 m², any other parcel in
            // spatialOrder is also accepted, even one already absorbed.
            TarlaParcel? receiver =
                NearestInSpatialOrder(Remaining().Where(p => p.CurrentArea >= minSec && !ReferenceEquals(p, small)), pos(small)) ??
                NearestInSpatialOrder(surplus, pos(small));
            if (receiver == null && small.CurrentArea < 1.0)
            {
                receiver = NearestInSpatialOrder(spatialOrder.Where(p => !ReferenceEquals(p, small)), pos(small));
            }
            if (receiver == null)
            {
                keptSmallSec.Add(small);
                string message = FormattableString.Invariant(
                    $"Secundarul {small.Label} ({small.CurrentArea:F2} m²) e sub minimul {minSec:F2} m², dar nu există altul mai mare în care să fie absorbit.");
                result.Warnings.Add(message);
                log.AppendLine($"  ! {message}");
                continue;
            }
            log.AppendLine(FormattableString.Invariant($"  Secundarul {small.Label} {small.CurrentArea:F2} m² (sub {minSec:F2} m²) absorbit în {TypeLabel(receiver.Type)} {receiver.Label}: {receiver.CurrentArea:F2} -> {receiver.CurrentArea + small.CurrentArea:F2} m²"));
            receiver.CurrentArea += small.CurrentArea;
            // Zeroing the area and adding the parcel to absorbed removes it from Remaining(). This
            // guarantees the loop makes progress.
            small.CurrentArea = 0;
            absorbed.Add(small);
            result.Warnings.Add($"Secundarul {small.Label} e prea mic și a fost absorbit în {receiver.Label}.");
        }

        // Anything still below its target is reported
        foreach (TarlaParcel parcel in Remaining().Where(p => p.TargetArea - p.CurrentArea > AreaEpsilon))
        {
            string message = FormattableString.Invariant($"Suprafața din {parcel.Label} ({parcel.CurrentArea:F2} m²) este sub ținta de {parcel.TargetArea:F2} m² ({-parcel.Delta:F2} m² lipsă) și nu mai există nimic din care să fie compensată.");
            result.Warnings.Add(message);
            log.AppendLine($"  ! {message}");
        }

        // The returned surplus holds items that were never merged, either because they met minAux
        // or because they could not be absorbed.
        return (surplus, absorbed);
    }

    /// <summary>
    /// Direction of the parcel boundaries: every shared edge between two boundary polylines,
    /// averaged as line directions (doubled-angle trick so the axis has no sign ambiguity).
    /// Returns null when no usable shared edge exists (e.g. a single parcel).
    /// </summary>
    public static Vector2? DetectBoundaryDirection(IReadOnlyList<Polyline2D> polys)
    {
        // Polygons are built once up front so each edge can be tested against every other parcel.
        // Entries that could not be converted are null and are skipped as neighbours.
        List<Polygon?> polygons = polys.Select(PolylineUtils.ToPolygon).ToList();
        double sumX = 0, sumY = 0, totalWeight = 0;
        for (int i = 0; i < polys.Count; i++)
        {
            List<Polyline2DVertex> vertices = polys[i].Vertexes;
            int n = vertices.Count;
            // Fewer than three vertices cannot enclose an area, so such a polyline contributes no
            // edges. It can still act as a neighbour if its polygon was built.
            if (n < 3)
            {
                continue;
            }
            for (int e = 0; e < n; e++)
            {
                Vector2 p1 = vertices[e].Position;
                // The modulo wraps the last vertex back to the first, so the closing edge is
                // included.
                Vector2 p2 = vertices[(e + 1) % n].Position;
                double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
                double length = Math.Sqrt(dx * dx + dy * dy);
                if (length < 1e-6)
                {
                    continue;
                }
                Point mid = PolylineUtils.Factory.CreatePoint(new Coordinate((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2));
                bool shared = false;
                for (int j = 0; j < polygons.Count && !shared; j++)
                {
                    Polygon? other = polygons[j];
                    if (j == i || other == null)
                    {
                        continue;
                    }
                    // A cheap bounding-box test rules out distant polygons before the exact ring
                    // distance check. Both checks use the same 0.05 tolerance.
                    if (other.EnvelopeInternal.Distance(mid.EnvelopeInternal) > 0.05)
                    {
                        continue;
                    }
                    // An edge counts as shared when its midpoint lies within 0.05 of another
                    // parcel's outer ring.
                    shared = other.ExteriorRing.IsWithinDistance(mid, 0.05);
                }
                if (shared)
                {
                    // Doubling the angle makes an edge and its reverse agree. Directions of 10°
                    // and 190° both map to 20° (380° ≡ 20°). Each edge is weighted by its length.
                    double angle = 2 * Math.Atan2(dy, dx);
                    sumX += length * Math.Cos(angle);
                    sumY += length * Math.Sin(angle);
                    totalWeight += length;
                }
            }
        }
        if (totalWeight < 1e-6)
        {
            return null;
        }
        // Doubled-angle vector: unit magnitude for fully consistent orientations, ~0 for mixed ones
        if (Math.Sqrt(sumX * sumX + sumY * sumY) / totalWeight < 0.5)
        {
            return null;
        }
        // Halving undoes the doubling and gives an axis angle in (-90°, 90°].
        double direction = Math.Atan2(sumY, sumX) / 2;
        return new Vector2(Math.Cos(direction), Math.Sin(direction));
    }

    /// <summary>Direction in degrees, normalized into [0,180).</summary>
    public static double DirectionDegrees(Vector2 direction)
    {
        // Atan2 yields (-180°, 180°]. Negatives are shifted up (-30° becomes 150°), and exactly
        // 180° wraps to 0°, since a line and its reverse are the same axis.
        double angle = Math.Atan2(direction.Y, direction.X) * 180.0 / Math.PI;
        if (angle < 0)
        {
            angle += 180;
        }
        if (angle >= 180)
        {
            angle -= 180;
        }
        return angle;
    }

    private static bool IsHungryPrimary(TarlaParcel p) => p.Type == ParcelType.Primary && IsHungry(p);
    private static bool IsHungry(TarlaParcel p)
    {
        // A parcel with a zero or negative target is never considered hungry, whatever its current
        // area.
        return p.TargetArea > 0 && p.TargetArea - p.CurrentArea > AreaEpsilon;
    }

    private static TarlaParcel ItemFor(double area, TarlaParcel origin)
    {
        // Origin keeps the primary the excess came from. It is used in log lines and as the
        // fallback absorber for tiny fragments.
        return new TarlaParcel { Type = ParcelType.Auxiliary, CurrentArea = area, OriginalArea = 0, Label = "surplus", Origin = origin };
    }

    /// <summary>Gives a parcel area from the spatially nearest surplus items until it reaches its target.</summary>
    private static void FillFromSurplus(TarlaParcel parcel, List<TarlaParcel> surplusItems, Func<TarlaParcel, double> pos, StringBuilder log)
    {
        double parcelPos = pos(parcel);
        // The list is a snapshot ordered nearest first and taken before any area moves. With a
        // deficit of 50 and items of 30 then 40, the parcel takes 30 and then 20, leaving 20 in
        // the second item.
        foreach (TarlaParcel item in surplusItems.Where(p => p.CurrentArea > AreaEpsilon).OrderBy(p => Math.Abs(pos(p) - parcelPos)).ToList())
        {
            double deficit = parcel.TargetArea - parcel.CurrentArea;
            if (deficit <= AreaEpsilon)
            {
                return;
            }
            double move = Math.Min(item.CurrentArea, deficit);
            item.CurrentArea -= move;
            parcel.CurrentArea += move;
            log.AppendLine(FormattableString.Invariant($"  {TypeLabel(parcel.Type),-12} {parcel.Label,-25} primește {move,10:F2} m² din surplusul lui {item.Origin?.Label ?? "(necunoscut)"}"));
        }
    }

    /// <summary>Takes <paramref name="needed"/> m² from the given parcels in proportion to their current area.</summary>
    private static double Deficit(List<TarlaParcel> primaries, double needed, StringBuilder log)
    {
        double pool = primaries.Sum(p => p.CurrentArea);
        if (pool <= 0 || needed <= 0)
        {
            return 0;
        }
        // The amount is capped at the pool. With parcels of 150 and 50 (pool 200) and 40 needed,
        // they give 30 and 10. Max(0, ...) guards against going negative through rounding.
        double moved = Math.Min(needed, pool);
        foreach (TarlaParcel primary in primaries)
        {
            if (primary.CurrentArea <= 0)
            {
                continue;
            }
            double share = primary.CurrentArea / pool * moved;
            double before = primary.CurrentArea;
            primary.CurrentArea = Math.Max(0, primary.CurrentArea - share);
            log.AppendLine(FormattableString.Invariant($"  {TypeLabel(primary.Type),-13} {primary.Label,-25} oferă {share,11:F2} m² (rămas {before:F2} -> {primary.CurrentArea:F2})"));
        }
        return moved;
    }

    /// <summary>
    /// The deficit is signed. A positive remainder is added in full to the first group that has
    /// area. A negative remainder is removed group by group, limited to each group's total. For
    /// example, -30 against a group totalling 20 moves -20, and -10 carries over to the next group.
    /// </summary>
    private static void FixLeftovers(List<TarlaParcel> flexible, double deficit, TarlaBalancerResult result, StringBuilder log)
    {
        var groups = new[]
        {
            (label: "surplus", items: flexible.Where(p => p.Type == ParcelType.Auxiliary).ToList()),
            (label: "auxiliar", items: flexible.Where(p => p.Type == ParcelType.Auxiliary).ToList()),
            (label: "rest", items: flexible)
        };
        double remaining = deficit;
        foreach ((string label, List<TarlaParcel> items) in groups)
        {
            if (Math.Abs(remaining) <= AreaEpsilon)
            {
                break;
            }
            double total = items.Sum(p => p.CurrentArea);
            if (total <= 0)
            {
                continue;
            }
            double moved = remaining > 0 ? remaining : -Math.Min(-remaining, total);
            foreach (TarlaParcel item in items)
            {
                item.CurrentArea += item.CurrentArea / total * moved;
            }
            log.AppendLine(FormattableString.Invariant($"  Diferență {moved,10:F2} m² compensată dintr-un {label}."));
            // A warning is raised only when the catch-all group had to absorb more than half a
            // square metre.
            if (label == "rest" && Math.Abs(moved) > 0.5)
            {
                result.Warnings.Add(FormattableString.Invariant($"Diferența de {moved:F2} m² a fost compensată din rest."));
            }
            remaining -= moved;
        }
    }
}
