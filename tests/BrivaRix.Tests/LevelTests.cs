/*
 * Tests the level flow on the shared game: Level01's build, ready, fight, recovery and unlock
 * cycle, game over, upgrade cards, music, torches, splashes and bobbing, tutorial keys, late
 * batches, the unlock screen, scenery and camera keyframes. LoadLevel01 loads the level and
 * updates Positions. Advance calls WaveLevel.Update directly, so phase timers move only as far as
 * each test asks. Kill zeroes health and runs the Coroner registered with the game. Some tests
 * reach private members through reflection to drive input and UI the way the game's own loop
 * would.
 */
using System.Reflection;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Inventory;
using BrivaRix.Systems;
using BrivaRix.Systems.Camera;
using BrivaRix.Systems.Hitpoints;
using BrivaRix.Systems.Weapons;
using BrivaRix.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace BrivaRix.Tests;

[Collection("Game")]
public class LevelTests(GameFixture game) : GameTest(game)
{
    WaveLevel LoadLevel01()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        Wp.Util.Positions.Update(At(0));
        return (WaveLevel)Wp.Level;
    }

    /// <summary>
    /// At(0, seconds) keeps total time at zero and sets only the elapsed part, so the level's
    /// timers move by exactly the given seconds.
    /// </summary>
    static void Advance(WaveLevel level, double seconds) => level.Update(At(0, seconds));

    /// <summary>
    /// Health is set to 0 rather than damaged, and the Coroner used is the game's registered one,
    /// not a new instance.
    /// </summary>
    void Kill(IEnumerable<Arch.Core.Entity> entities)
    {
        foreach (var e in entities)
            e.Get<Health>().Current = 0;
        Registered<Coroner>().Update(At(0));
    }

    [Fact]
    public void Level01CyclesBuildReadyFightRecoveryAndUnlock()
    {
        var level = LoadLevel01();
        var wave = level.CurrentWave;
        // The build phase starts with 30 resources.
        Assert.Equal((LevelState.Build, 30), (level.State, Wp.StateManager.State.BuildResources));
        // 44.9 s stays in Build. The next 0.1 s reaches 45 s and switches to GettingReady; 3 s
        // more starts the fight.
        Advance(level, 44.9);
        Assert.Equal(LevelState.Build, level.State);
        Advance(level, 0.1);
        Assert.Equal(LevelState.GettingReady, level.State);
        Advance(level, 3);
        Assert.Equal(LevelState.Fight, level.State);
        // On entering the fight, exactly the first batch has spawned.
        Assert.Equal(wave.Batches[0].Enemies.Count, With<Enemy>().Count);
        // One tenth of a second short of the batch cooldown, nothing more has spawned. The next
        // 0.1 s brings the count to the wave's full EnemyCount, with none left to spawn.
        Advance(level, wave.Batches[0].CooldownSeconds - 0.1);
        Assert.Equal(wave.Batches[0].Enemies.Count, With<Enemy>().Count);
        Advance(level, 0.1);
        Assert.Equal((wave.EnemyCount, 0), (With<Enemy>().Count, level.EnemiesNotYetSpawned()));

        Kill(With<Enemy>());
        Advance(level, 0.1);
        // Once every enemy is dead, the next update moves to AfterFightTime and adds wave.Reward
        // to the starting 30.
        Assert.Equal((LevelState.AfterFightTime, 30 + wave.Reward), (level.State, Wp.StateManager.State.BuildResources));
        Advance(level, 3);
        Assert.Equal(LevelState.UnlockScreen, level.State);
    }

    [Fact]
    public void TheCoreFallingEndsTheGame()
    {
        var level = LoadLevel01();
        // The core dies while the level is still in Build, and the next update ends the game.
        Kill(With<BaseCore>());
        Advance(level, 0.1);
        Assert.Equal(LevelState.GameOver, level.State);
    }

    [Fact]
    public void AnUnlockCardAddsItsActionAndAStatCardRaisesTheMaxEachTime()
    {
        LoadLevel01();
        var state = Wp.StateManager.State;
        Assert.DoesNotContain(state.AttackInventory.actions, a => a is ShotgunInventoryAction);
        Wp.StateManager.UnlockUpgrade("ShotgunInventoryUpgrade");
        var core = Assert.Single(With<BaseCore>());
        for (int i = 1; i <= 2; i++)
        {
            // Each CoreHealthUpgrade raises the core's Max by 20 once BaseCoreSystem runs: 120,
            // then 140. The shotgun stays in the attack inventory throughout.
            Wp.StateManager.UnlockUpgrade("CoreHealthUpgrade");
            Registered<BaseCoreSystem>().Update(At(0));
            Assert.Equal(100 + 20 * i, core.Get<Health>().Max);
            Assert.Contains(state.AttackInventory.actions, a => a is ShotgunInventoryAction);
        }
    }

    [Fact]
    public void CardsNeedTheirPrerequisitesAndTakenOnesReturnOnlyIfRepeatable()
    {
        // Offered unions the keys over 200 calls of UpgradeChoices, so a card offered in only some
        // calls is still seen.
        HashSet<string> Offered(List<string> unlocked) =>
            Enumerable.Range(0, 200).SelectMany(_ => Wp.Upgrades.UpgradeChoices(unlocked)).Select(u => u.Key).ToHashSet();
        var first = Offered([]);
        Assert.Contains("ShotgunInventoryUpgrade", first);
        // The rifle is not offered until the shotgun is unlocked.
        Assert.DoesNotContain("RifleInventoryUpgrade", first);
        var later = Offered(["ShotgunInventoryUpgrade", "CoreHealthUpgrade"]);
        Assert.Contains("RifleInventoryUpgrade", later);
        Assert.Contains("CoreHealthUpgrade", later);
        // The taken shotgun card is not offered again, while the taken CoreHealthUpgrade still is.
        Assert.DoesNotContain("ShotgunInventoryUpgrade", later);
    }

    [Fact]
    public void BuildAndPreparationPlayTheBuildSongAndTheFightItsOwn()
    {
        var level = LoadLevel01();
        var buildSong = Wp.Content.Load<Song>("SFX/song_build");
        // ContentManager returns its cached instance for an asset name it has already loaded, so
        // Assert.Same compares the very song objects the game loaded.
        Assert.Same(buildSong, MediaPlayer.Queue.ActiveSong);
        // 45 s ends Build, and the 3 s of GettingReady still play the build song; the fight
        // switches songs.
        Advance(level, 45);
        Assert.Same(buildSong, MediaPlayer.Queue.ActiveSong);
        Advance(level, 3);
        Assert.Same(Wp.Content.Load<Song>("SFX/song_fight"), MediaPlayer.Queue.ActiveSong);
    }

    [Fact]
    public void TorchesOnlySmokeInTheDayOfBuildAndFlameInTheNightOfFight()
    {
        var level = LoadLevel01();
        var fires = Registered<FlameSystem>();
        // Flames are counted as TemperatureCooldown entities. FlameSystem adds none during the
        // build and adds more once the fight is on.
        int flames = With<TemperatureCooldown>().Count;
        fires.Update(At(0));
        Assert.Equal(flames, With<TemperatureCooldown>().Count);
        Advance(level, 45);
        Advance(level, 3);
        Assert.Equal(LevelState.Fight, level.State);
        fires.Update(At(0));
        Assert.True(With<TemperatureCooldown>().Count > flames);
    }

    [Fact]
    public void ParticlesLandingOnWaterSplashBlueButNotOnSandAndTheBoatsBob()
    {
        LoadLevel01();
        // Land puts a small particle at the centre of the first tile of the given floor.
        Entity Land(FloorType floor)
        {
            var tile = Wp.FloorTiles.First(t => t.Value == floor).Key;
            return Wp.World.Create(NamedMesh.UntexturedCube, new ParticleEffect(),
                new Transform(new Vector3(tile.X + 0.5f, 0, tile.Y + 0.5f)) { Scale = Vector3.One * 0.2f });
        }
        var onSand = Land(FloorType.Sand);
        // Twenty particles land on water, and the assertions only ask that all of them are removed
        // and that some splash appears.
        var onWater = Enumerable.Range(0, 20).Select(_ => Land(FloorType.Water)).ToList();
        // The snapshot separates the Bouncy entities created by SplashSystem from those already in
        // the level.
        var before = With<Bouncy>().ToHashSet();
        Registered<SplashSystem>().Update(At(0));
        Assert.True(onSand.IsAlive());
        Assert.DoesNotContain(onWater, e => e.IsAlive());
        var splash = With<Bouncy>().Where(e => !before.Contains(e)).ToList();
        Assert.NotEmpty(splash);
        // Every splash piece has more blue than red.
        Assert.All(splash, e => Assert.True(e.Get<MeshColor>().Color.B > e.Get<MeshColor>().Color.R));

        var boat = With<Bobber>().First();
        var bobber = boat.Get<Bobber>();
        var bob = Registered<BobSystem>();
        // Eight updates of 0.25 s cover 2 s. Every height stays within Base to Base + Amplitude,
        // and the range spans more than half the amplitude.
        var heights = Enumerable.Range(0, 8).Select(_ => { bob.Update(At(0, 0.25)); return boat.Get<Transform>().Position.Y; }).ToList();
        Assert.All(heights, y => Assert.InRange(y, bobber.Base, bobber.Base + bobber.Amplitude));
        Assert.True(heights.Max() - heights.Min() > bobber.Amplitude / 2);
    }

    [Fact]
    public void PressingEInTheTutorialMovesOnToTheMovementStep()
    {
        Wp.LoadLevel(Wp.Levels[1]);
        var tutorial = (TutorialLevel)Wp.Level;
        const string welcome = "Welcome to the tutorial!\nPress [E] to start!";
        Assert.Equal(welcome, tutorial.CurrentText);
        // Frames run through Game.RunOneFrame, which doesn't poll SDL's events (the window is never shown),
        // so the key goes into MonoGame's keyboard state the way its SDL event loop would put it there.
        var down = new List<Keys>();
        // SetKeys is handed this list once; Press then changes the same list in place to press and
        // release keys.
        typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [down]);
        // A key is held for two frames and then released for one.
        void Press(Keys key)
        {
            down.Add(key);
            Game.Frames(2);
            down.Clear();
            Game.Frames(1);
        }

        // W is not acted on at the welcome step; E moves the tutorial to the movement text.
        Press(Keys.W);
        Assert.Equal(welcome, tutorial.CurrentText);
        Press(Keys.E);
        Assert.Equal("You can control the characters movement with the WASD keys\nPress [W] to walk up\nPress [A] to walk left\nPress [S] to walk down\nPress [D] to walk right", tutorial.CurrentText);
    }

    [Fact]
    public void ABatchDueAMinuteOrMoreIntoTheFightStillSpawns()
    {
        var level = LoadLevel01();
        var wave = level.CurrentWave;
        // Batch 1 is made due 61 s into the fight.
        wave.Batches[1].CumulativeCooldownSeconds = 61;
        Advance(level, 45);
        Advance(level, 3);
        int first = wave.Batches[0].Enemies.Count;
        // At 60.9 s only the first batch is out; 0.2 s more passes 61 s and brings in batch 1.
        Advance(level, 60.9);
        Assert.Equal(first, With<Enemy>().Count);
        Advance(level, 0.2);
        Assert.Equal(first + wave.Batches[1].Enemies.Count, With<Enemy>().Count);
    }

    [Fact]
    public void TheUnlockScreenKeepsItsDimBackgroundAfterACardIsChosen()
    {
        var level = LoadLevel01();
        var info = new AfterWaveInfo(Wp, level);
        // Children is a private field of the UI library's Entity, read through reflection.
        var children = typeof(GeonBit.UI.Entities.Entity).GetField("Children", BindingFlags.NonPublic | BindingFlags.Instance)!;
        List<GeonBit.UI.Entities.Entity> Children(GeonBit.UI.Entities.Entity e) => (List<GeonBit.UI.Entities.Entity>)children.GetValue(e)!;
        // Update calls info.Update with throwaway refs and the mouse at Point.Zero.
        void Update()
        {
            GeonBit.UI.Entities.Entity target = null!, drag = null!;
            bool handled = false;
            info.Update(ref target, ref drag, ref handled, Point.Zero);
        }

        Update();
        var background = Children(info)[0];
        // The only ImageButton inside the second child is clicked as a card choice.
        var choose = Children(Children(info)[1]).OfType<ImageButton>().Single();
        choose.OnClick(choose);
        Update();
        // After the click the same background instance stays at index 0, and the second child has
        // become an UpgradeCard.
        Assert.Same(background, Children(info)[0]);
        Assert.IsType<UpgradeCard>(Children(info)[1]);
    }

    [Fact]
    public void ThePalmTreesOfTheSceneryStandLoweredIntoTheSand()
    {
        LoadLevel01();
        var palms = With<AliveDeadMesh>().Where(e => e.Get<AliveDeadMesh>().Alive == NamedMesh.Palmtree).ToList();
        Assert.NotEmpty(palms);
        // Every palm stands at Y of -1 or lower.
        Assert.All(palms, p => Assert.True(p.Get<Transform>().Position.Y <= -1));
    }

    [Fact]
    public void ACinematicAngleEndingOnALookAtKeepsFacingItsTargetAfterwards()
    {
        var yaw = new CameraTimeline<float>();
        // A yaw keyframe from 0 to 1 ends looking at (10, 0, 0).
        yaw.Keyframes.Add(new CameraKeyframe<float> { StartTime = 0, EndTime = 1, EndLookAt = new Vector3(10, 0, 0), TrackType = CameraTrackType.Yaw });
        float facing = yaw.Evaluate(1, Vector3.Zero);
        // Evaluated from the origin at its end, the yaw is -π/2 to four decimals.
        Assert.Equal(-MathHelper.PiOver2, facing, 4);
        // After the last keyframe has ended, the yaw keeps the same value.
        Assert.Equal(facing, yaw.Evaluate(2, Vector3.Zero));
    }
}
