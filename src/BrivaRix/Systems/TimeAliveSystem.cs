/*
 * Advances every TimeAlive counter by the frame's elapsed game time, which the death, vanish and
 * cooldown systems compare against their thresholds.
 */
using Arch.Core;
using Microsoft.Xna.Framework;

using BrivaRix.Components;
using BrivaRix.Components.Time;

namespace BrivaRix.Systems;

public class TimeAliveSystem : Updateable
{
    private WorldProvider wp;
    public TimeAliveSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        // Fractional milliseconds are truncated: a 16.67 ms frame adds 16.
        int millis = (int)gt.ElapsedGameTime.TotalMilliseconds;

        var query = new QueryDescription().WithAll<TimeAlive>();
        wp.World.Query(query, (Entity entity, ref TimeAlive ta) =>
        {
            ta.Millis += millis;
        });
    }
}
