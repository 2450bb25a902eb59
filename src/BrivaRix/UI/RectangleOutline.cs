/*
 * Draws a rectangle filled with FillColor and a border BorderWidth pixels thick in OutlineColor.
 * The border is drawn outside the rectangle's bounds. After each base update it sets mouse-over by
 * hit-testing its own area.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GeonBit.UI;
using GeonBit.UI.Entities;

namespace BrivaRix.UI;

public class RectangleOutline : Entity
{
    public int BorderWidth
    {
        get;
        set;
    }
    public RectangleOutline(Vector2 Size ,Anchor Anchor, Vector2 Offset) : base(null, Anchor.Auto, null)
    {
        this.Anchor = Anchor;
        this.Offset = Offset;
        this.Size = Size;
    }

    protected override void DrawEntity(SpriteBatch spriteBatch, DrawPhase phase)
        { // get drawing position / size
        Rectangle destRect = CalcDestRect();

        // calculate real entity size in pixels
        var size = CalcActualSizeInPixels(Size);
        // Width and height are replaced with the pixel size derived from Size, while the position
        // from CalcDestRect is kept.
        destRect.Width = size.X;
        destRect.Height = size.Y;

        spriteBatch.Draw(Resources.Instance.WhiteTexture, destRect, FillColor);

        DrawOutline(spriteBatch, destRect);
    }

    /// <summary>
    /// Each strip lies just outside the rectangle. Top and bottom extend BorderWidth past both
    /// sides so the corners are covered. For a 200x80 rect at (100,50) with width 3, the top strip
    /// is 206x3 at (97,47), the bottom strip starts at y 130, and the side strips are 86 px tall. A
    /// width of 0 draws empty strips.
    /// </summary>
    private void DrawOutline(SpriteBatch spriteBatch, Rectangle rect)
    {
        // Draw top
        spriteBatch.Draw(Resources.Instance.WhiteTexture, new Rectangle(rect.X - BorderWidth, rect.Y - BorderWidth, rect.Width + 2 * BorderWidth, BorderWidth), OutlineColor);

        // Draw left
        spriteBatch.Draw(Resources.Instance.WhiteTexture, new Rectangle(rect.X - BorderWidth, rect.Y - BorderWidth, BorderWidth, rect.Height + 2 * BorderWidth), OutlineColor);

        // Draw Bottom
        spriteBatch.Draw(Resources.Instance.WhiteTexture, new Rectangle(rect.X - BorderWidth, rect.Y + rect.Height, rect.Width + 2 * BorderWidth, BorderWidth), OutlineColor);

        // Draw Right
        spriteBatch.Draw(Resources.Instance.WhiteTexture, new Rectangle(rect.X + rect.Width, rect.Y - BorderWidth, BorderWidth, rect.Height + 2 * BorderWidth), OutlineColor);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);

        var mousePos = GetMousePos(null);
        // Mouse-over is set after the base update from a direct hit test of the current mouse
        // position.
        _isMouseOver = IsTouching(mousePos);
    }
}
