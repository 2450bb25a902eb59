/*
 * Shrinks each vanishing entity linearly from its starting scale toward zero as it nears its time
 * of death; entities marked Dead are skipped.
 */
using Arch.Core;

using Microsoft.Xna.Framework;

using BrivaRix.Components;
using BrivaRix.Components.Time;
using BrivaRix.Components.Hitpoints;

namespace BrivaRix.Systems;

public class VanishSystem : Updateable
{
    private WorldProvider wp;
    public VanishSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {

        var query = new QueryDescription().WithAll<Vanish, TimeAlive, TimeOfDeath, Transform>().WithNone<Dead>();
        wp.World.Query(query, (Entity entity, ref Vanish v, ref TimeAlive ta, ref TimeOfDeath ttl, ref Transform tf) =>
        {
            int timeRemaining = ttl.DeadAt - ta.Millis;
            // A zero death time would divide by zero, so such entities keep their scale.
            if (ttl.DeadAt == 0)
            {
                return;
            }
            // E.g. DeadAt 500 and 400 ms alive leave 100/500, a scale of 0.2 times the initial
            // one.
            float scale = (float)timeRemaining / ttl.DeadAt;
            tf.Scale = v.InitialScale * scale;
        });
    }
}
