/*
 * Shows a locked bar at the top centre whose range and value are reset every Update from the
 * level's current state. In the build, getting-ready and after-fight phases it shows the whole
 * seconds left. During a fight it shows how many enemies are still alive out of the wave's count,
 * and at game over it is full. Alive enemies are counted by querying the ECS world on each
 * fight-phase frame.
 */
using System.Numerics;
using Arch.Core;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Systems;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Entity = GeonBit.UI.Entities.Entity;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace BrivaRix.UI;
public class PhaseProgressBar : Entity
{
    WorldProvider _wp;
    WaveLevel _level;
    ProgressBar ProgressBar;
    public PhaseProgressBar(WorldProvider wp, WaveLevel level) : base(null, Anchor.Auto, null)
    {
        _wp = wp;
        _level = level;
        Anchor = Anchor.TopLeft;
        Size = Vector2.Zero;

        // The container has zero size; the child bar holds all the drawing and is locked so the
        // user cannot drag its value.
        ProgressBar = new(0, 100, Anchor.TopCenter);
        ProgressBar.Locked = true;
        ProgressBar.Size = new Vector2(0.6f, 0.05f);
        ProgressBar.FillColor = Microsoft.Xna.Framework.Color.DarkSlateGray;
        ProgressBar.OutlineColor = Microsoft.Xna.Framework.Color.White;
        ProgressBar.ProgressFill.FillColor = Microsoft.Xna.Framework.Color.LimeGreen;

        AddChild(ProgressBar);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Microsoft.Xna.Framework.Point scrollVal)
    {
        int waitTime = _level.GettingReadyTimeInSeconds;
        int waitTimeAfter = _level.AfterFightTimeInSeconds;
        switch (_level.State)
        {
            case LevelState.Build:
                ProgressBar.Max = _level.CurrentWave.BuildTimeInSeconds;
                ProgressBar.StepsCount = (uint)_level.CurrentWave.BuildTimeInSeconds;
                // The subtraction happens in floating point before truncation: a 30 s build with
                // 12.7 s elapsed gives (int)17.3 = 17.
                ProgressBar.ChangeValue((int)(_level.CurrentWave.BuildTimeInSeconds - _level.ElapsedSinceModeStart.TotalSeconds), true);
                break;
            case LevelState.Fight:
                ProgressBar.Max = _level.CurrentWave.EnemyCount;
                ProgressBar.StepsCount = (uint)_level.CurrentWave.EnemyCount;
                var aliveEnemies = 0;
                // Counts entities that have Enemy but not Dead, so the bar empties as enemies die
                // rather than counting kills.
                var queryUIEnemy = new QueryDescription().WithAll<Enemy>().WithNone<Dead>();
                _wp.World.Query(in queryUIEnemy, (Arch.Core.Entity e, ref Enemy en) =>
                {
                    aliveEnemies++;
                });
                ProgressBar.ChangeValue(aliveEnemies, true);
                break;
            case LevelState.GettingReady:
                ProgressBar.Max = waitTime;
                ProgressBar.StepsCount = (uint)waitTime;
                // Here the elapsed time is truncated first: 10 s with 3.9 s elapsed gives 10 − 3 =
                // 7.
                ProgressBar.ChangeValue(waitTime - (int)_level.ElapsedSinceModeStart.TotalSeconds, true);
                break;
            case LevelState.AfterFightTime:
                ProgressBar.Max   = waitTimeAfter;
                ProgressBar.StepsCount = (uint)waitTimeAfter;
                ProgressBar.ChangeValue(waitTimeAfter - (int)_level.ElapsedSinceModeStart.TotalSeconds, true);
                break;
            case LevelState.GameOver:
                ProgressBar.Max = 1;
                ProgressBar.StepsCount = 1;
                ProgressBar.ChangeValue(1, true);
                break;
        }
        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
        // Mouse-over follows the child bar, since the zero-sized container cannot be hit itself.
        _isMouseOver = ProgressBar.IsMouseOver;
    }
}
