/*
 * Holds walk speed, fuse progress, trigger flag and last position for a bomb-carrying enemy.
 * Defaults are a speed of 1 and a 3-second fuse, untriggered, with no fuse time elapsed and
 * LastPosition at the origin.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Enemies
{
    /// <summary>
    /// Giorgio kills himself by killing other enemy villagers!
    /// </summary>
    public struct GiorgioLaBombaEnemy
    {
        public float WalkSpeed;

        public bool Triggered;

        public float TotalFuseTimeInSeconds;

        public float CurrentFuseTimeInSeconds;

        public Vector3 LastPosition;

        public GiorgioLaBombaEnemy()
        {
            Triggered = false;
            CurrentFuseTimeInSeconds = 0;
            LastPosition = new Vector3();
            WalkSpeed = 1;
            TotalFuseTimeInSeconds = 3;
        }

        /// <summary>
        /// Calls this() first, so Triggered, the elapsed fuse and LastPosition start from their
        /// zeroed defaults before speed and fuse length are replaced.
        /// </summary>
        public GiorgioLaBombaEnemy(float walkSpeed, float totalFuseTimeInSeconds) : this()
        {
            WalkSpeed = walkSpeed;
            TotalFuseTimeInSeconds = totalFuseTimeInSeconds;
        }
    }
}
