using Arch.Core;

namespace BrivaRix.Components.Hitpoints
{
    /// <summary>
    /// Information about the player's health bar
    /// </summary>
    public struct HealthBar
    {
        public List<Entity> Cubes;

        public HealthBar()
        {
            // Starts empty, and each bar gets its own list instance.
            Cubes = new List<Entity>();
        }
    }
}
