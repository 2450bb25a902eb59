/*
 * Shows an ammo icon followed by a number taken from Count, which other code sets. Each Update
 * resizes the icon to a square as tall as this entity, places the label just to the right of it,
 * and refreshes the text.
 */
using BrivaRix.Components;
using BrivaRix.Components.Time;
using GeonBit.UI;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.UI;

public class AmmoCount: Entity
{
    private Systems.WorldProvider _wp;
    private Texture2D _ammoSprite;
    /// <summary>
    /// Only read during Update, so a change appears on the next frame.
    /// </summary>
    public int Count { get; set; }
    public Image AmmoIcon;
    public Label AmmoLabel;

    public AmmoCount(Systems.WorldProvider wp, Vector2 size, Anchor anchor) : base(size, anchor, null)
    {
        _wp = wp;
        Padding = Vector2.Zero;

        _ammoSprite = _wp.Content.Load<Texture2D>("UI/ammo/ammo");

        AmmoIcon = new Image();
        AmmoIcon.Texture = _ammoSprite;
        AmmoIcon.Anchor = Anchor.TopLeft;
        AddChild(AmmoIcon);

        AmmoLabel = new Label("", Anchor.TopLeft);
        AmmoLabel.FillColor = Color.White;
        AmmoLabel.OutlineColor = Color.Black;
        AmmoLabel.OutlineWidth = 1;
        AddChild(AmmoLabel);
    }
    
    

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        var size = CalcActualSizeInPixels(Size);
        AmmoIcon.Size = new Vector2(size.Y, size.Y);
        // Offsets the label by 1.2 times the height: one height for the square icon plus a 0.2
        // gap.
        AmmoLabel.Offset = new Vector2(1.2f * size.Y, 0);
        AmmoLabel.Text = Count.ToString();
        
        // Clears the flag so base.Update starts with it false, whatever earlier entities set.
        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
    }
}
