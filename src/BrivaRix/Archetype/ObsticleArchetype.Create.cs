/*
 * Creates an obstacle entity in the ECS world holding the grid position, an untextured cube mesh,
 * a Prop, a Health of 45 and a Transform built from that grid position.
 */
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype
{
    public partial class ObsticleArchetype
    {
        public Arch.Core.Entity Create(Vector3 spawnPos, GridPosition pos)
        {
            return wp.World.Create(
                pos,
                NamedMesh.UntexturedCube,
                new Prop(),
                new Health(45),
                new Transform(pos)
            );
        }
    }
}
