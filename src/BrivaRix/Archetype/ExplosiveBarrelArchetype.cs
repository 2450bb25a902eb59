/*
 * Creates an explosive barrel prop at a grid cell, giving it a transform, a collider, 10 health, a
 * refund value and an alive mesh in a single World.Create call.
 */
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype
{
    public class ExplosiveBarrelArchetype : Loadable
    {
        WorldProvider _wp;
        public ExplosiveBarrelArchetype(WorldProvider wp)
        {
            _wp = wp;
        }

        /// <summary>
        /// cost defaults to 5 and is stored in Refundable. The barrel gets Forces but no Inertia or
        /// Damp component.
        /// </summary>
        public Entity CreateBarrel(GridPosition pos, int cost = 5)
        {
            return _wp.World.Create(
                pos,
                new Transform(pos),
                new Refundable(cost),
                new AliveDeadMesh() { Alive = NamedMesh.ExplosiveBarrel_Small },
                new Collider(1.0f),
                new Forces(),
                new Prop(),
                new Health(10),
                new Barrel()
            );
        }
    }
}
