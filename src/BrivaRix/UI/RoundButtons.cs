/*
 * A zero-sized top-left container whose only child is a start button that calls
 * WaveLevel.StartFight when clicked. Update shows the container only during LevelState.Build.
 * After the base update it takes its hover state from the start button.
 */
using BrivaRix.Systems;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;

namespace BrivaRix.UI;

/// <summary>
/// The button that ends the build phase early and starts the fight.
/// </summary>
public class RoundButtons : Entity
{
    private WaveLevel _level;
    private ImageButton _startButton;

    public RoundButtons(WorldProvider wp, WaveLevel level) : base(null, Anchor.Auto, null)
    {
        _level = level;
        Anchor = Anchor.TopLeft;
        Size = Vector2.Zero;
        Padding = new Vector2(13);

        _startButton = new ImageButton(wp, "startbutton", SoundEffectEnum.PlayButtonReleased);
        _startButton.Anchor = Anchor.TopRight;
        _startButton.SetImageSize(new Vector2(0.15f, 0.07f));
        _startButton.OnClick = (Entity e) => _level.StartFight();
        AddChild(_startButton);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        Visible = _level.State == LevelState.Build;

        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
        _isMouseOver = _startButton.IsMouseOver;
    }
}
