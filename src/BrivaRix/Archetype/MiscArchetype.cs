/*
 * Creates assorted scenery entities: a large checkerboard floor plane, flat colored circles and
 * clouds built from randomly placed cubes. RandFloat and RandVec supply the cloud randomness.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using System;
using System.Reflection.Emit;

namespace BrivaRix.Archetype
{
    public class MiscArchetype : Loadable
    {

        WorldProvider wp;
        private Random rng = new Random();

        public MiscArchetype(WorldProvider wp)
        {
            this.wp = wp;
        }

        public void CreateCheckerboardFloor()
        {
            // The plane is scaled by 512 and offset by half a unit on X and Z.
            var dimensions = 512;
            this.wp.World.Create(
                new Transform() { Position = new Vector3(0.5f, 0.0f, 0.5f), Scale = Vector3.One * dimensions },
                Components.Rendering.NamedMesh.CheckerboardPlane
            );
        }

        public Entity CreateCircle(Vector2 pos, float radius, Color color)
        {
            // Lifted to height 0.1 above the floor, with the mesh scaled by half the radius.
            return this.wp.World.Create(
                new Transform(new Vector3(pos.X, 0.1f, pos.Y)) { Scale = Vector3.One * radius * 0.5f },
                NamedMesh.UntexturedCircle,
                new MeshColor(color)
            );
        }

        /// <summary>
        /// Returns a value in [0.25·scale, scale), so the result is never smaller than a quarter of
        /// scale.
        /// </summary>
        private float RandFloat(float scale)
        {
            return scale * 0.25f + scale * 0.75f * (float) this.rng.NextDouble();
        }

        private Vector3 RandVec(float scale)
        {
            return new Vector3(RandFloat(scale), RandFloat(scale), RandFloat(scale));
        }

        /// <summary>
        /// Any pos equal to Vector3.Zero, whether passed or defaulted, is replaced by a random
        /// position.
        /// </summary>
        public void CreateCloud(Vector3 pos = default)
        {
            if (pos == default)
            {
                float dist = 300.0f;
                // RandVec(600) gives values in [150, 600), so after subtracting 300 both X and Z
                // lie in [-150, 300).
                pos = RandVec(2 * dist) - Vector3.One * dist;
                // The height is 60 plus [2.5, 10), giving [62.5, 70).
                pos.Y = 60.0f + RandFloat(10);
            }

            var cloud = this.wp.World.Create(
                new Transform(pos),
                new Cloud()
            );

            // Ten cube puffs per cloud, each offset by [3, 12) on every axis from the cloud root
            // and scaled by [2.5, 10) per axis, with no shadows.
            for (int i = 0; i < 10; i++)
            {
                this.wp.World.Create(
                    new Parent(cloud),
                    new Transform(RandVec(12)) { Scale = RandVec(10) },
                    NamedMesh.UntexturedCube,
                    new DoNotCastShadow()
                );
            }
        }
    }
}
