/*
 * Spawns short-lived cube particles into the shared world: a lit, colored burst for explosions, a
 * spray of flame and smoke for exhaust, and now and then a rising gray puff. Each method loops,
 * rolls a random direction, offset, color, size and lifespan, then creates one entity per
 * particle. Every particle carries a mesh, a ParticleEffect of ParticleType.Kill and a Transform,
 * plus the color, light or motion components that effect needs. CreateExplosion and the rotation
 * roll in CreateSmoke use a fresh Random made per call; CreateExhaust and the rest of CreateSmoke
 * draw from the provider's shared Random.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Archetype;

public class ParticleArchetype : Loadable
{
    private WorldProvider wp;

    public ParticleArchetype(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void CreateExplosion(
        int amount,
        Vector3 position,
        Color minColor,
        Color maxColor,
        int minSpeed = 2,
        int maxSpeed = 10,
        int minSize = 1,
        int maxSize = 5,
        int aliveInMs = 5_000,
        float scaleMultiplier = 0.05f
    )

    {
        // Shakes the screen once per call, centred on the burst with strength 1, however large
        // amount is.
        wp.ScreenShake.ShakeIt(position, 1);

        var world = wp.World;

        // rand.Next(min, max) below excludes max and throws if min is greater than max, so every
        // min/max pair passed in must be in order.
        var rand = new Random();

        for (var i = 0; i < amount; i++)
        {
            // random velocity
            var velocity = rand.Next(minSpeed, maxSpeed);
            // Speed is an integer from minSpeed to maxSpeed - 1, so the defaults give 2 to 9.
            // Theta spans the full circle around the vertical axis, and phi runs from straight up
            // to straight down.
            var theta = rand.NextDouble() * 2 * Math.PI; // angle of direction
            var phi = rand.NextDouble() * Math.PI; // angle of height

            // Spherical to Cartesian with Y as the up axis, so the vector has length 1
            // (sin²φ(cos²θ+sin²θ)+cos²φ = 1) and multiplying by speed sets the particle's initial
            // velocity.
            var vector = new Vector3(
                (float)(Math.Sin(phi) * Math.Cos(theta)),
                (float)Math.Cos(phi),
                (float)(Math.Sin(phi) * Math.Sin(theta))
            );

            var velocityVector = vector * velocity;

            // random position offset
            var x = (float)(rand.NextDouble() / 2 - 0.25);
            // Each axis offset is NextDouble()/2 - 0.25, in [-0.25, 0.25), so particles start
            // scattered in a half-unit cube rather than at one point.
            var y = (float)(rand.NextDouble() / 2 - 0.25);
            var z = (float)(rand.NextDouble() / 2 - 0.25);

            var positionOffset = new Vector3(x, y, z);

            // random color
            var color = new Color(
                rand.Next(minColor.R, maxColor.R),
                rand.Next(minColor.G, maxColor.G),
                rand.Next(minColor.B, maxColor.B)
            );

            // Color channels are rolled independently with the upper bound excluded: minColor R
            // 200 and maxColor R 255 give 200 to 254, and equal bounds return that value. Default
            // sizes 1 to 4 times 0.05 give a cube edge of 0.05 to 0.2. The one color feeds the
            // base, emissive and light color.
            world.Create(
                NamedMesh.UntexturedCube,
                new ParticleEffect()
                {
                    Type = ParticleType.Kill,
                    VelocityVector = velocityVector,
                    LifespanInMs = aliveInMs,
                    AgeInMs = 0,
                },
                new Transform()
                {
                    Scale = Vector3.One * rand.Next(minSize, maxSize) * scaleMultiplier,
                    Position = position + positionOffset,
                },
                new MeshColor()
                {
                    Color = color,
                    EmissiveColor = color,
                    EmissiveIntensity = 0.6f,
                },
                new TemperatureCooldown()
                {
                    InitialEmission = 0.6f,
                    CooldownTimeInMs = 100,
                },
                new PointLight()
                {
                    LightColor = color,
                    LightRadius = 0.5f,
                    LightIntensity = 1,
                }
            );
        }
    }

    /// <summary>
    /// Always sprays ten particles per call and draws every roll from the provider's shared Random.
    /// </summary>
    public void CreateExhaust(Vector3 position, int minLifespanInMs, int maxLifespanInMs)
    {
        for (var i = 0; i < 10; i++)
        {
            var world = wp.World;

            // random velocity
            var velocity = wp.Random.Next(1, 2);
            var theta = wp.Random.NextDouble() * 2 * Math.PI; // angle of direction
            var phi = wp.Random.NextDouble() * Math.PI; // angle of height

            var vector = new Vector3(
                (float)(Math.Sin(phi) * Math.Cos(theta)),
                (float)Math.Cos(phi),
                (float)(Math.Sin(phi) * Math.Sin(theta))
            );

            var velocityVector = vector * velocity;

            // random position offset
            var x = (float)(wp.Random.NextDouble() / 2 - 0.25);
            var y = (float)(wp.Random.NextDouble() / 2 - 0.25);
            var z = (float)(wp.Random.NextDouble() / 2 - 0.25);

            var positionOffset = new Vector3(x, y, z);

            // random color, flame colors
            var colorRand = wp.Random.Next(0, 100);
            // colorRand is 0 to 99, so the branches split 40% smoke, 20% orange to yellow, 20%
            // yellow and 20% red; every branch overwrites these white defaults.
            var from = new Color(255, 255, 255);
            var to = new Color(255, 255, 255);
            var smoke = false;

            if (colorRand < 40)
            {
                from = new Color(255, 255, 255);
                to = new Color(255, 255, 255);
                // One smoke particle in four is gray instead of white: one value from 175 to 254
                // fills all channels at both ends, so the later roll returns it unchanged.
                if (wp.Random.Next(0, 100) < 25)
                {
                    var rand = wp.Random.Next(175, 255);
                    from = new Color(rand, rand, rand);
                    to = new Color(rand, rand, rand);
                }

                smoke = true;
            }
            else if (colorRand < 60)
            {
                // Only green varies here, since Next(165, 255) gives 165 to 254.
                from = new Color(255, 165, 0);
                to = new Color(255, 255, 0);
            }
            else if (colorRand < 80)
            {
                from = new Color(255, 255, 0);
                to = new Color(255, 255, 0);
            }
            else
            {
                from = new Color(255, 0, 0);
                to = new Color(255, 0, 0);
            }

            // Equal bounds make Next return the bound itself, so every band except orange to
            // yellow yields its fixed color.
            var color = new Color(
                wp.Random.Next(from.R, to.R),
                wp.Random.Next(from.G, to.G),
                wp.Random.Next(from.B, to.B)
            );

            var mc = new MeshColor();
            // Smoke keeps the default emissive values; only flame particles get an emissive color
            // at intensity 0.7.
            if (smoke)
            {
                mc.Color = color;
            }
            else
            {
                mc.Color = color;
                mc.EmissiveColor = color;
                mc.EmissiveIntensity = 0.7f;
            }

            // VelocityVector is left at its default and gravity is ignored. Smoke lives 500 to
            // 3,499 ms and flames 75 to 199 ms. Next(1, 2) always returns 1, so the scale is 0.085
            // for smoke and 0.125 for flames.
            world.Create(
                NamedMesh.UntexturedCube,
                new ParticleEffect()
                {
                    Type = ParticleType.Kill,
                    LifespanInMs = smoke ? wp.Random.Next(500, 3_500) : wp.Random.Next(75, 200), // sorta random
                    AgeInMs = 0,
                    IgnoreGravity = true,
                },
                new Transform()
                {
                    Scale = Vector3.One * wp.Random.Next(1, 2) * 0.05f * (smoke ? 1.7f : 2.5f),
                    Position = position + positionOffset
                },
                mc
            );
        }
    }

    public void CreateSmoke(Vector3 position, int minLifespanInMs, int maxLifespanInMs)
    {
        // Half of all calls return here without spawning, because values 0 to 49 out of 0 to 99
        // take this branch; otherwise the loop body runs once.
        if (wp.Random.Next(0, 100) < 50)
            return;

        for (var i = 0; i < 1; i++)
        {
            Random rand = new Random();

            // Yaw, pitch and roll are each a whole degree from 0 to 359.
            var rotation = Quaternion.CreateFromYawPitchRoll(
                MathHelper.ToRadians(rand.Next(0, 360)),
                MathHelper.ToRadians(rand.Next(0, 360)),
                MathHelper.ToRadians(rand.Next(0, 360))
            );

            var world = wp.World;

            // random velocity
            var velocity = wp.Random.Next(1, 2);
            var theta = wp.Random.NextDouble() * 2 * Math.PI; // angle of direction
            var phi = wp.Random.NextDouble() * Math.PI; // angle of height

            var vector = new Vector3(
                (float)(Math.Sin(phi) * Math.Cos(theta)),
                (float)Math.Cos(phi),
                (float)(Math.Sin(phi) * Math.Sin(theta))
            );

            var velocityVector = vector * velocity;

            // random position offset
            var x = (float)wp.Random.NextDouble() - 0.5f;
            // Offsets here span [-0.5, 0.5) on each axis, twice the spread used by the other
            // effects.
            var y = (float)wp.Random.NextDouble() - 0.5f;
            var z = (float)wp.Random.NextDouble() - 0.5f;

            var positionOffset = new Vector3(x, y, z);

            // bit of a randomly chosen color
            var color = wp.Random.Next(200, 255);

            // force falls in [0.5, 0.9) and becomes a purely upward Inertia velocity, so the puff
            // rises straight up.
            var force = (float)wp.Random.NextDouble() * 0.4f + 0.5f;

            // Lifespan comes from the caller's range with the upper bound excluded. The gray value
            // 200 to 254 fills all three channels at alpha 100.
            world.Create(
                NamedMesh.UntexturedCube,
                new ParticleEffect()
                {
                    Type = ParticleType.Kill,
                    LifespanInMs = wp.Random.Next(minLifespanInMs, maxLifespanInMs),
                    AgeInMs = 0,
                    IgnoreGravity = true,
                },
                new Transform()
                {
                    Scale = Vector3.One * wp.Random.Next(1, 2) * 0.13f,
                    Position = position + positionOffset,
                    Rotation = rotation,
                },
                new MeshColor()
                {
                    Color = new Color(color, color, color, 100),
                },
                new Inertia()
                {
                    Velocity = new(0, force, 0),
                }
            );
        }
    }
}
