/*
 * Moves entities by velocity times dt. Entities with a Collider move in FastUpdate and all others
 * in Update, matching the split in ForceSystem, so each entity is advanced once per step of its
 * own rate.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Physics;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Physics;

public class InertiaSystem : Updateable, FastUpdateable
{
    private WorldProvider wp;

    public InertiaSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        var dt = gt.GetDeltaTime();

        var query =
            new QueryDescription().WithAll<Inertia, Transform>()
                                  .WithNone<Collider>();
        wp.World.Query(in query,
                       (Entity entity,
                        ref Inertia i,
                        ref Transform t) =>
                       {
                           // The WithNone filter keeps collider entities from being moved twice.
                           t.Position += i.Velocity * dt;
                       });
    }

    public void FastUpdate(GameTime gt)
    {
        var dt = gt.GetDeltaTime();

        var query =
            new QueryDescription().WithAll<Inertia,
                Transform,
                Collider>();
        wp.World.Query(in query,
                       (Entity entity,
                        ref Inertia i,
                        ref Transform t,
                        ref Collider a) =>
                       {
                           t.Position += i.Velocity * dt;
                       });
    }
}
