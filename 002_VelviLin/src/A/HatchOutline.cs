using System.Linq;

namespace A
{
    /// <summary>
    /// Continutul unui <see cref="netDxf.Entities.Hatch"/> tratat ca poligon: o lista de inele
    /// (contur exterior + eventualele gauri), fiecare ca polilinie in planul XY. Din el se poate
    /// masura lungimea si directia lor, ca textele de suprafata sa urmeze orientarea poligonului.
    /// </summary>
    internal sealed class HatchOutline
    {
        /// <summary>
        /// Un inel = polilinia + lungimea cumulata pe vertexuri (si segmentul de inchidere al
        /// inelelor inchise).
        /// </summary>
        private sealed class Ring
        {
            public netDxf.Vector2[] Pts;
            public bool Closed;
            public double[] Cum;                                              // Cum[i] = lungimea de la primul punct pana la vertexul i
            public double Length { get => Cum[Cum.Length - 1]; }

            /// <summary>
            /// Numarul de segmente: la inelele inchise se adauga segmentul de la ultimul punct
            /// inapoi la primul.
            /// </summary>
            public int Segments { get => Closed ? Pts.Length : Pts.Length - 1; }
            /// <summary>
            /// The modulo wraps the last index to the first point, which forms the closing segment
            /// of closed rings.
            /// </summary>
            public netDxf.Vector2 Next(int index) => Pts[(index + 1) % Pts.Length];
        }

        private readonly System.Collections.Generic.List<Ring> _rings = new System.Collections.Generic.List<Ring>();

        public HatchOutline(System.Collections.Generic.IEnumerable<(System.Collections.Generic.IReadOnlyList<netDxf.Vector2> Pts, bool Closed)> outlines)
        {
            // A null sequence gives an outline with no rings, so DirectionAt returns null.
            foreach (var (pts, closed) in outlines ?? System.Linq.Enumerable.Empty<(System.Collections.Generic.IReadOnlyList<netDxf.Vector2>, bool)>())
            {
                var ring = BuildRing(pts, closed);
                if (ring != null)
                    _rings.Add(ring);
            }
        }

        /// <summary>
        /// Null polylines are skipped. Only vertex positions and the closed flag are kept, and any
        /// bulge data is ignored.
        /// </summary>
        public static HatchOutline FromPolylines(System.Collections.Generic.IEnumerable<netDxf.Entities.Polyline2D> polylines) => new HatchOutline(
            (polylines ?? System.Linq.Enumerable.Empty<netDxf.Entities.Polyline2D>())
            .Where(p => p != null)
            .Select(p => (p.Vertexes.Select(v => v.Position).ToList() as System.Collections.Generic.IReadOnlyList<netDxf.Vector2>, p.IsClosed)));

        private static Ring BuildRing(System.Collections.Generic.IReadOnlyList<netDxf.Vector2> points, bool closed)
        {
            if (points == null)
                return null;
            // Punctele care repeta (in limita tolerantei) punctul anterior sunt sarite.
            const double tolerance = 1e-9;
            // Consecutive points closer than the tolerance are collapsed, so no zero-length
            // segment is created.
            var lista = new System.Collections.Generic.List<netDxf.Vector2>(points.Count);
            foreach (netDxf.Vector2 point in points)
                if (lista.Count == 0 || Distance(lista[lista.Count - 1], point) > tolerance)
                    lista.Add(point);

            // La un inel inchis, primul punct repetat explicit la capat se scoate: segmentul de
            // inchidere e deja implicit.
            if (closed && lista.Count > 1 && Distance(lista[0], lista[lista.Count - 1]) <= tolerance)
                lista.RemoveAt(lista.Count - 1);

            // Fewer than two distinct points cannot form a segment.
            if (lista.Count < 2)
                return null;

            // Doua puncte nu inchid nimic: segmentul de inchidere ar parcurge aceeasi linie inapoi
            // si lungimea s-ar dubla, asa ca inelul devine deschis.
            if (closed && lista.Count == 2)
                closed = false;

            var ring = new Ring { Pts = lista.ToArray(), Closed = closed };
            // Cum has one entry more than there are segments, and Cum[0] stays 0.
            ring.Cum = new double[ring.Segments + 1];
            for (int i = 0; i < ring.Segments; i++)
                ring.Cum[i + 1] = ring.Cum[i] + Distance(ring.Pts[i], ring.Next(i));
            // Rings with no length are dropped. This keeps Length positive, so the modulo and the
            // divisions in PointAt stay finite.
            return ring.Length > tolerance ? ring : null;
        }

        public bool IsEmpty => _rings.Count == 0;

        /// <summary>
        /// Inclinatia, in grade trigonometrice cu origine la est si normalizata la (-90; 90],
        /// a inelului cel mai apropiat de punct, masurata pe o coarda de lungimea data centrata
        /// pe proiectia punctului pe contur. Fara inele intoarce null.
        /// </summary>
        public double? DirectionAt(netDxf.Vector2 point, double span)
        {
            Ring bestRing = null; int bestSegment = -1; double bestT = 0; double bestDist = double.MaxValue;
            foreach (Ring ring in _rings)
                for (int i = 0; i < ring.Segments; i++)
                {
                    var p0 = ring.Pts[i]; var p1 = ring.Next(i);
                    double dx = p1.X - p0.X, dy = p1.Y - p0.Y, len2 = dx * dx + dy * dy;
                    // The projection parameter is clamped to the segment, so the nearest point can
                    // be an endpoint. A zero-length segment uses t = 0.
                    double t = len2 > 0 ? System.Math.Clamp(((point.X - p0.X) * dx + (point.Y - p0.Y) * dy) / len2, 0, 1) : 0;
                    double ex = p0.X + t * dx - point.X, ey = p0.Y + t * dy - point.Y, d = ex * ex + ey * ey;
                    // The strict comparison keeps the first ring and segment found when distances
                    // tie.
                    if (d < bestDist) { bestDist = d; bestRing = ring; bestSegment = i; bestT = t; }
                }
            if (bestRing == null)
                return null;

            // Arc length from the ring's first point to the projected point. For example, with Cum
            // = [0, 10, 25], segment 1 and t = 0.4, s = 10 + 0.4·15 = 16.
            double s = bestRing.Cum[bestSegment] + bestT * (bestRing.Cum[bestSegment + 1] - bestRing.Cum[bestSegment]);
            double half = System.Math.Max(span, 0) / 2;
            // La inelele inchise coarda nu depaseste jumatate din lungimea inelului.
            if (bestRing.Closed)
                half = System.Math.Min(half, bestRing.Length / 4);

            netDxf.Vector2 a = PointAt(bestRing, s - half), b = PointAt(bestRing, s + half);
            double vx = b.X - a.X, vy = b.Y - a.Y;
            // If the chord ends nearly coincide, the closest segment's own direction is used
            // instead. Otherwise Atan2 of a near-zero vector would give a meaningless angle.
            if (System.Math.Sqrt(vx * vx + vy * vy) < 1e-6 * System.Math.Max(half, 1))
            {
                var p0 = bestRing.Pts[bestSegment]; var p1 = bestRing.Next(bestSegment);
                vx = p1.X - p0.X; vy = p1.Y - p0.Y;
            }
            return NormalizeAngle(System.Math.Atan2(vy, vx) * 180 / System.Math.PI);
        }

        private static netDxf.Vector2 PointAt(Ring ring, double distance)
        {
            double len = ring.Length;
            if (ring.Closed)
            {
                // C# % keeps the sign of the dividend, so a negative remainder is shifted up. For
                // example, -3 % 40 is -3, which becomes 37.
                distance %= len;
                if (distance < 0) distance += len;
            }
            else
            {
                distance = System.Math.Clamp(distance, 0, len);
            }

            int idx = System.Array.BinarySearch(ring.Cum, distance);
            // When there is no exact match, ~idx is the first larger entry, so ~idx - 1 is the
            // segment that contains the distance.
            if (idx < 0)
                idx = ~idx - 1;
            // An exact hit on the last Cum entry returns Segments, and this clamp moves it to the
            // last segment with t = 1.
            idx = System.Math.Clamp(idx, 0, ring.Segments - 1);

            double segLen = ring.Cum[idx + 1] - ring.Cum[idx];
            double t = segLen > 0 ? (distance - ring.Cum[idx]) / segLen : 0;
            var p0 = ring.Pts[idx]; var p1 = ring.Next(idx);
            return new netDxf.Vector2(p0.X + t * (p1.X - p0.X), p0.Y + t * (p1.Y - p0.Y));
        }

        /// <summary>
        /// Inclinatia folosita la texte: restrictionata la (-90; 90] grade, ca textul sa pastreze
        /// aceeasi directie orice parte a conturului am privi.
        /// </summary>
        internal static double NormalizeAngle(double degrees)
        {
            // The angle is first brought into (-180; 180], then folded by 180 into (-90; 90]. For
            // example, 270 becomes -90 and then 90, and 135 becomes -45. The tiny tolerances keep
            // values a hair off ±90 from flipping.
            double ang = degrees % 360;
            if (ang > 180)
                ang -= 360;
            else if (ang <= -180)
                ang += 360;
            if (ang > 90.000000001)
                ang -= 180;
            else if (ang <= -89.999999999)
                ang += 180;
            return ang;
        }

        // Centrul unui text cu latimea si inaltimea date, pornind de la punctul de insertie si
        // alinierea lui, intr-un cadru rotit cu unghiul textului.
        internal static netDxf.Vector2 CenterOffset(netDxf.Vector2 insertion, netDxf.Entities.TextAlignment alignment, double angle, double width, double height)
        {
            // Every alignment not listed, including the left ones and any other value, is treated
            // as left-anchored and shifted right by half the width.
            double dx = alignment switch
            {
                netDxf.Entities.TextAlignment.BaselineCenter or netDxf.Entities.TextAlignment.BottomCenter
                    or netDxf.Entities.TextAlignment.MiddleCenter or netDxf.Entities.TextAlignment.TopCenter
                    or netDxf.Entities.TextAlignment.Middle => 0,
                netDxf.Entities.TextAlignment.BaselineRight or netDxf.Entities.TextAlignment.BottomRight
                    or netDxf.Entities.TextAlignment.MiddleRight or netDxf.Entities.TextAlignment.TopRight => -width / 2,
                _ => width / 2,
            };
            double fy = alignment switch
            {
                netDxf.Entities.TextAlignment.MiddleLeft or netDxf.Entities.TextAlignment.MiddleCenter
                    or netDxf.Entities.TextAlignment.MiddleRight or netDxf.Entities.TextAlignment.Middle => 0.5,
                netDxf.Entities.TextAlignment.TopLeft or netDxf.Entities.TextAlignment.TopCenter
                    or netDxf.Entities.TextAlignment.TopRight => 1,
                netDxf.Entities.TextAlignment.BottomLeft or netDxf.Entities.TextAlignment.BottomCenter
                    or netDxf.Entities.TextAlignment.BottomRight => -0.3,
                _ => 0,                                                       // linia de baza
            };
            // The vertical offset moves from the aligned line to mid-height. Baseline (fy 0) moves
            // up 0.5·height, top (fy 1) moves down 0.5·height, and bottom (fy -0.3, below the
            // baseline) moves up 0.8·height.
            return Rotate(insertion, angle, dx, height * (0.5 - fy));
        }

        // Acelasi calcul pentru textul multilinie, dupa punctul lui de atasare.
        internal static netDxf.Vector2 CenterOffset(netDxf.Vector2 insertion, netDxf.Entities.MTextAttachmentPoint attachment, double angle, double width, double height)
        {
            double dx = attachment switch
            {
                netDxf.Entities.MTextAttachmentPoint.BottomCenter or netDxf.Entities.MTextAttachmentPoint.MiddleCenter
                    or netDxf.Entities.MTextAttachmentPoint.TopCenter => 0,
                netDxf.Entities.MTextAttachmentPoint.BottomRight or netDxf.Entities.MTextAttachmentPoint.MiddleRight
                    or netDxf.Entities.MTextAttachmentPoint.TopRight => -width / 2,
                _ => width / 2,
            };
            // Bottom attachments move up half the height, and top ones, the default branch, move
            // down half the height.
            double dy = attachment switch
            {
                netDxf.Entities.MTextAttachmentPoint.MiddleLeft or netDxf.Entities.MTextAttachmentPoint.MiddleCenter
                    or netDxf.Entities.MTextAttachmentPoint.MiddleRight => 0,
                netDxf.Entities.MTextAttachmentPoint.BottomLeft or netDxf.Entities.MTextAttachmentPoint.BottomCenter
                    or netDxf.Entities.MTextAttachmentPoint.BottomRight => height / 2,
                _ => -height / 2,
            };
            return Rotate(insertion, angle, dx, dy);
        }

        private static netDxf.Vector2 Rotate(netDxf.Vector2 origin, double angle, double offsetX, double offsetY)
        {
            double rad = angle * System.Math.PI / 180;
            double cos = System.Math.Cos(rad), sin = System.Math.Sin(rad);
            // Counterclockwise rotation of the local offset by the text angle, applied around the
            // insertion point.
            return new netDxf.Vector2(origin.X + offsetX * cos - offsetY * sin, origin.Y + offsetX * sin + offsetY * cos);
        }

        private static double Distance(netDxf.Vector2 from, netDxf.Vector2 to)
        {
            double dx = to.X - from.X, dy = to.Y - from.Y;
            return System.Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
