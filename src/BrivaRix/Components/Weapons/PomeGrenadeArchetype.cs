/*
 * Spawns a pomegranate grenade thrown from the player position toward the cursor position. The
 * short overload defaults the color to YellowGreen. The full overload clamps the launch height,
 * computes the throw velocity and creates an entity with gravity, forces, inertia and a
 * TimeOfDeath of 5000. The entity blinks between its starting color and fully transparent black
 * with a cycle of 100. Unlike the other thrown weapons here, it gets no Bouncy component.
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
    public class PomeGrenadeArchetype : Loadable
    {
        WorldProvider wp;

        public PomeGrenadeArchetype(WorldProvider wp)
        {
            this.wp = wp;
        }

        public Entity Create(Vector3 playerPosition, Vector3 cursorPosition,
            DamageTargetType type = DamageTargetType.All
        )
        {
            return Create(playerPosition, cursorPosition, Color.YellowGreen, type);
        }

        public Entity Create(Vector3 playerPosition, Vector3 cursorPosition, Color initColor, DamageTargetType damageTargetType = DamageTargetType.All
        )
        {
            // Raises the launch height to at least 1.5 and keeps any higher value: a Y of 0.2
            // becomes 1.5, while a Y of 3 stays 3.
            playerPosition.Y = Math.Max(1.5f, playerPosition.Y);
            // The velocity is computed after the height clamp so the arc starts from the point
            // where the entity actually spawns.
            var velocity = Helper.GetRequiredThrowAngleAndVelocity(playerPosition, cursorPosition, 1, 10000, MathHelper.PiOver4);
            return wp.World.Create(
                NamedMesh.Pomegrenade,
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
                new PomeGrenade(),
                new TimeAlive(),
                new TimeOfDeath(5000),
                new Blink
                {
                    Color0 = initColor,
                    Color1 = new Color(0, 0, 0, 0),
                    Cycle = 100
                });
        }
    }
}
