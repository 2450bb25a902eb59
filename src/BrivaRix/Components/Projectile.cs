using Arch.Core;
using BrivaRix.Components.Hitpoints;

namespace BrivaRix.Components
{
    /// <summary>
    /// Denotes a struct that should move forward
    /// 
    /// </summary>
    public struct Projectile
    {
        // How much direct damage to do if the projectile lands on a target it has already hit
        public int DirectDamage;

        public Entity PreviousCollision;
        public Entity LastCollision;
        public ProjectileType Type;

        public int PiercingFactor;

        /// <summary>
        /// Both collision slots start as Entity.Null, with no piercing and no direct damage.
        /// </summary>
        public Projectile()
        {
            DirectDamage = 0;
            Type = ProjectileType.Gustav;
            PreviousCollision = Entity.Null;
            LastCollision = Entity.Null;
            PiercingFactor = 0;
        }
    }
}
