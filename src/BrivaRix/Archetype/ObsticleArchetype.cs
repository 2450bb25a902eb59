/*
 * Holds the world provider and offers a grid-position Create that forwards to the two-argument
 * Create with Vector3.Zero as its first argument.
 */
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype
{
    public partial class ObsticleArchetype : Loadable
    {
        WorldProvider wp;

        public ObsticleArchetype(WorldProvider wp)
        {
            this.wp = wp;   
        }

        /// <summary>
        /// Passes Vector3.Zero first and the grid position second.
        /// </summary>
        public Arch.Core.Entity Create(GridPosition pos)
        {
            return Create(Vector3.Zero, pos);
        }
    }
}
