/*
 * Holds the balancer's helper routines and the private data types it works on. FindThreshold
 * bisects for the smallest value that meets a predicate. ToWorld maps frame-local distances to XY.
 * SnapCoordinate merges points within 1e-6 onto one shared Coordinate instance through a grid
 * index. MalStrip measures how much of its area lies before a given position. LinkedAccount keeps
 * per-MAL parts, positions and intervals for one account, while BoundaryGap and AlignmentState
 * gather gaps and misalignment records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace VelviLin.Core.DxfEditor.TarlaBalancer;

public static partial class TarlaBalancerEngine
{
    /// <summary>
    /// Bisection that assumes the predicate is false below some threshold in [low, high] and true
    /// above it. It returns low at once if low already passes, otherwise it stops after 200 steps
    /// or once the interval is under 1e-9. High is returned even if no tested midpoint passed.
    /// </summary>
    private static double FindThreshold(System.Func<double, bool> predicate, double low, double high)
    {
        if (predicate(low)) return low;
        for (int i = 0; i < 200 && high - low > 1e-09; i++)
        {
            double mid = (low + high) / 2d;
            if (predicate(mid)) high = mid; else low = mid;
        }
        return high;
    }

    /// <summary>
    /// No origin offset is added, so along and across are measured from the world origin; with dir
    /// (1,0), perp (0,1), along 3 and across 2 the result is (3,2).
    /// </summary>
    private static Coordinate ToWorld(double along, double across, ref Frame frame)
        => new Coordinate(frame.dir.X * along + frame.perp.X * across, frame.dir.Y * along + frame.perp.Y * across);

    private sealed class MalStrip
    {
        public required int Number { get; init; }
        public required Polygon Shape { get; init; }
        public required List<(double X, double Y)> Shell { get; init; }
        public required List<List<(double X, double Y)>> Holes { get; init; }
        public required double Area { get; init; }
        /// <summary>
        /// AreaBefore treats positions at or below MinProj as empty and at or above MaxProj as the
        /// whole Area.
        /// </summary>
        public required double MinProj { get; init; }
        public required double MaxProj { get; init; }
        public required bool StraightStart { get; init; }

        /// <summary>Distance across the MAL from its start to parameter <paramref name="position"/>.</summary>
        public double DistanceAt(netDxf.Vector2 direction, double position) => position - MinProj;

        /// <summary>
        /// Area of this MAL lying before parameter <paramref name="position"/> along <paramref name="direction"/>:
        /// the shell part minus the parts of any holes.
        /// </summary>
        public double AreaBefore(netDxf.Vector2 direction, double position)
        {
            // Out-of-range positions return early, so clipping runs only for positions strictly
            // inside the strip.
            if (position <= MinProj) return 0d;
            if (position >= MaxProj) return Area;
            double area = GeometriePoligon.Arie(TarlaBalancerEngine.ClipBefore(Shell, direction, position));
            // Each hole's clipped part is subtracted, so the result is the net area before the
            // position.
            foreach (List<(double X, double Y)> hole in Holes) area -= GeometriePoligon.Arie(TarlaBalancerEngine.ClipBefore(hole, direction, position));
            return area;
        }
    }

    /// <summary>One account, possibly made of parts lying in several MALs.</summary>
    private sealed class LinkedAccount
    {
        public required TarlaParcel Account { get; init; }
        public required List<int> Mals { get; init; }
        public int Sub { get; init; }
        public double Position { get; set; }                                   // position along the split axis
        public bool IsLinked => Mals.Count > 1;                                // spans several MALs
        public Dictionary<int, TarlaParcel> Parts { get; } = new();            // MAL number → the part inside it
        public Dictionary<int, double> PositionOn { get; } = new();            // MAL number → part position
        public Dictionary<int, (double T0, double T1)> Interval { get; } = new(); // MAL number → part interval
    }

    private sealed class BoundaryGap
    {
        public required LinkedAccount Anchor { get; init; }
        public required int Mal { get; init; }
        public required bool AtEnd { get; init; }          // true = MAL ends at this account, false = starts at it
        public required double T0 { get; init; }
        public required double T1 { get; init; }
        public required bool BySecondary { get; init; }
    }

    private sealed class AlignmentState
    {
        public List<BoundaryGap> Gaps { get; } = new();
        public HashSet<LinkedAccount> Responsive { get; } = new();
        public List<(LinkedAccount Part, int Mal, bool AtEnd, MisalignmentKind Reason)> Misaligned { get; } = new();
    }

    /// <summary>
    /// Cells are 0.0001 wide, and Floor keeps negative values in the lower cell, so x = -0.00005
    /// maps to -1, not 0.
    /// </summary>
    internal static (long X, long Y) GridKey(double x, double y) => ((long)Math.Floor(x / 0.0001), (long)Math.Floor(y / 0.0001));

    private static Coordinate SnapCoordinate(double x, double y, ref GridIndex index)
    {
        var (cellX, cellY) = GridKey(x, y);
        // The 3x3 neighbourhood is searched because a point within 1e-6 may sit just across a cell
        // border, while each point is stored only in its own cell.
        for (long i = cellX - 1; i <= cellX + 1; i++)
        {
            for (long j = cellY - 1; j <= cellY + 1; j++)
            {
                if (index.grid.TryGetValue((i, j), out List<Coordinate>? bucket))
                {
                    foreach (Coordinate existing in bucket) { if (Math.Abs(existing.X - x) <= 1e-6 && Math.Abs(existing.Y - y) <= 1e-6) return existing; }
                }
            }
        }
        var created = new Coordinate(x, y);
        // The new point goes into its own cell so later calls within tolerance return this same
        // instance.
        if (!index.grid.TryGetValue((cellX, cellY), out List<Coordinate>? cell)) index.grid[(cellX, cellY)] = cell = new List<Coordinate>();
        cell.Add(created); return created;
    }

    /// <summary>
    /// Gives the rounded target only for accounts with more than one part, a positive target and a
    /// current area within 0.5 of it; target 1234.6 and current 1234.3 give 1235, otherwise null.
    /// </summary>
    private static int? BalancedTarget(LinkedAccount account) => account.Parts.Count > 1 && account.Account.TargetArea > 0 && Math.Abs(account.Account.CurrentArea - account.Account.TargetArea) < 0.5
        ? (int?)Math.Round(account.Account.TargetArea) : null;

    /// <summary>
    /// The last coordinate of a closed ring repeats the first and is dropped, so a five-coordinate
    /// square yields four points.
    /// </summary>
    internal static List<(double X, double Y)> ToPoints(LineString ring)
        => [.. ring.Coordinates.Take(ring.NumPoints - 1).Select(c => (c.X, c.Y))];
}
