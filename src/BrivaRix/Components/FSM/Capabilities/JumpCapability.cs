using Arch.Core;
using System;

namespace BrivaRix.Components.FSM.Capabilities
{
    /// <summary>
    /// Description: Leaping over walls, water, etc. 
    /// 
    /// Restrictions: Obstacle.cs (Interface)
    /// Obstacles cannot be jumped over due to their height facing the sky. 
    /// </summary>
    public struct JumpCapability
    {
        public TimeSpan JumpCooldown;

        /// <summary>
        /// Range in amount of tiles
        /// </summary>
        public int JumpRange;

        public TimeSpan LastJumpTime;

        public bool IsJumping;

        /// <summary>
        /// Defaults are a 4 second cooldown and a 7 tile range. default(JumpCapability) skips this
        /// and zeroes both.
        /// </summary>
        public JumpCapability()
        {
            this.LastJumpTime = new TimeSpan();
            IsJumping = false;

            JumpCooldown = TimeSpan.FromSeconds(4);
            JumpRange = 7;
        }

        /// <summary>
        /// Chains to this() so LastJumpTime and IsJumping are reset before the overrides.
        /// </summary>
        public JumpCapability(TimeSpan jumpCooldown, int jumpRange) : this()
        {
            this.JumpCooldown = jumpCooldown;
            this.JumpRange = jumpRange;
        }
    }
}
