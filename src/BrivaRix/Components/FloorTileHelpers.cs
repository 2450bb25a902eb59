/*
 * Extension methods that sort floor types into buildable and walkable. Every buildable type is
 * walkable, and enemies may also walk on EnemySpawn tiles.
 */
namespace BrivaRix.Components
{
    public static class FloorTypeHelper
    {
        public static bool IsBuildable(this FloorType type)
        {
            switch (type)
            {
                case FloorType.Grass:
                case FloorType.Sand:
                case FloorType.Path:
                case FloorType.Wood:
                case FloorType.PlayerSpawn:
                    return true;
                case FloorType.Water:
                case FloorType.Mountain:
                // Water, Mountain and any type not listed above, such as Core, Bush or EnemySpawn,
                // are not buildable.
                default:
                    return false;
            }
        }

        public static bool IsWalkable(this FloorType type, bool isEnemy = false)
        {
            // With isEnemy left false, EnemySpawn is not walkable; passing true adds only that one
            // type.
            return IsBuildable(type) || (isEnemy && type == FloorType.EnemySpawn);
        }
    }
}
