using System;

namespace BrivaRix.Components.FSM.Capabilities
{
    /// <summary>
    /// Description: Digging underground and creating tunnels that can uncover other capabilitys. 
    /// The entity dig pathways for itself to access the base faster. 
    /// These tunnels can uncover new path ways, walls, etc. 
    /// 
    /// Restrictions: Wall.cs, Water.cs, Obstacle.cs (interface)
    /// Walls cannot be dug due to cost of mining valuable materials. Water due to flowing / infinite source of water.
    /// </summary>
    public struct DigCapability
    {
        /// <summary>
        /// Time in milliseconds to wait before digging again
        /// </summary>
        public TimeSpan DigCooldown;

        /// <summary>
        /// Speed of the dig capability
        /// </summary>
        public float DigSpeed;

        /// <summary>
        /// Max dig range
        /// </summary>
        public int DigRange;

        public TimeSpan LastDigTime;

        public bool IsDigging;

        /// <summary>
        /// Defaults are a 4 second cooldown, speed 10, range 10 and not digging.
        /// default(DigCapability) skips this and zeroes all of them.
        /// </summary>
        public DigCapability()
        {
            LastDigTime = new TimeSpan();
            IsDigging = false;

            DigCooldown = TimeSpan.FromSeconds(4);
            DigSpeed = 10;
            DigRange = 10;
        }
        
        /// <summary>
        /// Chains to this() so LastDigTime and IsDigging start cleared before the overrides apply.
        /// </summary>
        public DigCapability(TimeSpan digCooldown, float digSpeed, int digRange) : this()
        {
            DigCooldown = digCooldown;
            DigSpeed = digSpeed;
            DigRange = digRange;
        }
    }
}
