/*
 * Builds Gustav missile entities in the ECS world. There are three forms: a single red lit missile
 * with two linked sound entities, a five-shot straight fan, and a ten-shot bouncing fan. Each
 * method flattens the aim to the XZ plane, scales it to a fixed speed, raises the spawn to a fixed
 * height and steps it one unit along the heading. It then creates an entity carrying mesh,
 * transform, collider, projectile, inertia velocity, damage and bomb components. Movement,
 * collision, explosion and sound are left to the systems that read those components. LoadContent
 * does nothing, so the builder works as soon as it has a WorldProvider.
 */
using System;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Info;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Components.Weapons;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BrivaRix.Archetype.Weapons;

public class GustavArchetype : Loadable
{
    private readonly WorldProvider wp;

    public GustavArchetype(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void LoadContent(ContentManager cm)
    {
    }

    public void Create(Vector3 pos, Vector3 target, DamageTargetType targetType = DamageTargetType.All, SoundEffectEnum shotSFX = SoundEffectEnum.GustavShot, SoundEffectEnum flyingSFX = SoundEffectEnum.MissileFlying)
    {
        var speed = 20f;
        // Y is zeroed before Normalize so the speed of 20 is purely horizontal. The target must
        // differ from pos in X or Z, or the heading has no length to normalise.
        var direction = target - pos;
        direction.Y = 0;
        direction.Normalize();
        direction = direction * speed;
        direction.Y = 0;

        pos.Y = 0.45f;
        // The direction has length 20, so 1/20 of it moves the spawn exactly one unit ahead of pos
        // along the heading, at height 0.45.
        pos += 1.0f/speed * direction;

        Console.WriteLine($"Gustav: {pos} -> {target} = {direction}");

        // Yaw is π/2 minus the heading angle, which turns the mesh's long local Z axis (scale 1.0)
        // onto the flight path. Aiming along +X gives atan2 = 0 and yaw π/2, which turns +Z to +X;
        // aiming along +Z gives yaw 0. The angle is measured from the already shifted pos.
        var rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.PiOver2 - (float)Math.Atan2(target.Z - pos.Z, target.X - pos.X), 0, 0);

        var entity = wp.World.Create(
            NamedMesh.UntexturedCube,
    
            new PointLight
            {
                LightColor = new Color(210, 0, 0),
                LightIntensity = 1.0f,
                LightRadius = 10,
            },
    
            new Transform
            {
                Position = pos,
                Scale = new Vector3(0.3f, 0.3f, 1.0f),
                Rotation = rotation,
            },

            new MeshColor(Color.Red),
            new Collider(1f),
            new PositionIndicator
            {
            },

            new Projectile
            {
                Type = ProjectileType.Gustav,
            },
            new Forces
            {
            },
            new Inertia
            {
                Velocity = direction,
            },
            new TimeAlive
            {
            },
            new TimeOfDeath(5 * 1000),
            new Damage
            {
                TargetType = targetType
            },
            new Bomb
            {
                Damage = 50,
                Radius = 2,
                TimeOfExplosion = 10 * 1000,
            },
            new SoundSystemTrack
            {
            }

        );

        // The flight sound and the shot sound are two separate Sound entities, each tied to the
        // missile through ParentEntityId instead of a fixed position.
        wp.World.Create(new Sound
        {
            SoundEffect = flyingSFX,
            PlayEffect = true,
            Is3D = true,
            ParentEntityId = entity.Id
        });

        wp.World.Create(new Sound
        {
            SoundEffect = shotSFX,
            PlayEffect = true,
            Is3D = true,
            ParentEntityId = entity.Id
        });
    }

    /// <summary>
    /// Fires five fast shots (speed 50) toward points near target, with no sound, light or
    /// lifetime. Shot i aims at target plus the unit vector at angle 30°·i/5 − 15°, giving −15°,
    /// −9°, −3°, 3° and 9°. Because that offset is always one unit long, the angular spread shrinks
    /// as the target gets farther away.
    /// </summary>
    public void CreateArcShot(Vector3 pos, Vector3 target)
    {
        var speed = 50f;
        var count = 5;
        var deg = MathHelper.ToRadians(30);

        for (var i = 0; i < count; i++)
        {
            var additionalX = (float)Math.Cos(deg * i / count - deg / 2);
            var additionalZ = (float)Math.Sin(deg * i / count - deg / 2);

            var shotTarget = target;
            shotTarget.X += additionalX;
            shotTarget.Z += additionalZ;

            var direction = shotTarget - pos;
            direction.Y = 0;
            direction.Normalize();
            direction = direction * speed;
            direction.Y = 0;

            var spawnPosition = pos;
            spawnPosition.Y = 0.45f;
            spawnPosition += 1.0f/speed * direction;

            Console.WriteLine($"Gustav: {spawnPosition} -> {shotTarget} = {direction}");


            // Projectile is left at its default Type, which is the first ProjectileType member,
            // Gustav.
            var entity = wp.World.Create(
                NamedMesh.UntexturedCube,
        
                new Transform
                {
                    Position = spawnPosition,
                    Scale = Vector3.One * 0.25f,
                },
    
                new MeshColor(Color.HotPink),
                new Collider(0.5f),
                new PositionIndicator
                {
                },
    
                new Projectile
                {
                },
                new Forces
                {
                },
                new Inertia
                {
                    Velocity = direction,
                },
                new TimeAlive
                {
                },
                new Damage
                {
                    TargetType = DamageTargetType.EnemyAndProp
                },
                new Bomb
                {
                    Damage = 50,
                    Radius = 2,
                    TimeOfExplosion = 10 * 1000,
                }


            );
        }
    }

    /// <summary>
    /// Fires ten shots at speed 20 in a fan around the heading to target. Since i runs from −5 to
    /// 4, the offsets go from −25° to +20° in 5° steps. Each aim point lies on a circle whose
    /// radius is initialRange, the full 3D distance from pos to target.
    /// </summary>
    public void CreateArcBounceShot(Vector3 pos, Vector3 target)
    {
        var speed = 20f;
        var count = 5;
        // This is the heading angle in degrees in the XZ plane, so the per-shot offsets of 5° can
        // be added to it directly.
        var standardRotation = MathHelper.ToDegrees((float)Math.Atan2(target.Z - pos.Z, target.X - pos.X));
        var initialRange = Vector3.Distance(pos, target);

        for (var i = -count; i < count; i++)
        {
            var rotationAngle = standardRotation + i * 5;
            var additionalX = (float)Math.Cos(MathHelper.ToRadians(rotationAngle));
            var additionalZ = (float)Math.Sin(MathHelper.ToRadians(rotationAngle));

            // Only the local copy of target is overwritten here. The original aim is already held
            // in standardRotation and initialRange, so later iterations are unaffected, and
            // target's Y stays as passed in.
            target.X = pos.X + additionalX * initialRange;
            target.Z = pos.Z + additionalZ * initialRange;

            var direction = target - pos;
            direction.Y = 0;
            direction.Normalize();
            direction = direction * speed;
            direction.Y = 0;

            var spawnPosition = pos;
            spawnPosition.Y = 0.45f;
            spawnPosition += 1.0f/speed * direction;

            Console.WriteLine($"Gustav: {spawnPosition} -> {target} = {direction}");

            // Unlike the straight fan, these shots carry Gravity and an endlessly bouncing Bouncy
            // with bounciness 1.0; like it, they have no TimeOfDeath.
            var entity = wp.World.Create(
                NamedMesh.UntexturedCube,
        
                new Transform
                {
                    Position = spawnPosition,
                    Scale = Vector3.One * 0.25f,
                },
    
                new MeshColor(Color.HotPink),
                new Collider(0.5f),
                new PositionIndicator
                {
                },
    
                new Projectile
                {
                },
                new Forces
                {
                },
                new Gravity
                {
                },
                new Bouncy
                {
                    Bounciness = 1.0f,
                    StickOnLanding = false,
                    InifiniteBounce = true,
                },
                new Inertia
                {
                    Velocity = direction,
                },
                new TimeAlive
                {
                },
                new Damage
                {
                    TargetType = DamageTargetType.EnemyAndProp
                },
                new Bomb
                {
                    Damage = 50,
                    Radius = 2,
                    TimeOfExplosion = 10 * 1000,
                }


            );
        }
    }
}
