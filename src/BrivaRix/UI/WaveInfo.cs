/*
 * Update does nothing once the level is Done. Otherwise it writes the wave number with the phase
 * name and counts the enemies left: those not yet spawned plus Enemy entities without Dead. The
 * progress bar and both labels hang from a zero-sized top-left container, with the labels 70 and
 * 110 below the top centre. Hover is taken from the progress bar.
 */
using Arch.Core;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Systems;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Entity = GeonBit.UI.Entities.Entity;

namespace BrivaRix.UI;

/// <summary>
/// The wave number, the phase and the enemies left, under the phase progress bar.
/// </summary>
public class WaveInfo : Entity
{
    private WorldProvider _wp;
    private WaveLevel _level;
    private PhaseProgressBar _progressBar;
    private Label _waveLabel;
    private Label _enemiesLabel;

    public WaveInfo(WorldProvider wp, WaveLevel level) : base(null, Anchor.Auto, null)
    {
        _wp = wp;
        _level = level;
        Anchor = Anchor.TopLeft;
        Size = Vector2.Zero;

        _progressBar = new PhaseProgressBar(wp, level);
        AddChild(_progressBar);

        _waveLabel = new Label("", Anchor.TopCenter);
        _waveLabel.Offset = new Vector2(0, 70);
        _waveLabel.FillColor = Color.White;
        _waveLabel.OutlineColor = Color.Black;
        _waveLabel.OutlineWidth = 1;
        _waveLabel.Scale = 1.2f;
        AddChild(_waveLabel);

        _enemiesLabel = new Label("", Anchor.TopCenter);
        _enemiesLabel.Offset = new Vector2(0, 110);
        _enemiesLabel.FillColor = Color.White;
        _enemiesLabel.OutlineColor = Color.Black;
        _enemiesLabel.OutlineWidth = 1;
        AddChild(_enemiesLabel);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        // Returning early also skips base.Update, so once the level is done the labels and bar
        // keep their last state and stop updating.
        if (_level.Done)
        {
            return;
        }

        _waveLabel.Text = $"Wave {_level.CurrentWaveNumber} - {State.LevelStateName(_level.State)}";
        var alive = _wp.World.CountEntities(new QueryDescription().WithAll<Enemy>().WithNone<Dead>());
        // For example, 3 enemies not yet spawned and 5 alive show "Enemies left: 8". An enemy
        // counts as gone as soon as it carries Dead.
        _enemiesLabel.Text = $"Enemies left: {_level.EnemiesNotYetSpawned() + alive}";

        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
        _isMouseOver = _progressBar.IsMouseOver;
    }
}
