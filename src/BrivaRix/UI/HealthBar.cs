/*
 * Shows a heart icon and a "current / max" health label for the player. Each Update sizes the icon
 * to a square as tall as this entity and reads the Health of the ECS entity that has both Player
 * and Health components.
 */
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Time;
using GeonBit.UI;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.UI;

public class HealthBar: Entity
{
    private Systems.WorldProvider _wp;
    private Texture2D _heartSprite;
    public Image HealthIcon;
    public Label HealthLabel;

    /// <summary>
    /// Anchor.Auto places this bar in the parent's automatic flow rather than at a fixed corner.
    /// </summary>
    public HealthBar(Systems.WorldProvider wp, Vector2 size) : base(size, Anchor.Auto, null)
    {
        _wp = wp;
        Padding = Vector2.Zero;
        _heartSprite = _wp.Content.Load<Texture2D>("GeonBit.UI/themes/holdatbay/UI/heart");

        HealthIcon = new Image();
        HealthIcon.Texture = _heartSprite;
        HealthIcon.Anchor = Anchor.TopLeft;
        AddChild(HealthIcon);

        HealthLabel = new Label("", Anchor.TopLeft);
        HealthLabel.FillColor = Color.White;
        HealthLabel.OutlineColor = Color.Black;
        HealthLabel.OutlineWidth = 1;
        AddChild(HealthLabel);
    }
    
    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        var size = CalcActualSizeInPixels(Size);
        HealthIcon.Size = new Vector2(size.Y, size.Y);
        HealthLabel.Offset = new Vector2(1.2f * size.Y, 0);
        
        // The query runs on every Update. If no entity matches, the label keeps its previous text,
        // which is empty at first. If several entities match, the last one visited sets the text.
        Arch.Core.QueryDescription query = new Arch.Core.QueryDescription().WithAll<Player, Health>();
        _wp.World.Query(in query, (Arch.Core.Entity e, ref Player p, ref Health health) =>
        {
            HealthLabel.Text = $"{health.Current} / {health.Max}";
        });
        
        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
    }
}
