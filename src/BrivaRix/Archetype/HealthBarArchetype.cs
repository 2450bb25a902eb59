/*
 * Builds the floating health bar for an entity: a root entity parented to the owner, plus one cube
 * child for every ten points of maximum health. The cubes are laid out in centered rows of at most
 * ten and collected in the root's HealthBar.Cubes list.
 */
using Arch.Core.Extensions;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace BrivaRix.Archetype
{
    public class HealthBarArchetype : Loadable
    {
        WorldProvider _wp;
        static float CUBESCALE = 0.25f;
        static float MARGIN = 1.25f;
        static int MAX_PER_ROW = 10;

        public HealthBarArchetype(WorldProvider wp)
        {
            _wp = wp;
        }

        /// <summary>
        /// Rounds health/10 and keeps at least one cube: 20 gives 2 and 40 gives 4. Math.Round
        /// rounds halves to even, so 15 gives 2, 25 gives 2 and 5 gives 0, which is raised to 1.
        /// </summary>
        public static int NumCubesForHealth(int health)
        {
            return Math.Max((int) Math.Round(health / 10.0f), 1);  
        }

        /// <summary>
        /// InheritRotation is false, so the bar keeps its own orientation while following the
        /// parent. The parent must already carry Health, because the cube count comes from it.
        /// </summary>
        public Arch.Core.Entity Create(Arch.Core.Entity parent, Vector3 offset)
        {
            var entity = _wp.World.Create(
                new HealthBar(),
                new Parent
                {
                    ParentEntity = parent,
                    InheritRotation = false
                },
                new Transform { Position = offset }
            );

            CreateCubes(entity, parent.Get<Health>());

            return entity;
        }

        public void CreateCubes(Arch.Core.Entity root, Health health)
        {
            // Only health.Max decides the cube count; current health is not used here.
            int num = NumCubesForHealth(health.Max);
            bool even = num % 2 == 0;
            // Equals num / 10 + 1, so exactly 10 cubes still count as 2 rows.
            int rows = (num - (num % MAX_PER_ROW)) / MAX_PER_ROW + 1;
            for (int i = 0; i < num; i++)
            {
                int row = i / MAX_PER_ROW;
                // Centers each row using integer division. For num = 3 the positions are -1, 0 and
                // 1. For num = 4 they are -2 to 1, and the even shift below turns them into -1.5,
                // -0.5, 0.5 and 1.5.
                float pos = i - row * MAX_PER_ROW - Math.Min(num, MAX_PER_ROW) / 2;
                if (even)
                {
                    pos += 0.5f;
                }

                var entity = _wp.World.Create(
                    NamedMesh.UntexturedCube,
                    new MeshColor(Color.GreenYellow),
                    new Parent
                    {
                        ParentEntity = root,
                        InheritRotation = false
                    },
                    new HealthBarCube { NumCubes = num, Position = i },
                    new Transparent(),
                    new Transform
                    {
                        Scale = CUBESCALE * Vector3.One,
                        Position = new Vector3(pos * MARGIN * CUBESCALE, (rows - row) * MARGIN * CUBESCALE, 0)
                    },
                    new DoNotCastShadow()
                );

                // Records each cube on the root so that other code can reach the cubes through the
                // HealthBar component.
                root.Get<HealthBar>().Cubes.Add(entity);
            }
        }
    }
}
