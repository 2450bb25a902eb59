// Stand-in for GeonBit.UI: the entities this project uses, drawn with SpriteBatch, written from this project's callers.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GeonBit.UI.Entities;

/// <summary>
/// Entities are drawn with SpriteBatch as plain filled rectangles, tinted stretched textures or
/// single-line text, with no skin textures, and the panel's skin argument is ignored.
/// </summary>
public enum PanelSkin { None }

/// <summary>A skinless panel: a filled rectangle in FillColor, transparent unless a colour is given.</summary>
public class PanelBase : Entity
{
    public PanelBase(Vector2 size, PanelSkin skin, Anchor anchor, Vector2? offset) : base(size, anchor, offset)
    {
        FillColor = Color.Transparent;
        Padding = new Vector2(30);
    }

    protected override void DrawEntity(SpriteBatch spriteBatch, DrawPhase phase) => FillRect(spriteBatch, CalcDestRect(), FillColor, Opacity);
}

public class Panel : PanelBase
{
    public Panel(Vector2 size, PanelSkin skin, Anchor anchor, Vector2? offset = null) : base(size, skin, anchor, offset) { }
}

public class ColoredRectangle : Entity
{
    protected override void DrawEntity(SpriteBatch spriteBatch, DrawPhase phase)
    {
        var rect = CalcDestRect();
        FillRect(spriteBatch, rect, FillColor, Opacity);
        DrawOutlineRect(spriteBatch, rect);
    }
}

public enum ImageDrawMode { Stretch }

/// <summary>A texture stretched over the entity, tinted with FillColor and shrunk about its centre by Scale.</summary>
public class Image : Entity
{
    public Texture2D Texture;

    public Image() { }

    public Image(string path, Vector2? size, ImageDrawMode drawMode, Anchor anchor, Vector2? offset) : base(size, anchor, offset)
    {
        Texture = UserInterface.Active.Content.Load<Texture2D>(path);
    }

    protected override void DrawEntity(SpriteBatch spriteBatch, DrawPhase phase)
    {
        if (Texture == null)
            return;
        var rect = CalcDestRect();
        int w = (int)(rect.Width * Scale), h = (int)(rect.Height * Scale);
        spriteBatch.Draw(Texture, new Rectangle(rect.Center.X - w / 2, rect.Center.Y - h / 2, w, h), FillColor * (Opacity / 255f));
    }
}

/// <summary>One line of text in the theme font at BaseSize * Scale; a size component of 0 takes the text's size.</summary>
public class Paragraph : Entity
{
    public static float BaseSize = 1f;
    public string Text;

    protected Paragraph(string text, Anchor anchor) : base(null, anchor, null)
    {
        Text = text;
    }

    float TextScale => BaseSize * Scale;

    /// <summary>
    /// Text is measured and drawn as one unwrapped line here, whereas GeonBit.UI's Paragraph wraps
    /// words to its width by default, so long text runs past the entity in this stub.
    /// </summary>
    protected override Point ActualSize()
    {
        var fill = CalcActualSizeInPixels(Size);
        var text = Resources.Instance.Fonts[0].MeasureString(Text) * TextScale;
        return new Point(Size.X <= 0 ? (int)text.X : fill.X, Size.Y <= 0 ? (int)text.Y : fill.Y);
    }

    protected override void DrawEntity(SpriteBatch spriteBatch, DrawPhase phase)
    {
        var font = Resources.Instance.Fonts[0];
        var position = CalcDestRect().Location.ToVector2();
        if (OutlineWidth > 0)
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                    spriteBatch.DrawString(font, Text, position + new Vector2(dx, dy) * OutlineWidth, OutlineColor * (OutlineOpacity / 255f),
                        0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
        spriteBatch.DrawString(font, Text, position, FillColor * (Opacity / 255f), 0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
    }
}

public class Label : Paragraph
{
    public Label(string text = "", Anchor anchor = Anchor.Auto) : base(text, anchor) { }
}

/// <summary>A bar filled from the left in ProgressFill.FillColor to the value's share of [min, Max], in StepsCount steps.</summary>
public class ProgressBar : Entity
{
    public int Max;
    public uint StepsCount;
    public bool Locked;
    public readonly Entity ProgressFill = new();
    readonly int _min;
    int _value;

    public ProgressBar(uint min, uint max, Anchor anchor) : base(null, anchor, null)
    {
        _min = (int)min;
        Max = (int)max;
        _value = _min;
        OutlineWidth = 2;
    }

    /// <summary>
    /// The quiet argument is ignored and no value-change event exists in this stub, whereas
    /// GeonBit.UI raises OnValueChange unless quiet is true.
    /// </summary>
    public void ChangeValue(int newValue, bool quiet) => _value = Math.Max(_min, Math.Min(newValue, Max));

    protected override void DrawEntity(SpriteBatch spriteBatch, DrawPhase phase)
    {
        var rect = CalcDestRect();
        float share = Max > _min ? (float)(_value - _min) / (Max - _min) : 0;
        if (StepsCount > 0)
            share = MathF.Round(share * StepsCount) / StepsCount;
        FillRect(spriteBatch, rect, FillColor, Opacity);
        FillRect(spriteBatch, new Rectangle(rect.X, rect.Y, (int)(rect.Width * share), rect.Height), ProgressFill.FillColor, ProgressFill.Opacity);
        DrawOutlineRect(spriteBatch, rect);
    }
}
