/*
 * Tests of building, paying for, refunding and healing player structures on level 01, run in the
 * shared "Game" collection through LevelTest helpers. Each test loads the level, acts on tiles
 * with Use<T> as the player would, and counts entities through With<T>. Costs are never read from
 * settings: they follow from the resource totals asserted, with a wall at 1 and a turret at 10.
 * The last test drives the four heal and death systems by hand, frame by frame, to compare the
 * Fight and build phases.
 */
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Turrets;
using BrivaRix.Inventory;
using BrivaRix.Systems;
using BrivaRix.Systems.Hitpoints;
using Xunit;

namespace BrivaRix.Tests;

[Collection("Game")]
public class BuildTests(GameFixture game) : LevelTest(game)
{
    [Fact]
    public void WallAndTurretAreBuiltOnTheAimedTileForTheirCost()
    {
        LoadLevel01();
        var at = Open(2);
        var next = new GridPosition(at.X + 1, at.Y);
        // 11 is exactly one wall plus one turret: the recycle test shows the wall refunds 1, so
        // the turret costs 10.
        Wp.StateManager.State.BuildResources = 11;

        Use<WallInventoryAction>(at);
        Use<TurretInventoryAction>(next);

        Assert.Equal(0, Wp.StateManager.State.BuildResources);
        var wall = Assert.Single(With<Wall>(), w => w.Get<GridPosition>() == at);
        Assert.Equal(45, wall.Get<Health>().Current);
        var turret = Assert.Single(With<Turret>(), t => t.Get<GridPosition>() == next);
        Assert.Equal(Wp.StateManager.State.Stats.SimpleTurretStats().Health, turret.Get<Health>().Current);
        Assert.Single(With<TurretHead>(), h => h.Get<Parent>().ParentEntity == turret);
    }

    [Fact]
    public void NothingIsBuiltOrPaidWhenTooPoorOnAnUnbuildableTileOrOnAnOccupiedTile()
    {
        LoadLevel01();
        var state = Wp.StateManager.State;
        var at = Open(2);
        int structures = With<PlayerStructure>().Count;

        // 9 is one short of a turret's 10, and 0 cannot pay for a wall costing 1, so neither
        // resources nor the structure count may change.
        state.BuildResources = 9;
        Use<TurretInventoryAction>(at);
        state.BuildResources = 0;
        Use<WallInventoryAction>(at);
        Assert.Equal((0, structures), (state.BuildResources, With<PlayerStructure>().Count));

        // With 100 only this wall is placed (100 - 1 = 99). The loop then tries both builds on
        // water, the core, this now occupied tile and a barrel's tile, and each attempt must be
        // refused without charge.
        state.BuildResources = 100;
        Use<WallInventoryAction>(at);
        var water = Wp.FloorTiles.First(t => t.Value == FloorType.Water).Key;
        // The barrel tile is taken from buildable floor, so a refusal there can only come from the
        // barrel standing on it.
        var barrel = With<Barrel>().Select(b => b.Get<GridPosition>()).First(g => Wp.FloorTiles[g].IsBuildable());
        foreach (var tile in new[] { water, Wp.Util.Positions.Core, at, barrel })
        {
            Use<WallInventoryAction>(tile);
            Use<TurretInventoryAction>(tile);
        }
        Assert.Equal((99, structures + 1), (state.BuildResources, With<PlayerStructure>().Count));
    }

    [Fact]
    public void RecycleRemovesWhatStandsOnTheTileAndRefundsItsFullCost()
    {
        LoadLevel01();
        var state = Wp.StateManager.State;
        var at = Open(2);
        var next = new GridPosition(at.X + 1, at.Y);
        state.BuildResources = 11;
        Use<WallInventoryAction>(at);
        Use<TurretInventoryAction>(next);

        // Refunds are the full cost: the wall gives 1 (0 to 1) and the turret 10 (1 to 11).
        Use<RecycleInventoryAction>(at);
        Assert.Equal(1, state.BuildResources);
        Use<RecycleInventoryAction>(next);
        Assert.Equal(11, state.BuildResources);
        // The structures and the turret head are checked as gone only after one game frame has
        // run.
        Game.Frames(1);
        Assert.DoesNotContain(With<PlayerStructure>(), s => s.Get<GridPosition>() == at || s.Get<GridPosition>() == next);
        Assert.Empty(With<TurretHead>());

        var barrel = With<Barrel>()[0];
        Use<RecycleInventoryAction>(barrel.Get<GridPosition>());
        // A barrel refunds 5 (11 to 16), and the barrel entity itself is destroyed.
        Assert.Equal(16, state.BuildResources);
        Assert.False(barrel.IsAlive());

        // Recycling the now empty tile or the core refunds nothing, and the single core stays.
        Use<RecycleInventoryAction>(at);
        Use<RecycleInventoryAction>(Wp.Util.Positions.Core);
        Assert.Equal(16, state.BuildResources);
        Assert.Single(With<BaseCore>());
    }

    [Fact]
    public void OutsideFightStructuresThePlayerAndPropsHealOnePerFrameAndADestroyedTurretComesBack()
    {
        LoadLevel01(fight: true);
        var at = Open(2);
        Wp.Archetype.Tower.CreateTurret(at, 10);
        var turret = With<Turret>().Single();
        var wall = Wp.Archetype.Wall.Create(new GridPosition(at.X + 1, at.Y));
        var barrel = Wp.Archetype.ExplosiveBarrel.CreateBarrel(new GridPosition(at.X - 1, at.Y));
        var player = Player();
        turret.Get<Health>().DoDamage(100);
        wall.Get<Health>().DoDamage(15);
        barrel.Get<Health>().DoDamage(5);
        player.Get<Health>().DoDamage(50);
        var revive = new PlayerStructureRevive(Wp);
        var meshes = new AliveDeadMeshSwapper(Wp);
        var necromancer = new Necromancer(Wp);
        var coroner = new Coroner(Wp);
        (int, int, int, int) Frame()
        {
            meshes.Update(T(1 / 60.0));
            revive.Update(T(1 / 60.0));
            necromancer.Update(T(1 / 60.0));
            coroner.Update(T(1 / 60.0));
            return (turret.Get<Health>().Current, wall.Get<Health>().Current, barrel.Get<Health>().Current, player.Get<Health>().Current);
        }
        int HealEffects() => With<NamedMesh>().Count(e => e.Get<NamedMesh>() == NamedMesh.Heal);

        // In Fight nothing heals: the turret stays at 0 and the wall at 45 - 15 = 30, and the
        // barrel and player keep their damaged values.
        Assert.Equal((0, 30, 5, 50), Frame());
        Frame();
        Assert.Equal(NamedMesh.TurretDestroyed, turret.Get<NamedMesh>());

        // Once the build phase starts, each of the four heals by exactly 1 in a single frame, and
        // three new heal effects appear.
        Level.StartBuild();
        int effects = HealEffects();
        Assert.Equal((1, 31, 6, 51), Frame());
        Assert.Equal(effects + 3, HealEffects());
        // One frame later the turret, now at health 1, is no longer Dead, and its mesh is back to
        // the turret base.
        Frame();
        Assert.False(turret.Has<Dead>());
        Assert.Equal(NamedMesh.TurretBase, turret.Get<NamedMesh>());
    }
}
