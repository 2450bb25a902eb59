/*
 * Creates a shockwave entity at the launch position. It is a cube with 1 health, gravity, zero
 * velocity and a bounce setting that sticks on landing. It carries splash damage of 10 over a
 * radius of 5 with a 3000 ms fuse, typed as grenade splash, plus a GroundShock whose radius
 * settings run from 0.1 to 3. Unlike the other weapon factories here, it adds no Forces component.
 */
using Arch.Core;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Weapons
{
    public class ShockwaveArchetype : Loadable
    {
        WorldProvider wp;

        public ShockwaveArchetype(WorldProvider wp)
        {
            this.wp = wp;
        }

        public Entity Create(Vector3 launchPosition, DamageTargetType targetType = DamageTargetType.All)
        {
            return wp.World.Create(
                NamedMesh.UntexturedCube,
                new Transform
                {
                    Position = launchPosition,
                    Scale = Vector3.Zero
                },
                new Health(1),
                new MeshColor(Color.YellowGreen),
                new Gravity(),
                new Inertia
                {
                    Velocity = Vector3.Zero
                },
                new Bouncy { StickOnLanding = true },
                new Damage { TargetType = targetType },
                new SplashDamage
                {
                    Damage = 10,
                    DamageRadius = 5,
                    FuseTimeInMiliseconds = 3000,
                    SplashDamageType = SplashDamageType.Grenade
                },
                new GroundShock
                {
                    MinRadius = 0.1f,
                    MaxRadius = 3f,
                    EffectAgeInMs = 0
                });
        }
    }
}
