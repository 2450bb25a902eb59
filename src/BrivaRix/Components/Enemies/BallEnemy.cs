/*
 * Per-enemy grenade timing and range settings. The parameterless constructor defaults to a
 * five-second cooldown, a range of 5 and a zero last-throw time.
 */
using Arch.Core;
using System;

namespace BrivaRix.Components.Enemies
{
    public struct BallEnemy
    {

        public TimeSpan GrenadeCooldown;

        public float GrenadeRange;

        public TimeSpan LastGrenadeTime;

        public BallEnemy()
        {
            LastGrenadeTime = new TimeSpan();

            GrenadeCooldown = TimeSpan.FromSeconds(5);
            GrenadeRange = 5;

        }

        /// <summary>
        /// Chaining to this() first resets LastGrenadeTime to zero, and then the given cooldown and
        /// range overwrite the defaults.
        /// </summary>
        public BallEnemy(TimeSpan grenadeCooldown, float grenadeRange) : this()
        {
            this.GrenadeCooldown = grenadeCooldown;
            this.GrenadeRange = grenadeRange;
        }
    }
}
