/*
 * Resolves ground contact at Y = 0 for entities with Inertia, Transform and Bouncy, editing
 * position and velocity in place. The checks run in a fixed order. An entity that may fall
 * through, or that bounces forever, returns early and skips every later rule.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Physics;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Physics;

public class BounceSystem : Updateable
{
    private WorldProvider wp;

    public BounceSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        var dt = gt.GetDeltaTime();

        var query = new QueryDescription().WithAll<Inertia,
                                                           Transform,
                                                           Bouncy>();
        wp.World.Query(in query,
                       (Entity entity,
                        ref Inertia p,
                        ref Transform tf,
                        ref Bouncy b) =>
                       {
                           if (tf.Position.Y < 0 && b.AllowFallThrough)
                           {
                               return;
                           }

                           // Reflects and scales the vertical speed, e.g. Velocity.Y -4 with
                           // Bounciness 0.5 becomes 2, and puts the entity back on the ground.
                           if (tf.Position.Y < 0 && b.InifiniteBounce)
                           {
                               p.Velocity.Y = -p.Velocity.Y *
                                              b.Bounciness;
                               tf.Position.Y = 0;
                               return;
                           }

                           // Uses <= so an entity resting exactly on the ground also sticks.
                           // Resetting Y to 0 keeps the later below-ground checks from firing.
                           if (tf.Position.Y <= 0 &&
                               b.StickOnLanding)
                           {
                               p.Velocity = Microsoft.Xna.Framework
                                               .Vector3.Zero;
                               tf.Position.Y = 0;
                           }

                           if (tf.Position.Y < 0 &&
                               p.Velocity.Y < 0)
                           {
                               p.Velocity.Y = -p.Velocity.Y *
                                              b.Bounciness;
                               p.Velocity.X *= 0.5f;
                               p.Velocity.Z *= 0.5f;
                           }

                           // Only a sink deeper than 0.01 is snapped back, and it zeroes vertical
                           // speed, including a bounce set just above.
                           if (tf.Position.Y < -0.01f &&
                               !b.AllowFallThrough)
                           {
                               tf.Position.Y = 0;
                               p.Velocity.Y = 0;
                           }
                       });
    }
}
