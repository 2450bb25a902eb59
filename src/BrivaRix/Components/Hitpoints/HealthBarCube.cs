using Arch.Core.Utils;

namespace BrivaRix.Components.Hitpoints
{
    /// <summary>
    /// Information about an individual cube in a health bar
    /// </summary>
    public struct HealthBarCube
    {
        public int NumCubes;
        public int Position;

        /// <summary>
        /// Calculates if the cube should be visible or not based on the health of the player,
        /// the max player health, the amount of cubes and position of this cube in the HealthBar
        /// </summary>
        /// <param name="health"></param>
        /// <returns></returns>
        public bool IsVisible(Health health)
        {
            // Integer math: Max 100, 5 cubes and Position 2 give 40, so the cube is visible while
            // Current exceeds 40. NumCubes 0 throws.
            int threshold = health.Max*Position/NumCubes;
            return health.Current > threshold;
        }
    }
}
