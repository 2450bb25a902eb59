/*
 * Moves entities with Transform and Bobber up and down on a sine wave driven by one shared clock,
 * with each Bobber's TimeOffset shifting its phase.
 */
namespace BrivaRix.Systems;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components;

public class BobSystem : Updateable
{
    private readonly WorldProvider wp;
    private float time;
    private const float TWO_PI = 6.28318530717958647693f;
    public BobSystem(WorldProvider wp)
    {
        this.wp = wp;
        this.time = 0;
    }

    public void Update(Microsoft.Xna.Framework.GameTime gameTime)
    {
        time += gameTime.GetDeltaTime();
        var qd = new Arch.Core.QueryDescription().WithAll<Transform, Bobber>();
        wp.World.Query(qd, (Arch.Core.Entity e, ref Transform tf, ref Bobber b) =>
        {
            // Y is set outright on each update and ranges from Base to Base+Amplitude; Frequency
            // counts full cycles per unit of accumulated time.
            tf.Position.Y = b.Base + b.Amplitude * (0.5f + 0.5f * System.MathF.Sin((time + b.TimeOffset)*b.Frequency*TWO_PI));
        });
    }

}
