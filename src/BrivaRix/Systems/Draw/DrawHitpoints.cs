/*
 * Animates and draws floating hitpoint numbers from two queries over entities that carry Hitpoint,
 * TimeAlive, TimeOfDeath and Transform. The first query skips Dead entities and writes
 * Transform.Scale, so this draw step also changes world state. The second query also includes Dead
 * entities and draws each Hitpoint value as text with the shared SpriteFont. The text rises and
 * grows as the entity's remaining lifetime runs out. Both queries skip entries whose
 * TimeAlive.Millis has reached TimeOfDeath.DeadAt.
 */
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Draw;

public class DrawHitpoints : Drawable, Loadable
{
    private Texture2D pixel;
    private WorldProvider wp;
    private Random random = new Random();

    public DrawHitpoints(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void LoadContent(ContentManager cm)
    {
        pixel = new Texture2D(wp.GraphicsDevice, 1, 1);
        pixel.SetData(new[] {Color.White});
    }

    public void Draw(GameTime gt)
    {
        var world = wp.World;

        QueryDescription hitpointQuery = new QueryDescription()
            .WithAll<Hitpoint, TimeAlive, TimeOfDeath, Transform>()
            .WithNone<Dead>();

        world.Query(hitpointQuery,
            (Entity entity, ref Hitpoint hitpoint, ref TimeAlive ta, ref TimeOfDeath ttl,
                ref Transform tf) =>
            {
                var timeLeft = ttl.DeadAt - ta.Millis;
                // The DeadAt <= 0 test also guards the division on the next step against a zero
                // divisor.
                if (timeLeft <= 0 || ttl.DeadAt <= 0)
                {
                    return;
                }

                // This is the elapsed fraction of the lifetime, kept at 0.5 or above. With DeadAt
                // 1000, Millis 200 gives 0.2, which is raised to 0.5, and Millis 800 gives 0.8.
                float percent = ta.Millis / (float) ttl.DeadAt;

                percent = MathHelper.Max(percent, 0.5f);

                tf.Scale = new Vector3(percent, percent, percent);
            }
        );

        var cam = wp.Camera;
        var sb = wp.SpriteBatch;

        QueryDescription hitpointQuery2 = new QueryDescription()
            .WithAll<Hitpoint, TimeAlive, TimeOfDeath, Transform>();

        world.Query(hitpointQuery2,
            (Entity entity, ref Hitpoint hitpoint, ref TimeAlive ta, ref TimeOfDeath ttl,
                ref Transform tf) =>
            {
                var timeLeft = ttl.DeadAt - ta.Millis;
                if (timeLeft <= 0)
                {
                    return;
                }

                // This is the remaining fraction. With DeadAt 1000 and Millis 250, percent is
                // 0.75, so the text sits 1.25 units up in -Z and is drawn at scale 0.75, reaching
                // 3 as time runs out.
                float percent = timeLeft / (float) ttl.DeadAt;

                var screenPos = cam.WorldToScreen(new Vector2(tf.Position.X, tf.Position.Z) +
                                                  new Vector2(0, -(1f - percent) * 5f));

                sb.DrawString(
                    wp.SpriteFont,
                    hitpoint.Value.ToString(),
                    screenPos,
                    hitpoint.Color,
                    0,
                    Vector2.Zero,
                    (1f - percent) * 3f,
                    SpriteEffects.None,
                    0
                );
            }
        );
    }
}
