/*
 * Tests enemy behaviour on Level01 in the shared game: pathing over the Dijkstra map, splitting on
 * death, the Giorgio fuse and bomb, off-screen markers, the grid brain and limbs, attack target
 * choice, and collision pushes. Each test loads the level through LevelTest, finds open ground
 * with Open, places its own entities, and calls the systems under test directly with elapsed times
 * from T, so results don't depend on frame timing. GameTest.Dispose puts the shared game back to
 * the main menu after each test.
 */
using Arch.Core.Extensions;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Systems;
using BrivaRix.Systems.Draw;
using BrivaRix.Systems.Enemies;
using BrivaRix.Systems.Enemies.Intents.Intermediate;
using BrivaRix.Systems.Hitpoints;
using BrivaRix.Systems.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BrivaRix.Tests;

/// <summary>
/// The "Game" collection binds these tests to the single GameFixture, and xUnit doesn't run tests
/// of one collection in parallel, so they never change the shared world at the same moment.
/// </summary>
[Collection("Game")]
public class EnemyTests(GameFixture game) : LevelTest(game)
{
    [Fact]
    public void EnemiesStepDownTheDijkstraMapAroundAWallAndFromOffTheMapToItsEdge()
    {
        LoadLevel01();
        // Open(4) asks for a free 9 by 9 square of grass or sand, which covers both the start
        // three tiles east of p and the wall column two tiles east, from p.Y-2 to p.Y+2.
        var p = Open(4);
        Player().Get<Transform>().Position = p.ToVector3();
        // Positions is updated after the player moves and before DijkstraContinued is created and
        // updated.
        Wp.Util.Positions.Update(T(0));
        var dijkstra = new DijkstraContinued(Wp);
        // Every query in this test comes after two updates at zero elapsed time.
        void Refresh()
        {
            dijkstra.Update(T(0));
            dijkstra.Update(T(0));
        }
        var from = new Vector3(p.X + 3, 0, p.Y);

        Refresh();
        // With no obstacle, the best step from p.X+3 is one tile west, straight toward the player
        // on the same row.
        Assert.Equal(new Vector3(p.X + 2, 0, p.Y), dijkstra.GetBestLocation(from, TargetType.FindPlayer));
        // A five-tile wall at column p.X+2, from p.Y-2 to p.Y+2, blocks the direct step west.
        for (int y = -2; y <= 2; y++)
            Wp.Archetype.Wall.Create(new GridPosition(p.X + 2, p.Y + y));
        Refresh();
        var step = dijkstra.GetBestLocation(from, TargetType.FindPlayer);
        // The step must keep X at p.X+3 and move one row off p.Y. Either side is accepted, so only
        // the distance |Z - p.Y| = 1 is compared.
        Assert.Equal((p.X + 3f, 1f), (step.X, MathF.Abs(step.Z - p.Y)));
        // From (-5, 0, 10), west of the map, the best location toward the core is the edge tile on
        // the same row, (0, 0, 10).
        Assert.Equal(new Vector3(0, 0, 10), dijkstra.GetBestLocation(new Vector3(-5, 0, 10), TargetType.FindCore));
    }

    [Fact]
    public void ASplitterSplitsIntoFourWithHalfItsHealthTwoLevelsDeepAlsoWhenItsBurnKillsIt()
    {
        // With fight: true, the wave starts and its first enemy is killed, so only the splitters
        // placed here count.
        LoadLevel01(fight: true);
        var at = Open(3);
        Wp.Archetype.Enemy.Create(at, EnemyArchetypeType.Splitter);
        var splitters = new SplitterEnemySystem(Wp);
        var coroner = new Coroner(Wp);
        // KillAll deals 1000 damage to every splitter and runs SplitterEnemySystem before the
        // Coroner removes the dead. It then returns the Max health of whatever splitters remain.
        List<int> KillAll()
        {
            foreach (var e in With<SplitterEnemy>())
                e.Get<Health>().DoDamage(1000);
            splitters.Update(T(0));
            coroner.Update(T(0));
            return With<SplitterEnemy>().Select(e => e.Get<Health>().Max).ToList();
        }

        // Worked numbers: the one splitter becomes four with Max 10; each of those becomes four,
        // 16 with Max 5; the 16 leave nothing, so splitting stops two levels deep.
        Assert.Equal(Enumerable.Repeat(10, 4), KillAll());
        Assert.Equal(Enumerable.Repeat(5, 16), KillAll());
        Assert.Empty(KillAll());

        // A fresh splitter with 1 health and Burning(10f) goes through the whole update system
        // list, so the burn kills it, not direct damage.
        var puffer = Wp.Archetype.Enemy.Create(at, EnemyArchetypeType.Splitter);
        puffer.Get<Health>().Current = 1;
        Wp.World.Add(puffer, new Burning(10f));
        // PerformAction runs every registered update system once with 0.6 s elapsed.
        Wp.UpdateSystems.PerformAction(system => system.Update(T(0.6)));
        Assert.False(puffer.IsAlive());
        // Four children remain after the burn death, the same split as a direct kill.
        Assert.Equal(4, With<SplitterEnemy>().Count);
    }

    [Fact]
    public void AGiorgioThatReachesItsTargetArmsAndWhenItsFuseEndsBecomesABomb()
    {
        LoadLevel01(fight: true);
        var at = Open(3);
        Player().Get<Transform>().Position = at.ToVector3();
        Wp.Util.Positions.Update(T(0));
        // As in the first test, two updates at zero time come before the Giorgio is placed on the
        // player's own tile.
        Wp.DijkstraContinued.Update(T(0));
        Wp.DijkstraContinued.Update(T(0));
        var giorgio = Wp.Archetype.Enemy.Create(at, EnemyArchetypeType.GiorgoLaBomba);
        // The intents are added by hand, with the high-level intent aimed at the player.
        giorgio.Add(new HighLevelIntent { IntentType = HighLevelIntentType.Player });
        giorgio.Add(new IntermediateLevelIntent());
        var system = new GiorgioLaBombaSystem(Wp);

        // Standing on its target, it is armed after the first 0.1 s update.
        system.Update(T(0.1));
        Assert.True(giorgio.Get<GiorgioLaBombaEnemy>().Triggered);
        // The fuse has not run out after the 1 s update but has after the 2 s one, when the entity
        // is gone and exactly one Bomb exists.
        system.Update(T(1));
        Assert.True(giorgio.IsAlive());
        system.Update(T(2));
        Assert.False(giorgio.IsAlive());
        var bomb = With<Bomb>().Single();
        // The bomb carries Damage 75 and Radius 4 and sits where the Giorgio stood.
        Assert.Equal((75, 4, at.ToVector3()), (bomb.Get<Bomb>().Damage, bomb.Get<Bomb>().Radius, bomb.Get<Transform>().Position));
    }

    [Fact]
    public void EachLivingEnemyOutOfViewGetsASquareAtTheScreenEdge()
    {
        LoadLevel01(fight: true);
        // markers starts as null! and is filled by the lambda. ??= keeps the first
        // DrawEnemyLocation found among the draw systems; if none is registered, the Draw call
        // below throws.
        DrawEnemyLocation markers = null!;
        Wp.DrawSystems.PerformAction(s => markers ??= s as DrawEnemyLocation);
        var player = Player().Get<Transform>().Position;
        // Aim centres a view 0.01 units wide over the player, so the crabs 5 tiles west and 20
        // tiles east are both out of view.
        Aim(new GridPosition((int)player.X, (int)player.Z));
        Crab((int)player.X - 5, (int)player.Z);
        Crab((int)player.X + 20, (int)player.Z);

        var device = Wp.GraphicsDevice;
        // Drawing into an off-screen target the size of the back buffer lets the pixels be read
        // back with GetData.
        using var screen = new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
        device.SetRenderTarget(screen);
        device.Clear(Color.Black);
        Wp.SpriteBatch.Begin();
        markers.Draw(new GameTime(TimeSpan.FromSeconds(0.5), TimeSpan.Zero));
        Wp.SpriteBatch.End();
        device.SetRenderTarget(null);
        var pixels = new Color[screen.Width * screen.Height];
        screen.GetData(pixels);
        // 2 * 15 * 15 = 450 non-black pixels means exactly two 15 by 15 squares, one per crab, and
        // nothing else drawn.
        Assert.Equal(2 * 15 * 15, pixels.Count(c => c != Color.Black));
        // Pixel (27, 27) lies in the west crab's square at the left edge; (width - 28, 27) lies in
        // the east crab's square at the right edge.
        Assert.NotEqual(Color.Black, pixels[27 * screen.Width + 27]);
        Assert.NotEqual(Color.Black, pixels[27 * screen.Width + screen.Width - 28]);
    }

    [Fact]
    public void TheGridBrainStepsEnemiesTowardsTheCoreAndTheLimbsWalkOnlyOneStepOnTheMap()
    {
        LoadLevel01(fight: true);
        var core = Wp.Util.Positions.Core;
        var size = Wp.StateManager.State.MapDimensions;
        // Four starts six tiles from the core along each axis; the next line checks they are all
        // on the map.
        var starts = new[] { (6, 0), (-6, 0), (0, 6), (0, -6) }.Select(d => new GridPosition(core.X + d.Item1, core.Y + d.Item2)).ToList();
        Assert.All(starts, s => Assert.True(size.Contains(s)));
        // The enemies are built from bare components, not an archetype, so only Enemy,
        // GridPosition and EnemyIntent are present.
        var enemies = starts.Select(s => Wp.World.Create(new Enemy(), s, new EnemyIntent())).ToList();

        new EnemyBrain0(Wp).Update(T(0));
        // Each intended Move is one taxi step closer to the core: a start at distance 6 gets a
        // Move at distance 5.
        Assert.All(enemies, e => Assert.Equal(e.Get<GridPosition>().TaxiDistance(core) - 1, e.Get<EnemyIntent>().Move.TaxiDistance(core)));

        // edge wants to step from (0, 5) to (-1, 5), off the map; jumper wants to go six tiles at
        // once, from (3, 5) to (9, 5).
        var edge = Wp.World.Create(new Enemy { Smort = 1 }, new GridPosition(0, 5), new EnemyIntent { Move = new GridPosition(-1, 5) });
        var jumper = Wp.World.Create(new Enemy { Smort = 1 }, new GridPosition(3, 5), new EnemyIntent { Move = new GridPosition(9, 5) });
        new EnemyLimbs(Wp).Update(T(0.1));
        // The four brain-driven enemies end on their intended tiles, while edge and jumper stay
        // where they were.
        Assert.All(enemies, e => Assert.Equal(e.Get<EnemyIntent>().Move, e.Get<GridPosition>()));
        Assert.Equal((new GridPosition(0, 5), new GridPosition(3, 5)), (edge.Get<GridPosition>(), jumper.Get<GridPosition>()));
    }

    [Fact]
    public void AnEnemyAttacksAWallInRangeBeforeATurretAndATurretWhenNoWallIsLeft()
    {
        LoadLevel01(fight: true);
        var at = Open(3);
        // With the player 30 tiles away on both axes and the core more than 2 away, only the wall
        // and the turret are within range 1.5.
        Player().Get<Transform>().Position = new Vector3(at.X + 30, 0, at.Y + 30);
        Assert.True(Vector2.Distance(at.ToVector2(), Wp.Util.Positions.Core.ToVector2()) > 2);
        Wp.Archetype.Tower.CreateTurret(new GridPosition(at.X + 1, at.Y), 10);
        var wall = Wp.Archetype.Wall.Create(new GridPosition(at.X, at.Y + 1));
        var crab = Crab(at.X, at.Y);
        var hli = new HighLevelIntent();
        var ili = new IntermediateLevelIntent();

        // The wall to the north and the turret to the east are both one tile away; the first
        // attack targets the wall.
        Assert.True(crab.CommonAttack(Wp, at.ToVector3(), ref hli, ref ili, 1.5f, WeaponType.Meelee, T(0)));
        Assert.Equal(new Vector3(at.X, 0, at.Y + 1), ili.AttackIntent.TargetPosition);
        // Dead marks the wall as gone without running the Coroner. A fresh intermediate intent
        // keeps the earlier target from carrying over.
        Wp.World.Add(wall, new Dead());
        ili = new IntermediateLevelIntent();
        Assert.True(crab.CommonAttack(Wp, at.ToVector3(), ref hli, ref ili, 1.5f, WeaponType.Meelee, T(0)));
        // With the wall dead, the same call targets the turret tile.
        Assert.Equal(new Vector3(at.X + 1, 0, at.Y), ili.AttackIntent.TargetPosition);
    }

    [Fact]
    public void CollidersPushApartWhenOneIsInTheAirAndAWallStopsOnlyTheWayIntoIt()
    {
        LoadLevel01(fight: true);
        var at = Open(3);
        var low = Crab(at.X, at.Y);
        var high = Crab(at.X, at.Y);
        low.Get<Transform>().Position = new Vector3(at.X, 0, at.Y);
        // Both crabs are on one tile; the second is 1.6 up and 0.3 further along Z.
        high.Get<Transform>().Position = new Vector3(at.X, 1.6f, at.Y + 0.3f);
        new CollisionSystem(Wp).FastUpdate(T(1 / 60.0));
        // The forces point apart along Z, low toward -Z and high toward +Z, even though high is in
        // the air.
        Assert.True(low.Get<Forces>().Force.Z < 0 && high.Get<Forces>().Force.Z > 0, $"{low.Get<Forces>().Force} {high.Get<Forces>().Force}");

        Wp.World.Destroy(high);
        Wp.Archetype.Wall.Create(new GridPosition(at.X + 1, at.Y));
        // WallHealth is updated after the new wall is created and before wall collisions run.
        Wp.Util.WallHealth.Update(T(0));
        var walls = new WallCollisionSystem(Wp);
        // After puts low inside the tile west of the wall at (x + 0.4, z + 0.2), sets its
        // velocity, runs one 1/60 s wall step and returns the resulting velocity.
        Vector3 After(Vector3 velocity)
        {
            low.Get<Transform>().Position = new Vector3(at.X + 0.4f, 0, at.Y + 0.2f);
            low.Get<Inertia>().Velocity = velocity;
            walls.FastUpdate(T(1 / 60.0));
            return low.Get<Inertia>().Velocity;
        }
        // Heading east into the wall, (4, 0, 1) comes out as (2.5, 0, 2.5), within 1e-4.
        Assert.True(Vector3.Distance(new Vector3(2.5f, 0, 2.5f), After(new Vector3(4, 0, 1))) < 1e-4f);
        // Heading west, away from the wall, the velocity is left exactly as it was.
        Assert.Equal(new Vector3(-4, 0, 1), After(new Vector3(-4, 0, 1)));
    }
}
