/*
 * Each Update makes the icon a square as tall as the element and shifts the label 1.2 heights to
 * its right. It then sets the label text to StaticLabel when that is set, and otherwise to the
 * current BuildResources from the state manager. It clears wasEventHandled before running the base
 * update.
 */
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;

namespace BrivaRix.UI;

/// <summary>
/// An icon with a number: the player's build resources, or a fixed StaticLabel such as an item's cost.
/// </summary>
public class ResourceCount : Entity
{
    private Systems.WorldProvider _wp;
    private Image _resourceIcon;
    public Label ResourceLabel;
    /// <summary>
    /// Null shows the live resource count. Any non-null text, even an empty one, replaces it.
    /// </summary>
    public string StaticLabel;

    public ResourceCount(Systems.WorldProvider wp, Vector2 size, Anchor anchor = Anchor.Auto) : base(size, anchor, null)
    {
        _wp = wp;
        Padding = Vector2.Zero;

        // The icon starts at zero size and gets its real size in Update.
        _resourceIcon = new Image("UI/resources/resources", null, ImageDrawMode.Stretch, Anchor.TopLeft, Vector2.Zero);
        AddChild(_resourceIcon);

        ResourceLabel = new Label("", Anchor.TopLeft);
        ResourceLabel.FillColor = Color.White;
        ResourceLabel.OutlineColor = Color.Black;
        ResourceLabel.OutlineWidth = 1;
        AddChild(ResourceLabel);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        var size = CalcActualSizeInPixels(Size);
        _resourceIcon.Size = new Vector2(size.Y, size.Y);
        // A 40-pixel-tall count gives a 40 by 40 icon and puts the text 48 pixels to the right.
        ResourceLabel.Offset = new Vector2(1.2f * size.Y, 0);
        ResourceLabel.Text = StaticLabel ?? _wp.StateManager.State.BuildResources.ToString();

        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
    }
}
