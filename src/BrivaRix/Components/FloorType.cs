/*
 * Tile floor kinds with explicit values 0 to 10, so stored numbers keep their meaning if the
 * entries are reordered.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Text.Json.Serialization;

namespace BrivaRix.Components;
public enum FloorType
{
    None = 0,
    Sand = 1,
    Water = 2,
    Path = 3,
    Grass = 4,
    Wood = 5,
    Bush = 6,
    Mountain = 7,
    EnemySpawn = 8,
    Core = 9,
    PlayerSpawn = 10,
}
