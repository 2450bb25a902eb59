/*
 * Throws a slime grenade from the player position toward the cursor position. The three short
 * overloads all use YellowGreen as the color and fill in either zero added speed or the All target
 * type before calling the full Create. The full Create clamps the launch height and computes the
 * throw velocity, then adds extra horizontal speed. It spawns a cube that sticks on landing and
 * carries Impact, a slime GameEffect and a TimeOfDeath of 10000.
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
    public class SlimeNadeArchetype : Loadable
    {
        WorldProvider wp;

        public SlimeNadeArchetype(WorldProvider wp)
        {
            this.wp = wp;
        }

        public Entity Create(Vector3 playerPosition, Vector3 cursorPosition)
        {
            return Create(playerPosition, cursorPosition, Color.YellowGreen, Vector3.Zero, DamageTargetType.All);
        }

        public Entity Create(Vector3 playerPosition, Vector3 cursorPosition, Vector3 addedSpeed)
        {
            return Create(playerPosition, cursorPosition, Color.YellowGreen, addedSpeed, DamageTargetType.All);
        }

        public Entity Create(Vector3 playerPosition, Vector3 cursorPosition,
            DamageTargetType type)
        {
            return Create(playerPosition, cursorPosition, Color.YellowGreen, Vector3.Zero, type);
        }

        public Entity Create(Vector3 playerPosition, Vector3 cursorPosition, Color initColor, Vector3 addedSpeed,
            DamageTargetType damageTargetType = DamageTargetType.All
        )
        {
            // Raises the launch height to at least 1.5 and keeps any higher value, so the throw
            // never starts below that height.
            playerPosition.Y = Math.Max(1.5f, playerPosition.Y);
            var velocity = Helper.GetRequiredThrowAngleAndVelocity(playerPosition, cursorPosition, 1, 10000, MathHelper.PiOver4);
            // Only the X and Z parts of addedSpeed are added, and its Y is dropped: a velocity of
            // (3, 4, 1) with addedSpeed (2, 5, 0) becomes (5, 4, 1). The velocity is changed
            // before the entity is created, so the inertia receives the adjusted value.
            velocity.Item2.X += addedSpeed.X;
            velocity.Item2.Z += addedSpeed.Z;
            return wp.World.Create(
                NamedMesh.UntexturedCube,
                new Transform
                {
                    Position = playerPosition,
                    Scale = Vector3.One * 0.25f
                },
                new MeshColor(initColor),
                new Gravity(),
                new Forces(),
                new Damage { TargetType = damageTargetType },
                new Inertia
                {
                    Velocity = velocity.Item2,
                },
                new Bouncy { StickOnLanding = true },
                new SlimeNade(),
                new Impact(),
                new GameEffect
                {
                    Type = EffectType.Slime
                },
                new TimeAlive(),
                new TimeOfDeath(10000)
            );
        }
    }
}
