/*
 * Moves every cloud entity that isn't marked Dead along +X at a constant rate each update, and
 * wraps it back to the left once it passes MAX_POS so the clouds keep cycling.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Archetype;
using BrivaRix.Components;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems;

public class CloudSystem : Updateable
{
    WorldProvider wp;

    const float CLOUD_SPEED = 3;
    const float MAX_POS = 500;
    const float MIN_POS = -300;

    public CloudSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        float deltaTime = gt.GetDeltaTime();
        // The step is CLOUD_SPEED scaled by the frame's delta time, so the drift rate does not
        // depend on frame rate.
        float move = deltaTime * CLOUD_SPEED;
        var query = new QueryDescription()
            .WithAll<Cloud, Transform>()
            .WithNone<Components.Hitpoints.Dead>();

        wp.World.Query(query, (Entity entity, ref Cloud a, ref Transform tf) =>
        {
            tf.Position.X += move;
            if (tf.Position.X > MAX_POS)
            {
                // Shifting by twice MAX_POS keeps any overshoot, so a cloud at X=501 lands at
                // -499.
                tf.Position.X -= MAX_POS * 2;
            }
        });
    }
}
