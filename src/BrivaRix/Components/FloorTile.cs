using System;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components
{
    /// <summary>
    /// A floorTile is tile component that defines the type of floor at a given (x, y) point in the world
    /// </summary>
    public struct FloorTile
    {
        // The type of floor
        public FloorType Type;

        public TimeSpan MoveStart;
        public bool IsMoving;

        /// <summary>
        /// Converts RGB values read from an image
        /// source into a quantity that can be serialized
        /// </summary>
        public FloorTile(int r, int g, int b)
        {
            // Assigned before the color checks so every early return leaves these fields set.
            MoveStart = new TimeSpan();
            IsMoving = false;
            // Default values
            if (r == 0xED && g == 0xED && b == 0xED)
            {
                // Matches are exact byte values with no tolerance, so blended or antialiased
                // pixels fall through to the exception.
                Type = FloorType.Sand;
                return;
            }

            // Treat both sand colors as sand
            if (r == 0xED && g == 0xC9 && b == 0xAF)
            {
                Type = FloorType.Sand;
                return;
            }
            if (r == 0x1C && g == 0x6B && b == 0xA0)
            {
                Type = FloorType.Water;
                return;
            }
            if (r == 0x8B && g == 0x79 && b == 0x5E)
            {
                Type = FloorType.Path;
                return;
            }
            if (r == 0x22 && g == 0x8B && b == 0x22)
            {
                Type = FloorType.Grass;
                return;
            }
            if (r == 0xA0 && g == 0x52 && b == 0x2D)
            {
                Type = FloorType.Wood;
                return;
            }
            if (r == 0x00 && g == 0x64 && b == 0x00)
            {
                Type = FloorType.Bush;
                return;
            }
            if (r == 0xFF && g == 0xD7 && b == 0x00)
            {
                Type = FloorType.Core;
                return;
            }
            if (r == 0xFF && g == 0x00 && b == 0x00)
            {
                Type = FloorType.PlayerSpawn;
                return;
            }
            if (r == 0x5D && g == 0x5D && b == 0x5D)
            {
                // Two distinct grey values both map to Mountain.
                Type = FloorType.Mountain;
                return;
            }
            if (r == 0x81 && g == 0x81 && b == 0x81)
            {
                Type = FloorType.Mountain;
                return;
            }
            if (r == 0xDF && g == 0x8B && b == 0x22)
            {
                Type = FloorType.EnemySpawn;
                return;
            }

            // Any color outside this table throws, so the source image must use only these exact
            // values.
            throw new Exception($"idk how to parse this color as a floor type: {r} {g} {b}");
        }
    }
}
