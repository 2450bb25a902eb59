/*
 * Creates the cursor marker at a grid position as a white cube scaled to 0.8 that casts no shadow
 * and is tagged both as a position indicator and as the cursor. The entity is returned so the
 * caller can move or remove it.
 */
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Info;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype
{
    public class CursorArchetype : Loadable
    {
        WorldProvider wp;

        public CursorArchetype(WorldProvider wp)
        {
            this.wp = wp;
        }

        public Entity Create(GridPosition pos)
        {
            return wp.World.Create(
                NamedMesh.UntexturedCube,
                new Transform(pos)
                {
                    Scale = Vector3.One * 0.8f
                },
                new MeshColor(Color.White),
                new DoNotCastShadow(),
                new PositionIndicator(),
                new Cursor()
            );
        }
    }
}
