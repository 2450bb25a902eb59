using Arch.Core.Extensions;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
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
        void Run(int steps) { for (int i = 0; i < steps; i++) foreach (var s in systems) s.Update(At(10)); }

        Run(50);
        Assert.False(nade.Has<Bomb>());
        nade.Get<Transform>().Position = new Vector3(60, 0, 20);
        Run(100);
        Assert.True(near.Get<Health>().Current < near.Get<Health>().Max);
        Assert.Equal(far.Get<Health>().Max, far.Get<Health>().Current);
        Assert.Empty(With<Bomb>());
    }

    [Fact]
    public void AnElectricArcDamagesEachHitEnemyOncePerInterval()
    {
        Wp.LoadLevel(Wp.Levels[0]);
        Wp.Archetype.Tower.CreateElectricTurret(new GridPosition(60, 16), 10);
        var turret = Assert.Single(With<ElectricTurretState>());
        var hit = new[] { 20, 24 }.Select(y => Wp.Archetype.Enemy.Create(new GridPosition(60, y), EnemyArchetypeType.Crab)).ToList();
        var missed = Wp.Archetype.Enemy.Create(new GridPosition(60, 40), EnemyArchetypeType.Crab);
        Wp.Archetype.ElectricArc.Create(turret, new Vector3(60, 0, 16), 5, 6);
        var arcs = Registered<ElectricArcSystem>();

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
        impacts.Update(At(10));
        Assert.Empty(With<Splatter>());

        nade.Get<Transform>().Position = new Vector3(62, 0, 20);
        impacts.Update(At(10));
        impacts.Update(At(10));
        var splatter = Assert.Single(With<Splatter>());
        Assert.Equal(Color.YellowGreen, splatter.Get<Splatter>().color);
        Assert.Equal(new Vector3(62, 0.05f, 20), splatter.Get<Transform>().Position);
        Assert.False(nade.Has<Impact>());
    }

    [Fact]
    public void TheVoxelizerFillsTheSurfaceOfACubeAndSkipsAMissingFile()
    {
        var voxelizer = new TriangleVoxelizer();
        var voxels = voxelizer.GetVoxels(Path.Combine(Game.Folder, "Content/Models/Wall/static/wall_0.fbx"));
        Assert.NotNull(voxels);
        Assert.All(voxels.Keys, v => Assert.InRange(new[] { Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z) }.Max(), 4, 5));
        Assert.Contains(new Vector3Int(-5, -5, -5), voxels.Keys);
        Assert.Equal(new SixLabors.ImageSharp.PixelFormats.Rgba32(204, 204, 204), voxels[new Vector3Int(-5, -5, -5)]);
        Assert.Null(voxelizer.GetVoxels(Path.Combine(Game.Folder, "Content/Models/missing_0.fbx")));
    }
}
