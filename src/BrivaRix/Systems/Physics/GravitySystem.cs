/*
 * Adds a constant downward pull to the Forces of every entity with Gravity on each update.
 */
using Arch.Core;
using BrivaRix.Components.Physics;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Physics;

public class GravitySystem : Updateable
{
    private WorldProvider wp;

    public GravitySystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        var acceleration = -9.81f;
        var query =
            new QueryDescription().WithAll<Gravity, Forces>();
        wp.World.Query(in query,
                       (Entity entity,
                        ref Gravity g,
                        ref Forces f) =>
                       {
                           f.Force.Y += acceleration;
                       });

        var queryPlayer =
            new QueryDescription().WithAll<Gravity,
                Forces,
                Components.Player>();
        // Player entities also match the first query, so they get both pulls: -9.81 plus -13.734,
        // giving -23.544 in total.
        wp.World.Query(in queryPlayer,
                       (Entity entity,
                        ref Gravity g,
                        ref Forces f) =>
                       {
                           f.Force.Y += acceleration * 1.4f;
                       });
    }
}
