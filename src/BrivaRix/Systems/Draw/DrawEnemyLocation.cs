/*
 * Draws a 15-pixel marker at the screen edge for each living enemy whose projected position lies
 * outside the viewport minus a 20-pixel margin, and only while the current level is a WaveLevel.
 * Draw queries the world for entities with Transform, Health and Enemy and no Dead tag. It
 * projects each one's X/Z position through the camera, clamps whichever coordinate overflows, and
 * tints the marker with a two-second blue-white-blue pulse taken from total game time. LoadContent
 * must run before Draw, because it creates the one-pixel texture that each marker stretches.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Draw;

public class DrawEnemyLocation : Drawable, Loadable
{
    private Texture2D pixel;
    private WorldProvider wp;

    private int ScreenWidth => wp.GraphicsDevice.Viewport.Width;
    private int ScreenHeight => wp.GraphicsDevice.Viewport.Height;
    private int Padding => 20;

    private Random random = new Random();

    public DrawEnemyLocation(WorldProvider wp)
    {
        this.wp = wp;
    }


    public void LoadContent(ContentManager cm)
    {
        pixel = new Texture2D(wp.GraphicsDevice, 1, 1);
        pixel.SetData(new[] {Color.Red});
    }

    public void Draw(GameTime gt)
    {
        if (wp.Level is WaveLevel level)
        {
            int blinkTime = 1000;
            var sb = wp.SpriteBatch;
            var cam = wp.Camera;

            var world = wp.World;

            QueryDescription enemies = new QueryDescription()
                .WithAll<Transform, Health, Enemy>()
                .WithNone<Dead>();

            world.Query(enemies,
                (Entity entity, ref Transform tf, ref Health health, ref Enemy enemy) =>
                {
                    // Entities not yet tagged Dead can still have no health left, so this check is
                    // needed on top of the query filter.
                    if (!health.Alive())
                    {
                        //not handling dead ones
                        return;
                    }

                    // World X/Z map to the camera's 2D plane, and the small offset shifts the
                    // point before it is projected.
                    var screenPos =
                        cam.WorldToScreen(new Vector2(tf.Position.X, tf.Position.Z) + new Vector2(-0.45f, -0.4f));
                    // Markers are drawn only for off-screen enemies. Each axis is clamped on its
                    // own. With a width of 1280 and X = 1270, 1270 + 20 > 1280, so X becomes 1280
                    // - 20 - 15 = 1245 and the 15-pixel square ends 20 pixels from the right edge.
                    if ((screenPos.X - Padding < 0 || screenPos.X + Padding > ScreenWidth) ||
                        (screenPos.Y - Padding < 0 || screenPos.Y + Padding > ScreenHeight))
                    {
                        // check if screen pos is inside the screen wiht padding to the sides

                        if ((screenPos.X - Padding < 0))
                        {
                            screenPos.X = Padding;
                        }
                        else if ((screenPos.X + Padding > ScreenWidth))
                        {
                            screenPos.X = (ScreenWidth - Padding - 15);
                        }

                        if ((screenPos.Y - Padding < 0))
                        {
                            screenPos.Y = Padding;
                        }
                        else if ((screenPos.Y + Padding > ScreenHeight))
                        {
                            screenPos.Y = (ScreenHeight - Padding - 15);
                        }

                        Color curColor = Color.Green;

                        int timeInMilliseconds = (int) gt.TotalGameTime.TotalMilliseconds;
                        // The cycle is 2000 ms. At 2500 ms, 2500 % 2000 = 500, which is under
                        // 1000, so the colour is halfway from blue to white. At 3500 ms, (3500 -
                        // 1000) % 2000 = 500, so it is halfway from white back to blue.
                        if (timeInMilliseconds % (blinkTime * 2) < blinkTime)
                        {
                            float colorTime = (timeInMilliseconds % (blinkTime * 2)) / (float) blinkTime;
                            curColor = Color.Lerp(Color.Blue, Color.White, colorTime);
                        }
                        else
                        {
                            float colorTime = ((timeInMilliseconds - blinkTime) % (blinkTime * 2)) / (float) blinkTime;
                            curColor = Color.Lerp(Color.White, Color.Blue, colorTime);
                        }

                        sb.Draw(pixel, new Rectangle {X = (int) screenPos.X, Y = (int) screenPos.Y, Width = 15, Height = 15}, curColor);
                    }
                }
            );
        }
    }
}
