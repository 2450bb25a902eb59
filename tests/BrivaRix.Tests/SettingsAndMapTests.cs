/*
 * Checks how settings turn into inventories, Level01's map layout, the FPS camera's mouse turning,
 * how each tower reads its own settings section, and parsing of a level file with Windows line
 * ends. StateFromDefaults loads Level01, rebuilds Stats from appsettings.Defaults.json in the
 * fixture folder with in-memory overrides on top, then rebuilds the inventories. Each test
 * therefore sees the defaults plus only its own overrides, whatever the user's appsettings.json
 * holds.
 */
using System.Reflection;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Turrets;
using BrivaRix.Inventory;
using BrivaRix.Systems;
using BrivaRix.Systems.Camera;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrivaRix.Tests;

[Collection("Game")]
public class SettingsAndMapTests(GameFixture game) : GameTest(game)
{
    Systems.State StateFromDefaults(params (string, string?)[] overrides)
    {
        Wp.LoadLevel(Wp.Levels[0]);
        // The in-memory collection is added after the JSON file, so its keys win, since later
        // configuration sources take precedence. Keys use ':' section paths.
        Wp.StateManager.State.Stats = new Stats(new ConfigurationBuilder()
            .SetBasePath(Game.Folder)
            .AddJsonFile("appsettings.Defaults.json", optional: false, reloadOnChange: false)
            .AddInMemoryCollection(overrides.Select(o => new KeyValuePair<string, string?>(o.Item1, o.Item2)))
            .Build());
        // BuildInventory runs after Stats is replaced, so the inventories are built from the new
        // settings.
        Wp.StateManager.BuildInventory();
        return Wp.StateManager.State;
    }

    [Fact]
    public void TheDefaultsStartWithTheRevolverAndWithWallAndRecycle()
    {
        var state = StateFromDefaults();
        // The attack inventory holds only the revolver (ShotInventoryAction); the build inventory
        // holds Wall, then Recycle, in that order.
        Assert.IsType<ShotInventoryAction>(Assert.Single(state.AttackInventory.actions));
        Assert.Collection(state.BuildInventory.actions, a => Assert.IsType<WallInventoryAction>(a), a => Assert.IsType<RecycleInventoryAction>(a));
    }

    [Fact]
    public void AllInventoryActionsAvailableOffersEveryAction()
    {
        var state = StateFromDefaults(("Debug:AllInventoryActionsAvailable", "true"));
        Assert.All(Wp.InventoryActions.Actions.Values, a => Assert.True(a.Available, a.Name()));
        // With every action available, the two inventories together hold as many actions as are
        // defined.
        Assert.Equal(Wp.InventoryActions.Actions.Count, state.AttackInventory.actions.Count + state.BuildInventory.actions.Count);
    }

    [Fact]
    public void Map1HasKnownTilesAndOneCoreAndOneSpawnWhereCoreAndPlayerStand()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        var size = Wp.StateManager.State.MapDimensions;
        // Every tile of the width * height map is present.
        Assert.Equal(size.Width * size.Height, Wp.FloorTiles.Count);
        var core = Assert.Single(Wp.FloorTiles, t => t.Value == FloorType.Core).Key;
        var spawn = Assert.Single(Wp.FloorTiles, t => t.Value == FloorType.PlayerSpawn).Key;
        // The core entity stands on the single Core tile, and the player on the single PlayerSpawn
        // tile.
        Assert.Equal(core, new GridPosition(Assert.Single(With<BaseCore>()).Get<Transform>().Position));
        Assert.Equal(spawn, new GridPosition(Assert.Single(With<Player>()).Get<Transform>().Position));
        Assert.Throws<Exception>(() => new FloorTile(1, 2, 3));
    }

    [Fact]
    public void InFpsModeTheCameraTurnsWithTheMouseBeforeItIsCentredAgain()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        // The camera follows Entity.Null and is added to the update systems. The finally block
        // turns FPS mode off and removes the camera through the private systems list, so later
        // tests get the shared game back unchanged.
        var camera = new FPSCamera(Wp, () => Entity.Null);
        Wp.UpdateSystems.Add(camera);
        Wp.Config["Debug:FPS"] = "true";
        try
        {
            Point centre = Wp.GraphicsDevice.Viewport.Bounds.Center;
            Game.Frames(1);
            Vector3 before = Matrix.Invert(camera.ViewMatrix).Forward;
            // The mouse is moved 300 px right of the centre.
            Mouse.SetPosition(centre.X + 300, centre.Y);
            Game.Frames(1);
            Vector3 after = Matrix.Invert(camera.ViewMatrix).Forward;
            // A right turn gives a cross product with negative Y: for example, forward (0, 0, -1)
            // turned to (1, 0, 0) gives Y = -1.
            Assert.True(Vector3.Cross(before, after).Y < -0.1f, $"{before} -> {after}");
            // In the same frame, the mouse has been put back at the centre.
            Assert.Equal(centre, Mouse.GetState().Position);
        }
        finally
        {
            Wp.Config["Debug:FPS"] = "false";
            ((List<Updateable>)typeof(SystemTimeMeasure<Updateable>).GetField("systems", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Wp.UpdateSystems)!).Remove(camera);
        }
    }

    [Fact]
    public void EachTowerKindReadsItsOwnSection()
    {
        // The section names end in TowerAction while the classes end in InventoryAction. A
        // BuildCost of 7 in FlameTowerAction shows as the flame action's label, and Available in
        // TeneTowerAction adds TeneTurretInventoryAction.
        var state = StateFromDefaults(("InventoryActions:FlameTowerAction:BuildCost", "7"), ("InventoryActions:TeneTowerAction:Available", "true"));
        Assert.Equal("7", ((InventoryLabel)Wp.InventoryActions.Actions[nameof(FlameTowerInventoryAction)]).Label);
        Assert.Contains(state.BuildInventory.actions, a => a is TeneTurretInventoryAction);
        // The plain TurretInventoryAction is not in the build inventory.
        Assert.DoesNotContain(state.BuildInventory.actions, a => a.GetType() == typeof(TurretInventoryAction));
    }

    [Fact]
    public void ALevelFileWithWindowsLineEndsLoads()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        // The world is cleared first, so only the parsed entities are counted.
        LevelParser.ClearWorld(Wp);
        // Row 0 "w." puts a wall at (0, 0) and row 1 ".t" a turret at (1, 1); each \r must not
        // become a tile or shift a column.
        LevelParser.ParseAndSpawnIntoWorld("w.\r\n.t\r\n", 0, Wp);
        Assert.Equal(new GridPosition(0, 0), Assert.Single(With<Wall>()).Get<GridPosition>());
        Assert.Equal(new GridPosition(1, 1), Assert.Single(With<Turret>()).Get<GridPosition>());
    }
}
