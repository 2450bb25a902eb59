/*
 * Draws every entity that has a Line and a MeshColor as a screen-space bar through the shared
 * sprite batch. LoadContent must run first, since it creates the 1×1 white texture that is
 * stretched and rotated over each segment.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Draw;
public class DrawLine : Drawable, Loadable
{
    private Texture2D pixel;
    private readonly WorldProvider wp;

    public DrawLine(WorldProvider wp) { this.wp = wp; }

    public void LoadContent(ContentManager cm)
    {
        // White keeps the sprite tint equal to the line's MeshColor.
        pixel = new Texture2D(wp.GraphicsDevice, 1, 1);
        pixel.SetData(new[] { Color.White });
    }

    public void Draw(GameTime gt) {
        var cam = wp.Camera;
        var sb = wp.SpriteBatch;
        var query = new QueryDescription().WithAll<Line, MeshColor>();
        wp.World.Query(in query,
            (Entity entity, ref Line line, ref MeshColor color) =>
        {
            // Convert world-space start and end to screen-space
            Vector2 screenStart = cam.WorldToScreen(line.Start);
            Vector2 screenEnd = cam.WorldToScreen(line.End);

            float length = (screenStart - screenEnd).Length();
            // Points from end to start, normalised by the screen-space length.
            Vector2 direction = (screenStart - screenEnd) / length;

            // Compute center point between the screen-space start and end
            Vector2 centerLine = (screenStart + screenEnd) * 0.5f;

            // Calculate the rotation angle in screen space
            float rotation = -(float)Math.Atan2(direction.X, direction.Y);

            // With the origin at the pixel's centre, scaling X by Thickness and Y by length
            // stretches it along the segment, centred on the midpoint.
            sb.Draw(pixel, centerLine, null, color.Color, rotation,
                    0.5f * Vector2.One, new Vector2(line.Thickness, length),
                    SpriteEffects.None, 0);
        });
    }
}
