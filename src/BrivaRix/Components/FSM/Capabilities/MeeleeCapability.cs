/*
 * Melee attack settings for an entity: a cooldown, a reach and the time of the last attack.
 * Defaults are one second between attacks and a reach of 1, with the last attack time at zero.
 */
using Arch.Core;
using System;

namespace BrivaRix.Components.FSM.Capabilities
{
    /// <summary>
    /// Description: Basic attack.
    /// 
    /// </summary>
    public struct MeeleeCapability
    {
        public TimeSpan MeeleeCooldown;

        /// <summary>
        /// Range in space length
        /// </summary>
        public float MeeleeRange;

        public TimeSpan LastMeeleeTime;

        public MeeleeCapability()
        {
            LastMeeleeTime = new TimeSpan();

            MeeleeCooldown = TimeSpan.FromSeconds(1);
            MeeleeRange = 1;
        }

        /// <summary>
        /// Calls this() so LastMeeleeTime starts at zero before the given cooldown and reach are
        /// applied.
        /// </summary>
        public MeeleeCapability(TimeSpan meeleeCooldown, float meeleeRange) : this()
        {
            MeeleeCooldown = meeleeCooldown;
            MeeleeRange = meeleeRange;
        }
    }
}
