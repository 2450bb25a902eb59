/*
 * Creates a light entity holding only a Transform at the given position and the PointLight data
 * supplied by the caller.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype;

public class PointLightArchetype : Loadable
{
    private WorldProvider wp;

    public PointLightArchetype(WorldProvider wp)
    {
        this.wp = wp;
    }

    public Entity Create(Vector3 position, PointLight data)
    {
        var world = wp.World;

        return world.Create(
            new Transform(
                position,
                Quaternion.Identity,
                Vector3.One * (data.LightRadius * 2 + 2) // giant box :]
            ),
            data
        );
    }
}
