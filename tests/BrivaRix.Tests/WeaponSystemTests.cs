/*
 * Tests weapons and effects: grenades, electric arcs, slime splatter, the voxelizer, throw math,
 * Gustav's fan of shots, ground shock debris and flame cooldown. Most tests load Level01 and run
 * the registered systems directly with At(...), which gives 0.02 s elapsed unless stated. The
 * voxelizer and throw tests need no level.
 */
using Arch.Core.Extensions;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Components.Turrets;
using BrivaRix.Scripts;
using BrivaRix.Systems;
using BrivaRix.Systems.Weapons;
using Microsoft.Xna.Framework;
using Xunit;

namespace BrivaRix.Tests;

[Collection("Game")]
public class WeaponSystemTests(GameFixture game) : GameTest(game)
{
    [Fact]
    public void ALandedPomegrenadeDamagesEnemiesInItsRadiusOnly()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        var near = Wp.Archetype.Enemy.Create(new GridPosition(60, 20), EnemyArchetypeType.Crab);
        var far = Wp.Archetype.Enemy.Create(new GridPosition(60, 32), EnemyArchetypeType.Crab);
        var nade = Wp.Archetype.PomeGrenade.Create(new Vector3(58, 0, 20), new Vector3(60, 0, 20));
        Updateable[] systems = [Registered<TimeAliveSystem>(), Registered<PomegrenadeSystem>(), Registered<BombSystem>()];
        // Each step runs TimeAlive, then Pomegrenade, then Bomb, at total time 10 with the default
        // 0.02 s elapsed.
        void Run(int steps) { for (int i = 0; i < steps; i++) foreach (var s in systems) s.Update(At(10)); }

        // After 50 steps in flight the grenade has not become a Bomb.
        Run(50);
        Assert.False(nade.Has<Bomb>());
        // The grenade is moved onto its target. After 100 more steps the crab at (60, 20) is hurt,
        // the one 12 tiles away at (60, 32) is not, and no Bomb is left.
        nade.Get<Transform>().Position = new Vector3(60, 0, 20);
        Run(100);
        Assert.True(near.Get<Health>().Current < near.Get<Health>().Max);
        Assert.Equal(far.Get<Health>().Max, far.Get<Health>().Current);
        Assert.Empty(With<Bomb>());

        var player = With<Player>().Single();
        var at = player.Get<Transform>().Position;
        // A purple grenade with DamageTargetType.Player, landing on the player, hurts the player.
        var thrown = Wp.Archetype.PomeGrenade.Create(at + new Vector3(2, 0, 0), at, Color.Purple, DamageTargetType.Player);
        Run(50);
        thrown.Get<Transform>().Position = new Vector3(at.X, 0, at.Z);
        Run(100);
        Assert.True(player.Get<Health>().Current < player.Get<Health>().Max);
    }

    [Fact]
    public void AnElectricArcDamagesEachHitEnemyOncePerInterval()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        Wp.Archetype.Tower.CreateElectricTurret(new GridPosition(60, 16), 10);
        var turret = Assert.Single(With<ElectricTurretState>());
        // The crabs hit are 4 and 8 tiles from the turret at (60, 16); the missed one is 24 tiles
        // away.
        var hit = new[] { 20, 24 }.Select(y => Wp.Archetype.Enemy.Create(new GridPosition(60, y), EnemyArchetypeType.Crab)).ToList();
        var missed = Wp.Archetype.Enemy.Create(new GridPosition(60, 40), EnemyArchetypeType.Crab);
        Wp.Archetype.ElectricArc.Create(turret, new Vector3(60, 0, 16), 5, 6);
        var arcs = Registered<ElectricArcSystem>();

        // Four updates at total times 10, 10.1, 10.2 and 10.35 leave each hit crab exactly 10
        // below Max, not 10 per update.
        foreach (var t in new[] { 10, 10.1, 10.2, 10.35 })
            arcs.Update(At(t));
        Assert.All(hit, e => Assert.Equal(e.Get<Health>().Max - 10, e.Get<Health>().Current));
        Assert.Equal(missed.Get<Health>().Max, missed.Get<Health>().Current);
    }

    [Fact]
    public void ASlimenadeLeavesOneSplatterWhereItLands()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        var nade = Wp.Archetype.SlimeNade.Create(new Vector3(58, 0, 20), new Vector3(62, 0, 20));
        var impacts = Registered<ImpactSystem>();
        // Before it reaches its target, no splatter exists.
        impacts.Update(At(10));
        Assert.Empty(With<Splatter>());

        nade.Get<Transform>().Position = new Vector3(62, 0, 20);
        impacts.Update(At(10));
        // Once moved onto the target, two updates still leave a single splatter.
        impacts.Update(At(10));
        var splatter = Assert.Single(With<Splatter>());
        Assert.Equal(Color.YellowGreen, splatter.Get<Splatter>().color);
        // The splatter lies 0.05 above the landing point, and the grenade no longer has Impact.
        Assert.Equal(new Vector3(62, 0.05f, 20), splatter.Get<Transform>().Position);
        Assert.False(nade.Has<Impact>());
    }

    [Fact]
    public void TheVoxelizerFillsTheSurfaceOfACubeAndSkipsAMissingFile()
    {
        var voxelizer = new TriangleVoxelizer();
        // The model is read from the Content folder the fixture copied.
        var voxels = voxelizer.GetVoxels(Path.Combine(Game.Folder, "Content/Models/Wall/static/wall_0.fbx"));
        Assert.NotNull(voxels);
        // Every voxel's largest absolute coordinate is 4 or 5, so only a shell of the cube is
        // filled, not its inside.
        Assert.All(voxels.Keys, v => Assert.InRange(new[] { Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z) }.Max(), 4, 5));
        Assert.Contains(new Vector3Int(-5, -5, -5), voxels.Keys);
        Assert.Equal(new SixLabors.ImageSharp.PixelFormats.Rgba32(204, 204, 204), voxels[new Vector3Int(-5, -5, -5)]);
        // A missing file gives null rather than an exception.
        Assert.Null(voxelizer.GetVoxels(Path.Combine(Game.Folder, "Content/Models/missing_0.fbx")));
    }

    [Fact]
    public void AThrowFromAboveAtAnyAngleComesDownOnItsTarget()
    {
        var from = new Vector3(0, 3, 0);
        // The flight covers a horizontal distance of 10 (8 by 6) and drops from height 3 to 1.
        var to = new Vector3(8, 1, 6);
        foreach (float phi in new[] { MathHelper.PiOver4, MathHelper.Pi / 3 })
        {
            var (_, v) = Helper.GetRequiredThrowAngleAndVelocity(from, to, phi: phi);
            float across = new Vector2(v.X, v.Z).Length();
            // The time of flight is the horizontal distance over the horizontal speed. The launch
            // pitch must equal phi, and the height at that time under 9.81 gravity must equal the
            // target's Y.
            float time = new Vector2(to.X - from.X, to.Z - from.Z).Length() / across;
            Assert.Equal(phi, MathF.Atan2(v.Y, across), 3);
            Assert.Equal(to.Y, from.Y + v.Y * time - 9.81f / 2 * time * time, 3);
        }
    }

    [Fact]
    public void GustavsArcShotsFanOutFromOneUnitBesideTheShooter()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        var from = new Vector3(20, 0, 20);
        var target = new Vector3(30, 0, 20);
        var earlier = With<Projectile>().ToHashSet();
        Wp.Archetype.Gustav.CreateArcShot(from, target);
        Wp.Archetype.Gustav.CreateArcBounceShot(from, target);
        var shots = With<Projectile>().Where(e => !earlier.Contains(e)).ToList();
        // The two calls create 15 new projectiles, each exactly 1 unit from the shooter in the
        // horizontal plane.
        Assert.Equal(15, shots.Count);
        Assert.All(shots, s => Assert.Equal(1f, Vector2.Distance(new Vector2(from.X, from.Z), new Vector2(s.Get<Transform>().Position.X, s.Get<Transform>().Position.Z)), 4));

        // The five fan angles are 30° * i / 5 - 15°, that is -15°, -9°, -3°, 3° and 9°. Each aims
        // at the target shifted by a unit vector at that angle.
        var expected = Enumerable.Range(0, 5).Select(i => MathHelper.ToRadians(30) * i / 5 - MathHelper.ToRadians(15))
            .Select(a => Vector3.Normalize(target + new Vector3(MathF.Cos(a), 0, MathF.Sin(a)) - from)).Select(d => MathF.Atan2(d.Z, d.X));
        // Only shots faster than 40 are treated as the fan; both angle lists are sorted and
        // rounded to four places before being compared.
        var fan = shots.Where(s => s.Get<Inertia>().Velocity.Length() > 40).Select(s => MathF.Atan2(s.Get<Inertia>().Velocity.Z, s.Get<Inertia>().Velocity.X));
        Assert.Equal(expected.Order().Select(a => MathF.Round(a, 4)), fan.Order().Select(a => MathF.Round(a, 4)));
    }

    [Fact]
    public void AGroundShockThrowsItsDebrisUpAndOut()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        // The ground shock has MinRadius 1 and MaxRadius 3, and VoxelExplosion runs once with 0.1
        // s elapsed.
        Wp.World.Create(NamedMesh.UntexturedCube, new GroundShock { MinRadius = 1, MaxRadius = 3 }, new Transform(new Vector3(20, 0, 20)));
        var earlier = With<ParticleEffect>().ToHashSet();
        new VoxelExplosion(Wp).Update(At(0, 0.1));
        var debris = With<ParticleEffect>().Where(e => !earlier.Contains(e)).Select(e => e.Get<ParticleEffect>().VelocityVector).ToList();
        Assert.NotEmpty(debris);
        // All new debris moves, and none moves downward.
        Assert.All(debris, v => Assert.True(v.Y >= 0 && v.Length() > 0, $"{v}"));
    }

    [Fact]
    public void AFlameCoolsDownEvenlyFromItsCooldownTimeToItsEnd()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        var earlier = With<TemperatureCooldown>().ToHashSet();
        // A single flame lives 1000 ms.
        Wp.Archetype.Flame.Create(new Vector3(20, 1, 20), count: 1, ttl: 1000);
        var flame = With<TemperatureCooldown>().Single(e => !earlier.Contains(e));
        flame.Get<TimeAlive>().Millis = 700;
        Registered<TemperatureCooldownSystem>().Update(At(0));
        // At 700 ms alive, the emissive intensity is expected to be 0.25.
        Assert.Equal(0.25f, flame.Get<MeshColor>().EmissiveIntensity, 3);
    }
}
