using System;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Weapons
{
    public class GrenadeSettings
    {
        /// <summary>
        /// Position the grenade should spawn in
        /// </summary>
        public Vector3 SpawnPosition { get; set; }

        /// <summary>
        /// How much speed the grenade should have at spawn time
        /// </summary>
        public Vector3 InitialVelocity { get; set; }

        /// <summary>
        /// How much damage the explosion with inflict
        /// </summary>
        public int Damage { get; set; }

        /// <summary>
        /// Size of explosion. Radius of sphere.
        /// </summary>
        public int Radius { get; set; }

        /// <summary>
        /// When the grenade should explode after spawning
        /// </summary>
        public int TimeOfExplosion { get; set; }

        /// <summary>
        /// What type of enemies it explodes on
        /// </summary>
        public DamageTargetType DamageTargetType { get; set; }

        /// <summary>
        /// Starting color of the grenade
        /// </summary>
        public Color ColorFrom { get; set; }

        /// <summary>
        /// Ending color of the grenade
        /// </summary>
        public Color ColorTo { get; set; }

        /// <summary>
        /// True if grenade should not bounce after hitting the ground
        /// </summary>
        public bool StickOnLanding { get; set; }

        /// <summary>
        /// The starting size of the grenade sphere mesh
        /// </summary>
        public float Scale { get; set; }

        /// <summary>
        /// Speed of toggling from ColorFrom to ColorTo
        /// </summary>
        public float BlinkTime { get; set; }

        /// <summary>
        /// Ignore the sound of the grenade exploding
        /// </summary>
        public bool NoSound { get; set; }

        public GrenadeSettings(Vector3 spawnPosition)
        {
            // make sure we don't spawn them inside the ground
            spawnPosition.Y = MathF.Max(1.5f, spawnPosition.Y);

            // spawnPosition is a copy, so the clamp above leaves the caller's vector unchanged.
            // Any Y below 1.5 is raised to 1.5.
            SpawnPosition = spawnPosition;
            // Starts motionless; set InitialVelocity to throw it.
            InitialVelocity = default;
            Damage = 15;
            Radius = 7;
            TimeOfExplosion = 1900;
            // Hits every target type unless DamageTargetType is narrowed afterwards.
            DamageTargetType = DamageTargetType.All;
            ColorFrom = Color.Red;
            ColorTo = Color.White;
            // On by default, so the grenade comes to rest on landing instead of bouncing.
            StickOnLanding = true;
            // Evaluates to a starting mesh size of 0.25.
            Scale = 2.5f / 10f;
            BlinkTime = 1f;
            NoSound = false;
        }
    }
}
