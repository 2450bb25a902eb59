/*
 * The countdown is visible only while the level is GettingReady. Each Update sets the big centred
 * label to the seconds left, rounded up. The text is refreshed even while hidden.
 */
using BrivaRix.Systems;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;

namespace BrivaRix.UI;

/// <summary>
/// A big 3-2-1 in the middle of the screen while the level gets ready for the fight.
/// </summary>
public class WaveStartCountdown : Entity
{
    private WaveLevel _level;
    private Label _countdown;

    public WaveStartCountdown(WorldProvider wp, WaveLevel level) : base(null, Anchor.Auto, null)
    {
        _level = level;
        Anchor = Anchor.TopLeft;
        Size = Vector2.Zero;

        _countdown = new Label("", Anchor.Center);
        _countdown.FillColor = Color.White;
        _countdown.OutlineColor = Color.Black;
        _countdown.OutlineWidth = 2;
        _countdown.Scale = 5f;
        AddChild(_countdown);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        Visible = _level.State == LevelState.GettingReady;
        // With GettingReadyTimeInSeconds 3 and 0.4 s elapsed, 2.6 s remain and show as 3. Anything
        // above 1 and up to 2 seconds shows 2.
        _countdown.Text = Math.Ceiling(_level.GettingReadyTimeInSeconds - _level.ElapsedSinceModeStart.TotalSeconds).ToString();

        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
        // Set after base.Update, so the full-screen countdown never reports hover.
        _isMouseOver = false;
    }
}
