using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;

namespace BrivaRix.UI;

/// <summary>
/// Wrapper for a ColoredRectangle that takes up the background
/// </summary>
public class BackgroundPanel: ColoredRectangle
{
    /// <summary>
    /// Black fill with no outline. The opacity byte sets how strongly it dims what lies behind.
    /// </summary>
    public BackgroundPanel(byte opacity)
    {
        Anchor = Anchor.TopLeft;
        FillColor = Color.Black;
        OutlineColor = Color.Transparent;
        OutlineWidth = 0;
        OutlineOpacity = 0;
        Opacity = opacity;
        Size = new Vector2(-1, -1);
    }
}
