/*
 * Component data for an arc from a source entity to a list of hit entities, dealing repeated
 * damage on an interval.
 */
using Arch.Core;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components
{
    public struct ElectricArc
    {
        public List<Entity> HitEntities;
        public Entity SourceEntity;
        public int Damage;

        public TimeSpan LastDamageTime;
        public float DamageIntervalSeconds;

        /// <summary>
        /// Defaults to 5 damage every 0.35 seconds with LastDamageTime at zero. The list is held by
        /// reference, so later changes to the caller's list show here.
        /// </summary>
        public ElectricArc(Entity sourceEntity, List<Entity> hitEntities)
        {
            HitEntities = hitEntities;
            SourceEntity = sourceEntity;
            Damage = 5;
            LastDamageTime = TimeSpan.Zero;
            DamageIntervalSeconds = 0.35f;
        }
    }
}
