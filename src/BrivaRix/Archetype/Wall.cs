/*
 * Creates wall entities: a player structure at a grid cell with a fixed 45 health and a refund
 * value, with no mesh, collider or health bar added here.
 */
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype;

public class WallArchetype : Loadable
{
    private WorldProvider wp;

    public WallArchetype(WorldProvider wp)
    {
        this.wp = wp;
    }

    public Arch.Core.Entity Create(GridPosition pos)
    {
        // Shortcut that passes a zero spawn position and a cost of 1.
        return Create(Vector3.Zero, pos, 1);
    }

    public Arch.Core.Entity Create(Vector3 spawnPos, GridPosition targetPos, int cost = 1)
    {
        var world = wp.World;
        var entity = world.Create(
            targetPos,
            new Refundable(cost),
            new PlayerStructure(),
            new Wall(),
            new Health(45),
            new Transform(targetPos)
        );

        return entity;
    }
}
