/*
 * Turns accumulated Forces into velocity as acceleration over dt, then zeroes the force so the
 * next step starts empty. Entities with a Collider are integrated in FastUpdate, alongside
 * CollisionSystem and InertiaSystem's collider pass, while all others are integrated in Update.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components.Physics;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Physics;

public class ForceSystem : Updateable, FastUpdateable
{
    private WorldProvider wp;

    public ForceSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void FastUpdate(GameTime gt)
    {
        var dt = gt.GetDeltaTime();

        var query = new QueryDescription().WithAll<Forces,
                                                    Inertia,
                                                    Collider>();
        wp.World.Query(in query,
                       (Entity entity,
                        ref Forces f,
                        ref Inertia i,
                        ref Collider a) =>
                       {
                           i.Velocity += f.Force * dt;
                           // Resetting here makes forces added in one step apply exactly once.
                           f.Force = Vector3.Zero;
                       });
    }

    public void Update(GameTime gt)
    {
        var dt = gt.GetDeltaTime();

        var query =
            new QueryDescription().WithAll<Forces,
                Inertia>().WithNone<Collider>();
        wp.World.Query(in query,
                       (Entity entity,
                        ref Forces f,
                        ref Inertia i) =>
                       {
                           i.Velocity += f.Force * dt;
                           f.Force = Vector3.Zero;
                       });
    }
}
