// Stands in for the netDxf package's Vector2 and Vector3 (only the members VelviLin calls).
using System;

namespace netDxf
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public Vector2(double x, double y) { X = x; Y = y; }

        public double X { get; set; }
        public double Y { get; set; }

        public bool Equals(Vector2 other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator *(Vector3 a, double s) => new Vector3(a.X * s, a.Y * s, a.Z * s);

        public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
    }
}
