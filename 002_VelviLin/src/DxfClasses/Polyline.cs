/*
 * Stores contours as vertex lists with an integer area. The area is computed from the vertices by
 * the shoelace formula when they are set through the constructor or SetPolyline, but not when
 * Vertices is assigned directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DxfClasses
{
    /// <summary>Un vârf de contur, cu numărul lui de ordine.</summary>
    public class Vertex
    {
        public double X;
        public double Y;
        public int no;

        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Vertex(double x, double y, int no) : this(x, y) => this.no = no;
    }

    /// <summary>Contur închis; aria se socoate din vârfuri, rotunjită la metru pătrat.</summary>
    public class Polyline
    {
        public List<Vertex> Vertices = new();
        public int Area { get; set; }

        public Polyline() { }

        public Polyline(List<Vertex> vertices) => SetPolyline(vertices);

        public void SetPolyline(Polyline sursa) => SetPolyline(sursa.Vertices);

        private void SetPolyline(List<Vertex> vertices)
        {
            Vertices = vertices ?? new List<Vertex>();
            Area = Arie(Vertices);
        }

        /// <summary>
        /// Example: (0,0), (10,0), (10,10), (0,10) give cross products 0, 100, 100 and 0, so 200 /
        /// 2 = 100. Abs makes orientation irrelevant, an empty list gives 0, and 12.5 rounds to 13.
        /// </summary>
        public static int Arie(IReadOnlyList<Vertex> v)
        {
            double s = 0;
            for (int i = 0; i < v.Count; i++)
            {
                var a = v[i];
                // The modulo closes the ring, so a repeated last vertex adds only a zero term.
                var b = v[(i + 1) % v.Count];
                s += a.X * b.Y - b.X * a.Y;
            }
            return (int)Math.Round(Math.Abs(s) / 2, MidpointRounding.AwayFromZero);
        }
    }
}
