/*
 * Draws a translucent gray block over the bottom part of its area, with a height in proportion to
 * the cooldown time still left. Nothing is drawn when no cooldown is attached or when the cooldown
 * is ready.
 */
using BrivaRix.Components.Time;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.UI;

public class CooldownOverlay: Entity
{
    public int BorderWidth;
    public Cooldown? Cooldown;

    public CooldownOverlay(Vector2 Size, Anchor Anchor = Anchor.Center, Cooldown? Cooldown = null)
    {
        this.Anchor = Anchor;
        FillColor = new Color(128, 128, 128, 128);
        this.Size = Size;
        this.Cooldown = Cooldown;
    }

    protected override void DrawEntity(SpriteBatch spriteBatch, DrawPhase phase)
    {
        if (Cooldown == null)
        {
            return;
        }
        
        if (!Cooldown.Value.Ready())
        {
            var dest = CalcDestRect();

            // Fraction of the cooldown still to run. For example, if a quarter remains, a
            // 100-pixel-tall area gets a 25-pixel overlay that starts 75 pixels down.
            float pctInCooldown = Cooldown.Value.TimeRemaining / Cooldown.Value.TimeTotal;

            int overlayHeight = (int) (dest.Height * pctInCooldown);
            
            int top = dest.Height - overlayHeight;

            Rectangle rect = new Rectangle(dest.X, dest.Y + top, dest.Width, overlayHeight);

            // Tints the shared white texture with FillColor, which gives 50% gray at half alpha.
            spriteBatch.Draw(GeonBit.UI.Resources.Instance.WhiteTexture, rect, FillColor);
        }
    }
}
