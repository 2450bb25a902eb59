namespace BrivaRix.Components
{
    public class FloorTypeHelper
    {
        public static bool IsBuildable(FloorType type)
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
                default:
                    return false;
            }
        }

        public static bool IsWalkable(FloorType type, bool isEnemy = false)
        {
            return IsBuildable(type) || (isEnemy && type == FloorType.EnemySpawn);
        }
    }
}
