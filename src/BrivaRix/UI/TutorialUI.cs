/*
 * A zero-sized container holding one enlarged label, offset 50 below the top centre. Each Update
 * refreshes the label from TutorialLevel.CurrentText. After the base update, Update sets
 * _isMouseOver to false, so this element never reports hover.
 */
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;

namespace BrivaRix.UI;

/// <summary>
/// The tutorial's current step and its open instructions, at the top of the screen.
/// </summary>
public class TutorialUI : Entity
{
    private TutorialLevel _level;
    private Label _text;

    public TutorialUI(TutorialLevel level) : base(null, Anchor.Auto, null)
    {
        _level = level;
        Anchor = Anchor.TopLeft;
        Size = Vector2.Zero;

        _text = new Label("", Anchor.TopCenter);
        _text.Offset = new Vector2(0, 50);
        _text.FillColor = Color.White;
        _text.OutlineColor = Color.Black;
        _text.OutlineWidth = 1;
        _text.Scale = 1.5f;
        AddChild(_text);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        _text.Text = _level.CurrentText;

        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
        _isMouseOver = false;
    }
}
