/*
 * Builds a debug panel with labels for update rate, frame rate and entity count, anchored to the
 * top right. Update sets it hidden on every frame and clears its hover state after the base
 * update. The label texts shown here are only their starting values.
 */
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static System.Globalization.CultureInfo;

namespace BrivaRix.UI;

public class DebugInfo : Entity
{
    private Systems.WorldProvider _wp;
    public Panel Panel { get; set; }
    public Label Header { get; set; }
    public Label AverageUPS;
    public Label AverageFPS;
    public Label EcsCount;
    
    public int PanelHeight { get; set; }
    public int PanelWidth { get; set; }

    public DebugInfo(Systems.WorldProvider wp) : base()
    {
        _wp = wp;
        
        // Quarter of the display height and eighth of its width, in pixels. These are the same
        // fractions as the panel's relative size below, but taken from the display mode rather
        // than from the parent.
        PanelHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height / 4;
        PanelWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / 8;
        Anchor = Anchor.Center;
        
        Size = System.Numerics.Vector2.Zero;
        Panel = new Panel(new System.Numerics.Vector2(0.125f, 0.25f), skin: PanelSkin.None, anchor: Anchor.TopRight,
            offset: new System.Numerics.Vector2(0, 0));
        Header = new Label("DEBUG:");
        Panel.AddChild(Header);
        AverageUPS = new Label("UPS: 0");
        Panel.AddChild(AverageUPS);
        AverageFPS = new Label("FPS: 0");
        Panel.AddChild(AverageFPS);
        EcsCount = new Label("ECS: 0");
        Panel.AddChild(EcsCount);
        AddChild(Panel);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled,
        Point scrollVal)
    {
        // Set before base.Update on every frame, so this entity is hidden whatever other code sets
        // Visible to.
        Visible = false;
        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
        // Reset after base.Update so that this entity does not keep a hover state the base update
        // may have set.
        _isMouseOver = false;
    }
}
