/*
 * Timing and range settings for an enemy that both jumps and throws grenades, with a separate
 * cooldown and last-use time for each. Defaults are 5 seconds between jumps, 6 seconds between
 * grenades and a grenade range of 10, not jumping.
 */
using System;

namespace BrivaRix.Components.Enemies
{
    public struct JumpiEnemy
    {
        public TimeSpan JumpCooldown;

        public TimeSpan PomeGrenadeCooldown;

        public float PomeGrenadeRange;

        public bool IsJumping;

        public TimeSpan LastJumpTime;

        public TimeSpan LastPomeGrenadeTime;

        public JumpiEnemy()
        {
            IsJumping = false;

            LastJumpTime = new TimeSpan();
            LastPomeGrenadeTime = new TimeSpan();

            JumpCooldown = TimeSpan.FromSeconds(5);
            PomeGrenadeCooldown = TimeSpan.FromSeconds(6);
            PomeGrenadeRange = 10;

        }

        /// <summary>
        /// Chains to this(), so IsJumping and both last-use times are reset before the given
        /// cooldowns and range replace the defaults.
        /// </summary>
        public JumpiEnemy(TimeSpan jumpCooldown, TimeSpan pomeGrenadeCooldown, float pomeGrenadeRange) : this()
        {
            this.JumpCooldown = jumpCooldown;
            this.PomeGrenadeCooldown = pomeGrenadeCooldown;
            this.PomeGrenadeRange = pomeGrenadeRange;
        }
    }
}
