/*
 * Fades the emissive glow of cooling entities. Nothing changes until the cooldown time has passed;
 * then the emission falls linearly from its initial value and reaches zero at the time of death.
 */
using Arch.Core;
using Arch.Buffer;

using Microsoft.Xna.Framework;

using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;

namespace BrivaRix.Systems;

public class TemperatureCooldownSystem : Updateable
{
    private WorldProvider wp;
    public TemperatureCooldownSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        var query = new QueryDescription().WithAll<TemperatureCooldown, MeshColor, TimeAlive, TimeOfDeath>();
        wp.World.Query(query, (Entity entity, ref TemperatureCooldown tc, ref MeshColor mc, ref TimeAlive ta, ref TimeOfDeath tod) => {
            if (tc.CooldownTimeInMs > ta.Millis)
            {
                return;
            }
            // E.g. cooldown 1000 ms, death at 3000 ms and 2000 ms alive give progress 0.5, so half
            // the initial emission.
            float progress = (float)(ta.Millis - tc.CooldownTimeInMs) / (float)(tod.DeadAt - tc.CooldownTimeInMs);
            mc.EmissiveIntensity = MathHelper.Lerp(tc.InitialEmission, 0, progress);
        });
    }
}
