using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Systems;
using BrivaRix.Systems.Camera;
using BrivaRix.Systems.Hitpoints;
using Microsoft.Xna.Framework;

namespace BrivaRix.Tests;

/// <summary>
/// Level01 as Play loads it, driven through the game's own actions and systems with explicit game times.
/// </summary>
public abstract class LevelTest(GameFixture game) : GameTest(game)
{
    protected WaveLevel Level => (WaveLevel)Wp.Level;

    /// <summary>
    /// Only the elapsed time is set, and the total time stays zero.
    /// </summary>
    protected static GameTime T(double seconds) => new(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));

    /// <summary>Loads Level01; in a fight, the wave's first crab is killed so the test places its own enemies.</summary>
    protected void LoadLevel01(bool fight = false)
    {
        Wp.LoadLevel(Wp.Levels[0]);
        // Updated so that the core and other positions match the loaded level.
        Wp.Util.Positions.Update(T(0));
        if (!fight)
            return;
        Level.StartFight();
        // 3 s into the fight lets the wave create its first enemy, which is then killed and
        // removed.
        Level.Update(T(3));
        foreach (var enemy in With<Enemy>())
            enemy.Get<Health>().DoDamage(1000);
        new Coroner(Wp).Update(T(0));
    }

    protected Entity Player() => With<Player>().Single();

    protected Entity Crab(int x, int y) => Wp.Archetype.Enemy.Create(new GridPosition(x, y), EnemyArchetypeType.Crab);

    /// <summary>The first tile whose square of the given radius is free grass or sand.</summary>
    protected GridPosition Open(int radius)
    {
        // A tile under any entity with a GridPosition counts as taken.
        var taken = With<GridPosition>().Select(e => e.Get<GridPosition>()).ToHashSet();
        bool Free(int x, int y) => Wp.FloorTiles.GetValueOrDefault(new GridPosition(x, y)) is FloorType.Grass or FloorType.Sand
                                   && !taken.Contains(new GridPosition(x, y));
        // Offsets from -radius to radius: radius 2 checks a 5×5 square.
        var near = Enumerable.Range(-radius, 2 * radius + 1).ToList();
        // Ordering by X, then Y, picks the same tile for the same level state.
        return Wp.FloorTiles.Keys.OrderBy(t => t.X).ThenBy(t => t.Y)
            .First(t => near.All(dx => near.All(dy => Free(t.X + dx, t.Y + dy))));
    }

    /// <summary>Puts the mouse over a tile: the camera looks straight down on it through a tiny orthographic view.</summary>
    protected void Aim(GridPosition tile)
    {
        var camera = (TopDownCamera)Wp.Camera;
        // A 0.01-wide view puts the screen centre, where the mouse is taken to be, onto the tile.
        // -Z is the screen's up.
        camera.ProjectionMatrix = Matrix.CreateOrthographic(0.01f, 0.01f, 0.1f, 100f);
        camera.ViewMatrix = Matrix.CreateLookAt(new Vector3(tile.X, 50, tile.Y), new Vector3(tile.X, 0, tile.Y), -Vector3.UnitZ);
    }

    /// <summary>A click with a build action on a tile, as InventorySystem triggers it.</summary>
    protected void Use<TAction>(GridPosition tile) where TAction : InventoryAction
    {
        Aim(tile);
        // Recycle goes through the build toolbar as well.
        Wp.StateManager.State.BuildInventory.TriggerAction(T(0), Wp, Wp.InventoryActions.Actions[typeof(TAction).Name]);
    }
}
