/*
 * Spawns bursts of small glowing cube particles for flames. Each particle gets a random offset,
 * warm color, size and velocity, an emissive glow handed to TemperatureCooldown, and a TimeOfDeath
 * that limits how long it lives. CreateRising is a preset that sends the burst upward.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using System;

namespace BrivaRix.Archetype
{
    public class FlameArchetype : Loadable
    {
        WorldProvider wp;
        private Random rng;

        public FlameArchetype(WorldProvider wp)
        {
            this.wp = wp;
            this.rng = new Random();
        }

        /// <summary>
        /// Returns a uniform float in [0, 1).
        /// </summary>
        float rand01()
        {
            return (float) rng.NextDouble();
        }

        /// <summary>
        /// Maps rand01 onto [-1, 1).
        /// </summary>
        float rand()
        {
            return 2 * rand01() - 1;
        }

        public void Create(Vector3 pos, Vector3 velocity = default, float radius = 0.2f, float randomSpread = 0.5f, int count = 5, int ttl = 200, bool randomRotation = false)
        {
            for (int i = 0; i < count; i++)
            {
                // Identity rotation, since all three angles are zero.
                Quaternion startRotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(0));
                if (randomRotation)
                {
                    // Each angle is a whole number of degrees from 0 to 359.
                    startRotation = Quaternion.CreateFromYawPitchRoll(
                    MathHelper.ToRadians(this.rng.Next(0, 360)),
                    MathHelper.ToRadians(this.rng.Next(0, 360)),
                    MathHelper.ToRadians(this.rng.Next(0, 360))
                    );
                }

                // Each axis draws its own magnitude and angle, so each offset component lies
                // within ±radius and the burst fills a box around pos rather than an exact sphere.
                Vector3 randomPos = new Vector3(
                    pos.X + radius * (float) this.rng.NextDouble() * (float) Math.Cos(this.rng.NextDouble() * 2 * Math.PI),
                    pos.Y + radius * (float)this.rng.NextDouble() * (float)Math.Sin(this.rng.NextDouble() * 2 * Math.PI),
                    pos.Z + radius * (float)this.rng.NextDouble() * (float)Math.Sin(this.rng.NextDouble() * 2 * Math.PI)
                );

                // Red is 220–255, green 50–255 and blue 0–19.
                Color tileColor = new Color(this.rng.Next(220, 256), this.rng.Next(50, 256), this.rng.Next(0, 20));

                var entity = this.wp.World.Create(
                    NamedMesh.UntexturedCube,
                    new Components.Transform(randomPos) { Scale = Vector3.One * this.rng.Next(1, 5) * 0.05f, Rotation = startRotation},
                    new MeshColor { Color = tileColor, EmissiveColor = tileColor, EmissiveIntensity = 0.5f },
                    new TemperatureCooldown { InitialEmission = 0.5f, CooldownTimeInMs = 400 },
                    new Inertia { Velocity = velocity + randomSpread * new Vector3(this.rand(), 2.0f * (float) this.rng.NextDouble(), this.rand()) },
                    new TimeAlive(),
                    new TimeOfDeath(ttl)
                );
            }
        }

        /// <summary>
        /// Delegates to Create with an upward velocity of speed and randomRotation left false.
        /// </summary>
        public void CreateRising(Vector3 pos, float radius, int count = 5, int ttl = 200, float speed = 2.0f, float randomSpread = 2.0f)
        {
            Create(pos, Vector3.Up * speed, radius, randomSpread, count, ttl);
        }

    }
}
