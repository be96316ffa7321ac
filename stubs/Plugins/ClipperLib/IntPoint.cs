// Stand-in for ClipperLib.IntPoint (Clipper 6): an integer point, the unit of every path.
using System;

namespace ClipperLib
{
    /// <summary>
    /// Unlike Clipper 6's IntPoint, this stub implements IEquatable, so generic collections compare
    /// points without boxing.
    /// </summary>
    public struct IntPoint : IEquatable<IntPoint>
    {
        public long X;
        public long Y;

        public IntPoint(long X, long Y)
        {
            this.X = X;
            this.Y = Y;
        }

        // As Clipper 6: the doubles are truncated toward zero, not rounded.
        public IntPoint(double x, double y)
        {
            X = (long)x;
            Y = (long)y;
        }

        public IntPoint(IntPoint pt)
        {
            X = pt.X;
            Y = pt.Y;
        }

        public static bool operator ==(IntPoint a, IntPoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(IntPoint a, IntPoint b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        public bool Equals(IntPoint other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is IntPoint p && this == p;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y);
        }
    }
}
