/*
 * Launches a homing missile. The first Create picks a random living enemy as the lock-on target
 * and spawns nothing when no enemy qualifies. The second Create takes the target directly and
 * computes an arcing launch velocity toward the given position. It then spawns a small black cube
 * with a red point light, a Missile component holding the target, a 3D flying sound and a
 * TimeOfDeath of 30000. LoadContent loads the "SFX/rocket" sound into rocketSfx.
 */
using Arch.Core;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System;
using System.Collections.Generic;

namespace BrivaRix.Components.Weapons
{
    public class MissileArchetype : Loadable
    {
        WorldProvider wp;

        private SoundEffect rocketSfx;
        public MissileArchetype(WorldProvider wp) : base()
        {
            this.wp = wp;
        }

        public void LoadContent(Microsoft.Xna.Framework.Content.ContentManager cm)
        {
            rocketSfx = cm.Load<SoundEffect>("SFX/rocket");
        }

        public void Create(Vector3 launchPosition, Vector3 targetPosition, DamageTargetType targetType = DamageTargetType.All)
        {
            Entity lockOn = Entity.Null;

            List<Entity> aliveEnemies = new();

            // The query skips entities tagged Dead, and the lambda also requires Current above
            // zero, so an enemy at zero health that is not yet marked dead is not chosen.
            wp.World.Query(new QueryDescription().WithAll<Enemy, Health>().WithNone<Dead>(), (Entity me,
                    ref Enemy enemy,
                    ref Health h) =>
            {
                if (h.Current > 0)
                    aliveEnemies.Add(me);
            });

            // Next(0, Count) excludes its upper bound, so the index is always valid: with three
            // enemies it picks 0, 1 or 2. With no enemies the method returns before spawning
            // anything.
            if (aliveEnemies.Count > 0)
                lockOn = aliveEnemies[wp.Random.Next(0, aliveEnemies.Count)];
            else
                return;

            Create(launchPosition, targetPosition, lockOn, targetType);
        }

        public void Create(Vector3 launchPosition, Vector3 targetPosition, Arch.Core.Entity lockOn, DamageTargetType targetType = DamageTargetType.All)
        {
            // Only Item2 of the result is used, as the initial velocity.
            var velocity = Helper.GetRequiredThrowAngleAndVelocity(launchPosition, targetPosition, 1, 10000, MathHelper.PiOver4);
            wp.World.Create(
                NamedMesh.UntexturedCube,
                new Transform
                {
                    Position = launchPosition + new Vector3(0, 0, -2),
                    Scale = new Vector3(0.25f, 0.25f, 1f)
                },
                new MeshColor(Color.Black),
                new Forces(),
                new Inertia
                {
                    Velocity = velocity.Item2
                },
                new Bouncy { StickOnLanding = true },
                new Damage { TargetType = targetType },
                new TimeAlive(),
                new PointLight
                {
                    LightColor = new Color(210, 0, 0),
                    LightIntensity = 1.0f,
                    LightRadius = 10,
                },
                new TimeOfDeath(30000),
                new Missile
                {
                    Target = lockOn,
                    LastKnownTargetPosition = Vector3.One * 1000,
                },
                new Sound
                {
                    SoundEffect = SoundEffectEnum.MissileFlying,
                    PlayEffect = true,
                    Is3D = true,
                }
            );
        }
    }
}
