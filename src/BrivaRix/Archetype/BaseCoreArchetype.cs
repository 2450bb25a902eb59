/*
 * Spawns the base core as two separate entities. The first is a grey cube foundation placed one
 * unit below the grid position. The second is the core itself, which carries health, a collider,
 * forces and the base core and player structure tags. A health bar is then attached to the core
 * through the shared archetype collection.
 */
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Info;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype
{
    public class BaseCoreArchetype : Loadable
    {
        WorldProvider wp;

        public BaseCoreArchetype(WorldProvider wp)
        {
            this.wp = wp;
        }

        /// <summary>
        /// A default Health has a Max of zero, so leaving health out, or passing one with a Max of
        /// 0, takes the value from the current state's base core configuration; any other Max is
        /// kept as passed.
        /// </summary>
        public Entity Create(GridPosition pos, Health health = default)
        {
            if (health.Max == 0)
                health = new(wp.StateManager.State.Stats.BaseCoreConfiguration.Health);
            // The foundation has no component linking it to the core, and only the core entity is
            // returned, so the caller gets no handle to the foundation.
            var foundation = wp.World.Create(
                new Transform(pos.ToVector3() - Vector3.Up)
                {
                    Scale = new Vector3(1.2f, 1f, 1.2f)
                },
                NamedMesh.UntexturedCube,
                new MeshColor(Color.Gray)
            );
            // The AliveDeadMesh component shows the AnimeGirl mesh while the core is alive and no
            // mesh once it is dead.
            var entity = wp.World.Create(
                pos,
                new Transform(pos),
                new BaseCore(),
                new PlayerStructure(),
                health,
                new AliveDeadMesh
                {
                    Alive = NamedMesh.AnimeGirl,
                    Dead = NamedMesh.None
                },
                new Collider(0.5f),
                new Forces()
            );
            // Runs after the core exists so the bar can take the core's entity; the bar is offset
            // 5 units above it.
            wp.Archetype.HealthBar.Create(entity, new Vector3(0, 5, 0));
            return entity;
        }
    }
}
