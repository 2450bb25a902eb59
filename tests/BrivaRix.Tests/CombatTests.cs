/*
 * Tests of combat on level 01. They cover the revolver's fire and reload timing, shots wounding
 * and killing crabs, turret lead and firing rate, explosion falloff and chained barrel blasts,
 * burning, camera shake and debris. Further tests cover toolbar contents, a UI outline's size and
 * the release of sound instances. Most tests load the level and then step a single system with
 * fixed times from T, so each asserted count can be traced from the cooldowns, radii and health
 * values set up in that test.
 */
using System.Reflection;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Turrets;
using BrivaRix.Components.Weapons;
using BrivaRix.Inventory;
using BrivaRix.Systems;
using BrivaRix.Systems.Turrets;
using BrivaRix.Systems.Weapons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace BrivaRix.Tests;

[Collection("Game")]
public class CombatTests(GameFixture game) : LevelTest(game)
{
    [Fact]
    public void RevolverFiresOncePerCooldownReloadsAnEmptyOrRequestedMagazineAndIsFullOutsideFight()
    {
        LoadLevel01(fight: true);
        var inventory = Wp.StateManager.State.AttackInventory;
        var revolver = Assert.IsType<ShotInventoryAction>(inventory.ActiveAction());
        var player = Player().Get<Transform>().Position;
        Aim(new GridPosition((int)player.X + 5, (int)player.Z));
        void Fire() => inventory.TriggerAction(T(0), Wp);
        int Shots() => With<Projectile>().Count;

        // Two trigger calls at the same instant fire once, because the second one falls inside the
        // 0.3 s cooldown.
        Fire();
        Fire();
        Assert.Equal((1, 5), (Shots(), revolver.ShotsRemaining)); // ShotAction: cooldown 0.3 s, magazine 6, reload 1.5 s
        Assert.Contains(With<Sound>(), e => e.Get<Sound>().SoundEffect == revolver.TriggerSound);
        // Each 0.31 s step clears the cooldown, so five more shots empty the six-round magazine at
        // 6 shots in all.
        for (int i = 0; i < 5; i++)
        {
            inventory.Update(T(0.31));
            Fire();
        }
        // At 1.4 s into the 1.5 s reload the gun cannot fire. Another 0.11 s ends the reload and
        // 0.31 s clears the cooldown, so the seventh shot leaves 5 rounds.
        inventory.Update(T(1.4));
        Fire();
        Assert.Equal(6, Shots()); // still reloading the emptied magazine
        inventory.Update(T(0.11));
        inventory.Update(T(0.31));
        Fire();
        Assert.Equal((7, 5), (Shots(), revolver.ShotsRemaining));

        inventory.Update(T(0.31));
        inventory.TriggerAction(T(0), Wp, revolver, shortcut: true); // R reloads a partly used magazine
        Fire();
        Assert.Equal(7, Shots());
        // The requested reload blocks firing until, 1.51 s later, the magazine is back to 6.
        inventory.Update(T(1.51));
        Assert.Equal(6, revolver.ShotsRemaining);

        // The eighth shot leaves 5 rounds. After StartBuild a zero-length update is enough to
        // refill the magazine and clear the cooldown, so the ninth shot leaves 5 again.
        inventory.Update(T(0.31));
        Fire();
        Level.StartBuild();
        inventory.Update(T(0));
        Fire(); // outside Fight the magazine is full and ready at once
        Assert.Equal((9, 5), (Shots(), revolver.ShotsRemaining));
    }

    [Fact]
    public void ARevolverShotWoundsACrabAndAKilledCrabIsRemovedWithItsLegs()
    {
        LoadLevel01(fight: true);
        var player = Player().Get<Transform>().Position;
        var at = new GridPosition((int)MathF.Round(player.X) + 3, (int)MathF.Round(player.Z));
        var crab = Crab(at.X, at.Y);
        Aim(at);
        Wp.StateManager.State.AttackInventory.TriggerAction(T(0), Wp);
        // Waits up to 30 frames for the projectile to land, stopping at the first frame in which
        // the crab's health leaves 20.
        for (int i = 0; i < 30 && crab.Get<Health>().Current == 20; i++)
            Game.Frames(1);

        Assert.Equal(20 - Wp.StateManager.State.Stats.PlayerSettings.AttackStrength, crab.Get<Health>().Current);
        Assert.Contains(With<Hitpoint>(), h => h.Get<Hitpoint>().Value == Wp.StateManager.State.Stats.PlayerSettings.AttackStrength);
        // The remaining health is taken at once, and a single frame is enough to remove both the
        // crab and its legs.
        crab.Get<Health>().DoDamage(20);
        Game.Frames(1);
        Assert.False(crab.IsAlive());
        Assert.Empty(With<CrabLeg>());
    }

    [Fact]
    public void AGunTurretAimsAheadOfAnEnemyInRangeTurnsToItAndFiresAtItsCooldownOnlyInFight()
    {
        LoadLevel01(fight: true);
        var at = Open(6);
        Wp.Archetype.Tower.CreateTurret(at, 10);
        var turret = With<Turret>().Single();
        // The near crab is 6 tiles away and moves at 3 units/s along x. The second crab sits 10
        // tiles away, and the turret must choose the near one.
        var near = Crab(at.X, at.Y + 6);
        near.Get<Inertia>().Velocity = new Vector3(3, 0, 0);
        Crab(at.X - 10, at.Y);
        var turrets = new TurretSystem(Wp);
        int Shots() => With<Projectile>().Count;
        void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                turrets.Update(T(1 / 60.0));
        }

        Run(1);
        var intent = turret.Get<TurretIntent>();
        Assert.Equal((near, true, 0), (intent.TargetEntity, intent.Shoot, Shots()));
        // Checks the lead: with the 30 units/s bullet speed assumed here, the crab's position
        // after the flight time must lie within 0.01 of the aim point. At about 6 units the flight
        // takes 0.2 s, and the crab moves 0.6 along x.
        float flight = Vector3.Distance(at.ToVector3(), intent.TargetPosition) / 30f;
        var met = near.Get<Transform>().Position + flight * near.Get<Inertia>().Velocity;
        Assert.True(Vector3.Distance(met, intent.TargetPosition) < 0.01f, $"aims at {intent.TargetPosition}, the bullet meets the crab at {met}");

        // Counts the frames until the first shot. Turning to face the target must take 10 to 20
        // frames.
        int turning = 1;
        for (; Shots() == 0 && turning < 60; turning++)
            Run(1);
        Assert.InRange(turning, 10, 20);
        // No new shot in 26 frames, then one within 6 more, so the second shot comes 27 to 32
        // frames (about 0.45 to 0.53 s) after the first.
        Run(26);
        Assert.Equal(1, Shots());
        Run(6);
        Assert.Equal(2, Shots());
        // After StartBuild, 60 more frames fire nothing.
        Level.StartBuild();
        Run(60);
        Assert.Equal(2, Shots());
    }

    [Fact]
    public void ExplosionsHurtTheirTargetsLessWithDistanceUpToTheirRadiusAndADyingBarrelExplodes()
    {
        LoadLevel01(fight: true);
        var c = Open(6);
        var centre = Crab(c.X, c.Y);
        var far = Crab(c.X + 8, c.Y);
        var barrel = Wp.Archetype.ExplosiveBarrel.CreateBarrel(new GridPosition(c.X, c.Y - 1));
        var wall = Wp.Archetype.Wall.Create(new GridPosition(c.X + 4, c.Y - 1));
        Player().Get<Transform>().Position = new Vector3(c.X, 0, c.Y + 2);
        new AliveDeadMeshSwapper(Wp).Update(T(0));
        var clock = new TimeAliveSystem(Wp);
        var bombs = new BombSystem(Wp);
        (int, int, int, int, int) Health() => (centre.Get<Health>().Current, far.Get<Health>().Current,
            barrel.Get<Health>().Current, wall.Get<Health>().Current, Player().Get<Health>().Current);

        // EnemyAndProp limits the grenade to crabs and barrels, so the wall and the player are
        // untouched by it.
        var grenade = new GrenadeSettings(c.ToVector3()) { DamageTargetType = DamageTargetType.EnemyAndProp };
        Wp.Archetype.Grenade.CreateByVelocity(c.ToVector3(), Vector3.Zero, grenade);
        With<Bomb>().Single().Get<Transform>().Position.Y = 0;
        // Nothing has happened at 1.8 s. By 1.9 s the grenade has gone off: the crab at its centre
        // loses 15 (20 to 5), the barrel one tile away 3 (10 to 7), and the crab 8 tiles away
        // nothing.
        clock.Update(T(1.8));
        bombs.Update(T(0));
        Assert.Equal((20, 20, 10, 45, 100), Health());
        clock.Update(T(0.1));
        bombs.Update(T(0));
        Assert.Equal((5, 20, 7, 45, 100), Health());

        barrel.Get<Health>().DoDamage(10);
        // Waits up to 10 s until MeshManager holds the small barrel's explosion voxels, and only
        // then runs the death and bomb systems.
        Assert.True(SpinWait.SpinUntil(() => MeshManager.ExplosionVoxels.ContainsKey(NamedMesh.ExplosiveBarrel_Small), 10000));
        new DeathSystem(Wp).Update(T(0));
        bombs.Update(T(0));
        // The barrel's blast at one tile below c finishes the centre crab. It takes 64 from the
        // player 3 units away and 36 from the wall 4 units away, and the far crab, about 8.06
        // away, is out of reach.
        Assert.Equal((0, 20, 0, 9, 36), Health());
        Assert.Empty(With<Bomb>());
    }

    [Fact]
    public void BurningDealsOneDamagePerHalfSecondInFightUntilItEndsAndGoesOutOutsideFight()
    {
        LoadLevel01(fight: true);
        var at = Open(3);
        var crab = Crab(at.X, at.Y);
        Wp.World.Add(crab, new Burning(1f));
        var barrel = Wp.Archetype.ExplosiveBarrel.CreateBarrel(new GridPosition(at.X + 2, at.Y));
        Wp.Archetype.Tower.CreateFlamethrower(new GridPosition(at.X - 2, at.Y), 10);
        int burning = With<Burning>().Count;
        var flames = new FlameSystem(Wp);

        var health = new List<int>();
        // With 1 s of burning and 0.3 s steps, one point is lost by 0.6 s. Nothing more is lost at
        // 0.9 or 1.2 s, and by then the burning has ended.
        for (int i = 0; i < 4; i++)
        {
            flames.Update(T(0.3));
            health.Add(crab.Get<Health>().Current);
        }
        Assert.Equal([20, 19, 19, 19], health);
        Assert.False(crab.Has<Burning>());

        new AliveDeadMeshSwapper(Wp).Update(T(0));
        // One point of damage makes the barrel burn for 20 s once the damage handler runs.
        barrel.Get<Health>().DoDamage(1);
        new DamageHandlerSystem(Wp).Update(T(0));
        Assert.Equal(20f, barrel.Get<Burning>().SecondsRemaining);

        Wp.World.Add(crab, new Burning(10f));
        Level.StartBuild();
        flames.Update(T(0.3));
        Assert.False(crab.Has<Burning>() || barrel.Has<Burning>());
        // Only the crab's and the barrel's burning goes out, so the count ends one below the
        // start, when the crab was already burning. Whatever else was burning at the start keeps
        // burning.
        Assert.Equal(burning - 1, With<Burning>().Count);
    }

    [Fact]
    public void AHitOnThePlayerShakesTheCamera()
    {
        LoadLevel01(fight: true);
        // A 30 s step lets any earlier shake settle to zero before the hit.
        Wp.ScreenShake.Update(T(30));
        Assert.True(Wp.ScreenShake.GetShakeOffset().Length() < 1e-6f);

        Player().Get<Health>().DoDamage(5);
        new DamageHandlerSystem(Wp).Update(T(0));
        Wp.ScreenShake.Update(T(0));
        Assert.True(Wp.ScreenShake.GetShakeOffset().Length() > 1e-3f);
    }

    [Fact]
    public void ExplosionDebrisFallsAndIsGoneWhenItsLifeEnds()
    {
        LoadLevel01();
        var debris = new VoxelExplosion(Wp);
        // The earlier particles are recorded so that the new debris piece can be picked out from
        // them.
        var earlier = With<ParticleEffect>().ToHashSet();
        Wp.Archetype.Particle.CreateExplosion(20, new Vector3(20, 2, 20), Color.Red, Color.Orange);
        var piece = With<ParticleEffect>().First(e => !earlier.Contains(e));
        float height = piece.Get<Transform>().Position.Y;
        debris.Update(T(0.1));
        Assert.NotEqual(height, piece.Get<Transform>().Position.Y);
        // Sixty more steps of 0.1 s (6 s in all) outlast the piece's life.
        for (int i = 0; i < 60; i++)
            debris.Update(T(0.1));
        Assert.False(piece.IsAlive());
    }

    [Fact]
    public void AThrownSlimenadeStaysInTheFightToolbar()
    {
        LoadLevel01(fight: true);
        Wp.StateManager.UnlockUpgrade("SlimeGrenadeInventoryUpgrade");
        var slimenade = Wp.InventoryActions.Actions[nameof(SlimeNadeInventoryAction)];
        Wp.StateManager.State.AttackInventory.TriggerAction(T(0), Wp, slimenade);
        Assert.NotEmpty(With<Impact>());
        // Rebuilding the inventory after the throw must keep the slimenade in the attack toolbar.
        Wp.StateManager.BuildInventory();
        Assert.Contains(slimenade, Wp.StateManager.State.AttackInventory.actions);
    }

    [Fact]
    public void AToolbarRefilledWithFewerItemsStillHasAnActiveItem()
    {
        var inventory = new Systems.Inventory(15);
        var actions = Wp.InventoryActions.Actions.Values.Take(3).ToList();
        actions.ForEach(inventory.AddItem);
        // With index 2 on a toolbar that is refilled with one item, the index must fall back to 0.
        inventory.activeIndex = 2;
        inventory.Clear();
        inventory.AddItem(actions[0]);
        Assert.Equal(0, inventory.activeIndex);
        Assert.Same(actions[0], inventory.ActiveAction());
    }

    [Fact]
    public void AToolbarSlotOutlineKeepsItsSizeRelativeToItsParent()
    {
        var parent = new GeonBit.UI.Entities.Entity(new Vector2(200, 100), GeonBit.UI.Entities.Anchor.TopLeft);
        var outline = new BrivaRix.UI.RectangleOutline(new Vector2(0.5f, 0.5f), GeonBit.UI.Entities.Anchor.Center, Vector2.Zero);
        parent.AddChild(outline);
        GeonBit.UI.UserInterface.Active.AddEntity(parent);
        try
        {
            // The parent goes from 200x100 to 400x200, and after the second draw the half-size
            // outline must measure 200x100.
            GeonBit.UI.UserInterface.Active.Draw(Wp.SpriteBatch);
            parent.Size = new Vector2(400, 200);
            GeonBit.UI.UserInterface.Active.Draw(Wp.SpriteBatch);
            Assert.Equal(new Point(200, 100), outline.CalcDestRect().Size);
        }
        finally
        {
            // The entity is removed even on failure, because later tests share the same Active
            // interface.
            GeonBit.UI.UserInterface.Active.RemoveEntity(parent);
        }
    }

    [Fact]
    public void AFinishedSoundStopsAloneAndTheSoundsOfAGoneEntityAreReleased()
    {
        LoadLevel01();
        var sounds = new SoundSystem(Wp);
        sounds.LoadContent(Wp.Content);
        // Reads the private map from (parent id, unique sound id) to a playing instance, so that
        // the test can check each instance directly.
        var instances = (Dictionary<Tuple<int, Guid>, SoundEffectInstance>)typeof(SoundSystem).GetField("_soundToInstance", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(sounds)!;
        var parent = Wp.World.Create(new SoundSystemTrack());
        Arch.Core.Entity Play(bool looping) => Wp.World.Create(new Sound { SoundEffect = SoundEffectEnum.AmbientWavesCrashing, PlayEffect = true, Looping = looping, ParentEntityId = parent.Id });
        var waves = Play(true);
        var shot = Play(false);
        SoundEffectInstance Instance(Arch.Core.Entity e) => instances[Tuple.Create(parent.Id, e.Get<Sound>().UniqueSoundId!.Value)];

        sounds.Update(T(0));
        var wave = Instance(waves);
        var finished = Instance(shot);
        // Stopping the one-shot sound by hand makes it count as finished. The next update disposes
        // it, while the looping sound keeps the same instance and goes on playing.
        finished.Stop();
        sounds.Update(T(0));
        Assert.True(finished.IsDisposed);
        Assert.Same(wave, Instance(waves));
        Assert.Equal(SoundState.Playing, wave.State);

        // Once both the sound entity and its parent are gone, the next update disposes the looping
        // instance.
        Wp.World.Destroy(waves);
        Wp.World.Destroy(parent);
        sounds.Update(T(0));
        Assert.True(wave.IsDisposed);
    }
}
