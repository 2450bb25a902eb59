/*
 * Builds the player entity in the shared world with physics, health and marker components, then
 * hangs a health bar on it.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype;

public class PlayerArchetype : Loadable
{
    private WorldProvider wp;

    public PlayerArchetype(WorldProvider wp)
    {
        this.wp = wp;
    }

    public Entity Create(GridPosition pos, Components.Hitpoints.Health health = default)
    {
        // A default Health has Max 0, so a caller that passes no health gets the maximum from the
        // Player:Health config value; any nonzero Max is kept as given.
        if (health.Max == 0)
            health = new Components.Hitpoints.Health(wp.Config.GetValue<int>("Player:Health"));

        var world = wp.World;
        var e = world.Create(
            NamedMesh.Player,
            new AliveDeadMesh() { Alive = NamedMesh.Player },
            new Transform(pos),
            health,
            new Collider(1f),
            new Components.Info.PositionIndicator(),
            new Player(),
            new Forces(),
            new Inertia(),
            new Gravity()
        );

        // The health bar is created after the entity, since it takes the entity as its argument,
        // and floats 3 units above it.
        wp.Archetype.HealthBar.Create(e, new Vector3(0, 3, 0));

        return e;
    }
}
