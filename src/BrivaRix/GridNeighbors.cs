/*
 * Fixed tables of (X, Y) offsets around a center cell, to be added to a grid position to visit its
 * neighbors. The tables differ only in which surrounding cells they include and whether the center
 * (0, 0) is one of them.
 */
namespace BrivaRix
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using BrivaRix.Components;

    public class GridNeighbors
    {
        /// <summary>
        /// All nine cells of the 3x3 block, center included, ordered by X and then by Y.
        /// </summary>
        public static GridPosition[] ThreeByThree = new GridPosition[] {
            new GridPosition(-1, -1),
            new GridPosition(-1, 0),
            new GridPosition(-1, 1),

            new GridPosition(0, -1),
            new GridPosition(0, 0),
            new GridPosition(0, 1),

            new GridPosition(1, -1),
            new GridPosition(1, 0),
            new GridPosition(1, 1)

        };

        public static GridPosition[] BigCircle = new GridPosition[] {
            new GridPosition(-1, -1),
            new GridPosition(-1, 0),
            new GridPosition(-1, 1),

            new GridPosition(0, -1),
            new GridPosition(0, 1),

            new GridPosition(1, -1),
            new GridPosition(1, 0),
            new GridPosition(1, 1)
        };

        /// <summary>
        /// Only the four edge-sharing cells; Cross below is this same set plus the center.
        /// </summary>
        public static GridPosition[] SmallCircle = new GridPosition[] {
            new GridPosition(-1, 0),

            new GridPosition(0, -1),
            new GridPosition(0, 1),

            new GridPosition(1, 0)
        };

        public static GridPosition[] Cross = new GridPosition[] {
                              new GridPosition(-1, 0),

            new GridPosition(0, -1),
            new GridPosition(0, 0),
            new GridPosition(0, 1),

                              new GridPosition(1, 0)
        };
    }
}
