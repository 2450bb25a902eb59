/*
 * Adjusts PointLight values for living entities in three passes each update. The passes fade
 * lights in over their first FadeInTime, fade them out over the last FadeOutTime before DeadAt,
 * and blink intensity as a triangle wave. They run in that order, so an entity matched by more
 * than one pass keeps the intensity written by the later one.
 */
using Arch.Core;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Drawing;

public class PointLightFadeSystem : Updateable
{
    private WorldProvider wp;

    public PointLightFadeSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        QueryDescription fadeInLights = new QueryDescription()
            .WithAll<PointLight, LightFadeIn, TimeAlive>()
            .WithNone<Dead>();

        wp.World.Query(fadeInLights, (Entity en, ref PointLight pl, ref LightFadeIn fade, ref TimeAlive time) =>
        {
            // Once Millis passes FadeInTime this block stops running, so the values stay at the
            // last ones written rather than being set to the final target.
            if (fade.FadeInTime >= time.Millis)
            {
                var t = (time.Millis / fade.FadeInTime);
                if (fade.AffectIntensity)
                {
                    pl.LightIntensity = MathHelper.Lerp(0, fade.Intensity, t);
                }

                if (fade.AffectRadius)
                {
                    pl.LightRadius = MathHelper.Lerp(0, fade.Radius, t);
                }
            }
        });

        QueryDescription fadeOutLights = new QueryDescription()
            .WithAll<PointLight, LightFadeOut, TimeAlive, TimeOfDeath>()
            .WithNone<Dead>();

        wp.World.Query(fadeOutLights,
            (Entity en, ref PointLight pl, ref LightFadeOut fade, ref TimeAlive time, ref TimeOfDeath tod) =>
            {
                // timeLeft shrinks toward zero, so t rises from 0 toward 1 and the light moves
                // from its full value toward 0.
                var timeLeft = tod.DeadAt - time.Millis;

                if (timeLeft <= fade.FadeOutTime)
                {
                    var t = (1 - (timeLeft) / fade.FadeOutTime);
                    if (fade.AffectIntensity)
                    {
                        pl.LightIntensity = MathHelper.Lerp(fade.Intensity, 0, t);
                    }

                    if (fade.AffectRadius)
                    {
                        pl.LightRadius = MathHelper.Lerp(fade.Radius, 0, t);
                    }
                }
            });

        QueryDescription blinkLights = new QueryDescription()
            .WithAll<PointLight, LightBlink, TimeAlive>()
            .WithNone<Dead>();

        wp.World.Query(blinkLights, (Entity en, ref PointLight pl, ref LightBlink blink, ref TimeAlive time) =>
        {
            // This doubles the position within the interval, giving a range of 0 to
            // 2·IntervalInMs, so each interval runs min→max→min. With an interval of 1000, Millis
            // 1300 gives 600, which is 0.6 from min to max. Millis 1700 gives 1400, which is 0.4
            // from max back to min.
            var whereInTheCycle = (time.Millis % blink.IntervalInMs) * 2;

            if (whereInTheCycle < blink.IntervalInMs)
            {
                pl.LightIntensity = MathHelper.Lerp(
                    blink.MinIntensity,
                    blink.MaxIntensity,
                    (float) (whereInTheCycle) / blink.IntervalInMs
                );
            }
            else
            {
                pl.LightIntensity = MathHelper.Lerp(
                    blink.MaxIntensity,
                    blink.MinIntensity,
                    (float) (whereInTheCycle - blink.IntervalInMs) / blink.IntervalInMs
                );
            }
        });
    }
}
