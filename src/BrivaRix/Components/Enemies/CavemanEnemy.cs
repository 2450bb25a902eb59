/*
 * Per-enemy missile timing and range settings. The parameterless constructor defaults to a
 * seven-second cooldown, a range of 50 and a zero last-launch time.
 */
using Arch.Core;
using System;

namespace BrivaRix.Components.Enemies
{
    public struct CavemanEnemy
    {

        public TimeSpan MissileCooldown;

        public float MissileRange;

        public TimeSpan LastMissileTime;

        public CavemanEnemy()
        {
            LastMissileTime = new TimeSpan();

            MissileCooldown = TimeSpan.FromSeconds(7);
            MissileRange = 50;

        }

        /// <summary>
        /// Chaining to this() first resets LastMissileTime to zero, and then the given cooldown and
        /// range overwrite the defaults.
        /// </summary>
        public CavemanEnemy(TimeSpan missileCooldown, float missileRange) : this()
        {
            this.MissileCooldown = missileCooldown;
            this.MissileRange = missileRange;
        }
    }
}
