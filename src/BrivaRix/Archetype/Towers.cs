/*
 * Places player-built towers on the grid. Each Create method looks up stats by the StructureData
 * type and builds a body entity: grid position, a Refundable holding the cost, health from those
 * stats, base meshes for alive and dead, a transform, forces and a 0.5 collider. It then attaches
 * a health bar and a head entity that points back through Parent, carries the type's gun mesh and
 * a TurretHead marker, and sits 0.2 up. Types differ in their state components: only the gun
 * turret and flamethrower carry TurretIntent.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Turrets;
using BrivaRix.Components.Weapons;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype;

public class TowerArchetype : Loadable
{
    private WorldProvider wp;

    public TowerArchetype(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void CreateTurret(GridPosition pos, int cost)
    {
        // TowerStats takes the type enum as an int; only Health is read from it, while the cost
        // comes from the caller and goes into Refundable.
        var stats = wp.StateManager.State.Stats.TowerStats((int)StructureData.Type.Turret);

        var world = wp.World;
        // The GridPosition is added as a component and also builds the Transform, so both describe
        // the same cell.
        var entity = world.Create(
            pos,
            new PlayerStructure(),
            new Refundable(cost),
            new Turret(),
            new TurretIntent(),
            new GunTurretState(), // should be set outside
            new TurretState(),
            new Health(stats.Health),
            new AliveDeadMesh()
            {
                Alive = NamedMesh.TurretBase,
                Dead = NamedMesh.TurretDestroyed,
            },
            new Transform(pos),
            new Forces(),
            new Collider(0.5f)
        );

        wp.Archetype.HealthBar.Create(entity, new Vector3(0, 2, 0));

        // The head is neither returned nor kept; only its Parent component ties it to the body.
        world.Create(
            new Parent(entity),
            new AliveDeadMesh() { Alive = NamedMesh.TurretGun },
            new TurretHead(),
            new Transform()
            {
                Position = new Vector3(0, 0.2f, 0),
            }
        );
    }

    public void CreateFlamethrower(GridPosition pos, int cost)
    {
        var stats = wp.StateManager.State.Stats.TowerStats((int)StructureData.Type.Flamethrower);

        var world = wp.World;

        var body = world.Create(
            pos,
            new PlayerStructure(),
            new Refundable(cost),
            new Turret(),
            new TurretIntent(),
            new TurretState(),
            new FireTurret(),
            new FlameThrower(),
            new Health(stats.Health),
            new AliveDeadMesh()
            {
                Alive = NamedMesh.TurretBase,
                Dead = NamedMesh.TurretDestroyed,
            },
            new Transform(pos),
            new Forces(),
            new Collider(0.5f)
        );

        wp.Archetype.HealthBar.Create(body, new Vector3(0, 2, 0));

        // Unlike the other towers, the head handle is kept because the flame emitter created next
        // is parented to it. That emitter sits 1 up and 0.8 along -Z, and its Burning never
        // expires (SecondsRemaining is positive infinity), with a 0.02 radius and BurnDuringBuild
        // set.
        var head = world.Create(
            new Parent(body),
            new AliveDeadMesh() { Alive = NamedMesh.TurretFlameTest },
            new TurretHead(),
            new Transform()
            {
                Position = new Vector3(0, 0.2f, 0),
            }
        );

        // custom things
        world.Create(
            new Parent(head),
            new Transform()
            {
                Position = new Vector3(0, 1f, -0.8f),
            },
            new Burning()
            {
                SecondsRemaining = float.PositiveInfinity,
                Radius = 0.02f, // just some during being-built effect
                Speed = 1,
                BurnDuringBuild = true,
                RandomSpread = 1,
            }
        );
    }

    public void CreateTeneTurret(GridPosition pos, int cost)
    {
        var stats = wp.StateManager.State.Stats.TowerStats((int)StructureData.Type.Tene);

        var world = wp.World;
        // This body has no TurretIntent, only TurretState plus TeneTurretState.
        var entity = world.Create(
            pos,
            new PlayerStructure(),
            new Refundable(cost),
            new Turret(),
            new TurretState(),
            new TeneTurretState(),
            new Health(stats.Health),
            new AliveDeadMesh()
            {
                Alive = NamedMesh.TurretBase,
                Dead = NamedMesh.TurretDestroyed,
            },
            new Transform(pos),
            new Forces(),
            new Collider(0.5f)
        );

        wp.Archetype.HealthBar.Create(entity, new Vector3(0, 2, 0));

        world.Create(
            new Parent(entity),
            new AliveDeadMesh() { Alive = NamedMesh.TeneTurretGun },
            new TurretHead(),
            new Transform()
            {
                Position = new Vector3(0, 0.2f, 0),
            }
        );
    }

    public void CreateElectricTurret(GridPosition pos, int cost, float cooldownSeconds = 2)
    {
        // cooldownSeconds defaults to 2 and reaches only ElectricTurretState.
        var stats = wp.StateManager.State.Stats.TowerStats((int)StructureData.Type.Electric);

        var world = wp.World;
        var entity = world.Create(
            pos,
            new PlayerStructure(),
            new Refundable(cost),
            new Turret(),
            new TurretState(),
            new ElectricTurretState(cooldownSeconds),
            new Health(stats.Health),
            new AliveDeadMesh()
            {
                Alive = NamedMesh.TurretBase,
                Dead = NamedMesh.TurretDestroyed,
            },
            new Transform(pos),
            new Forces(),
            new Collider(0.5f)
        );

        // The health bar sits at 3.2, higher than the 2 used by the other towers.
        wp.Archetype.HealthBar.Create(entity, new Vector3(0, 3.2f, 0));

        world.Create(
            new Parent(entity),
            new AliveDeadMesh() { Alive = NamedMesh.TurretElectric },
            new TurretHead(),
            new Transform()
            {
                Position = new Vector3(0, 0.2f, 0),
            }
        );
    }
}
