/*
 * Spawns a thrown grenade. CreateByTargetPosition computes a launch velocity toward a target point
 * and passes it to CreateByVelocity. CreateByVelocity supplies default settings built from the
 * spawn position when none are given, then writes the velocity into the settings. The private
 * Create then builds the entity, giving it gravity, inertia, bouncing, blinking and a Bomb whose
 * damage, radius, explosion time and sound flag all come from the settings.
 */
using Arch.Core;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using System;

namespace BrivaRix.Components.Weapons
{
    public class GrenadeArchetype : Loadable
    {
        WorldProvider wp;

        public GrenadeArchetype(WorldProvider wp)
        {
            this.wp = wp;
        }

        public void CreateByTargetPosition(Vector3 sourcePos, Vector3 targetPos, GrenadeSettings grenadeSettings = null)
        {
            // The spawn height is always 1.5, whatever Y the caller passes; only the local copy
            // changes, because Vector3 is a struct.
            sourcePos.Y = 1.5f;
            // Only Item2 of the result is used, as the velocity.
            var velocity = Helper.GetRequiredThrowAngleAndVelocity(sourcePos, targetPos, 1, 10000, MathHelper.PiOver4);
            CreateByVelocity(sourcePos, velocity.Item2, grenadeSettings);
        }

        public void CreateByVelocity(Vector3 spawnPosition, Vector3 initialVelocity, GrenadeSettings grenadeSettings = null)
        {
            if (grenadeSettings == null)
            {
                grenadeSettings = new(spawnPosition);
            }
            // The velocity is stored in the settings object itself, so a caller that reuses one
            // GrenadeSettings instance sees it overwritten by each throw.
            grenadeSettings.InitialVelocity = initialVelocity;
            Create(grenadeSettings);
        }

        private void Create(GrenadeSettings gs)
        {
            // Spawn position plus velocity, minus spawn position again in the next line, is just
            // the velocity, so the yaw is -atan2(vz, vx) and the vertical speed plays no part. A
            // velocity of (1, y, 0) gives a yaw of 0, and (0, y, 1) gives -π/2; the pitch of -90
            // degrees tips the mesh.
            var direction = gs.SpawnPosition + gs.InitialVelocity;
            var rotation = Quaternion.CreateFromYawPitchRoll(-(float)Math.Atan2(direction.Z - gs.SpawnPosition.Z, direction.X - gs.SpawnPosition.X), MathHelper.ToRadians(-90), 0);

            wp.World.Create(
                NamedMesh.Ananade,
                new TimeAlive(),
                new Transform
                {
                    Position = gs.SpawnPosition,
                    Scale = Vector3.One * gs.Scale,
                    Rotation = rotation,
                },
                new MeshColor(Color.White),
                new Blink(gs.ColorFrom, gs.ColorTo, gs.BlinkTime),
                new Gravity(),
                new Forces(),
                new Inertia(gs.InitialVelocity),
                new Bouncy { StickOnLanding = gs.StickOnLanding },
                new Damage { TargetType = gs.DamageTargetType },
                new Bomb
                {
                    Damage = gs.Damage,
                    Radius = gs.Radius,
                    TimeOfExplosion = gs.TimeOfExplosion,
                    NoSound = gs.NoSound
                }
            );

        }
    }
}
