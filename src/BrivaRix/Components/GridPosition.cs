/*
 * Integer tile coordinate on the ground plane. Grid X maps to world X and grid Y maps to world Z,
 * so height is dropped when converting in and set to 0 when converting out. Supplies equality,
 * hashing, squared and taxicab distance, and addition.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Components
{
#pragma warning disable
    public struct GridPosition
    {
        public static GridPosition Zero = new(0, 0);

        public int X;
        public int Y;

        public GridPosition()
        {
            X = 0;
            Y = 0;
        }

        public GridPosition(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public GridPosition(Vector2 v)
        {
            // Round acts on the local copy v, so the values are rounded to the nearest integer
            // before the cast: (2.6, -1.4) gives (3, -1) instead of truncating to (2, -1).
            v.Round();
            X = (int)v.X;
            Y = (int)v.Y;
        }

        public GridPosition(Vector3 v)
        {
            // Uses the vector's Z as grid Y and ignores its height Y, so (1.2, 5, 3.7) becomes (1,
            // 4).
            v.Round();
            X = (int)v.X;
            Y = (int)v.Z;
        }

        /// <summary>
        /// Skips the square root, so compare the result against a squared radius: (0,0) to (3,4)
        /// gives 25.
        /// </summary>
        public int SquaredDistanceTo(GridPosition other)
        {
            int deltaX = X - other.X;
            int deltaY = Y - other.Y;

            return (deltaX * deltaX) + (deltaY * deltaY);
        }

        public Vector2 ToVector2()
        {
            return new Vector2 { X = X, Y = Y };
        }

        public Vector3 ToVector3()
        {
            // Places the tile on the ground at height 0, with grid Y as world Z, the reverse of
            // the Vector3 constructor.
            return new Vector3 { X = X, Y = 0, Z = Y };
        }

        public static bool operator ==(GridPosition p1, GridPosition p2)
        {
            return p1.X == p2.X && p1.Y == p2.Y;
        }

        public static bool operator !=(GridPosition p1, GridPosition p2)
        {
            return !(p1 == p2);
        }

        /// <summary>
        /// Equals agrees with == and GetHashCode combines the same two fields, so equal positions
        /// work as dictionary or set keys.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is GridPosition position && this == position;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y);
        }

        /// <summary>
        /// Manhattan distance: (0,0) to (3,-4) gives 7.
        /// </summary>
        public int TaxiDistance(GridPosition o)
        {
            return Math.Abs(o.X - X) + Math.Abs(o.Y - Y);
        }

        public override string ToString()
        {
            return $"({X}, {Y})";
        }

        public static GridPosition operator+(GridPosition a, GridPosition b)
        {
            return new GridPosition(a.X+b.X, a.Y+b.Y);
        }
    }
}
