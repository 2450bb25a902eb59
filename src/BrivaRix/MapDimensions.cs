/*
 * Width and height of a grid map, compared by value. The struct offers a bounds test for grid
 * positions, an in-place union that grows to the larger size on each axis, and the area in cells.
 */
namespace BrivaRix
{
    using BrivaRix.Components;
    using Arch.Core;

    public struct MapDimensions
    {

        public int Width;
        public int Height;

        public MapDimensions(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public static bool operator ==(MapDimensions m1, MapDimensions m2)
        {
            return (m1.Width == m2.Width && m1.Height == m2.Height);
        }

        public static bool operator !=(MapDimensions m1, MapDimensions m2)
        {
            return !(m1 == m2);
        }
        /// <summary>
        /// Bounds are half-open: a 10x5 map contains (9, 4) but not (10, 0) or (-1, 0).
        /// </summary>
        public bool Contains(GridPosition pos)
        {
            return pos.X >= 0 && pos.Y >= 0 && pos.X < Width && pos.Y < Height;
        }

        /// <summary>
        /// Mutates this value, e.g. 10x5 united with 8x7 gives 10x7. Because this is a struct,
        /// calling it on a copy changes only the copy.
        /// </summary>
        public void Unionize(MapDimensions other)
        {
            Width = Math.Max(Width, other.Width);
            Height = Math.Max(Height, other.Height);
        }

        public override bool Equals(object? obj)
        {
            // Goes through the == operator, so Equals and GetHashCode agree on Width and Height.
            return obj is MapDimensions dimensions && this == dimensions;
        }



        public override int GetHashCode()
        {
            return HashCode.Combine(Width, Height);

        }

        public override string ToString()
        {
            return $"MapDimensions{{ Width = {Width}, Height = {Height}}}";
        }

        public int Area()
        {
            return Width * Height;
        }

    }
}
