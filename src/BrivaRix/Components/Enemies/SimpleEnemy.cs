/*
 * Per-enemy grenade timing and range settings. The parameterless constructor defaults to a
 * ten-second cooldown, a range of 10 and a zero last-throw time.
 */
using Arch.Core;
using System;

namespace BrivaRix.Components.Enemies
{
    public struct SimpleEnemy
    {

        public TimeSpan GrenadeCooldown;
        
        public float GrenadeRange;

        public TimeSpan LastGrenadeTime;

        public SimpleEnemy()
        {
            LastGrenadeTime = new TimeSpan();

            GrenadeCooldown = TimeSpan.FromSeconds(10);
            GrenadeRange = 10;

        }

        /// <summary>
        /// Chaining to this() first resets LastGrenadeTime to zero, and then the given cooldown and
        /// range overwrite the defaults.
        /// </summary>
        public SimpleEnemy(TimeSpan grenadeCooldown, float grenadeRange) : this()
        {
            this.GrenadeCooldown = grenadeCooldown;
            this.GrenadeRange = grenadeRange;
        }
    }
}
