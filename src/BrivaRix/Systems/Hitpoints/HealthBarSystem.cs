using System.Runtime.CompilerServices;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Hitpoints
{
    public class HealthBarSystem : Updateable
    {
        private WorldProvider _wp;
        private CommandBuffer cmd; // used to avoid modifying entities while its being iterated

        public HealthBarSystem(WorldProvider wp)
        {
            _wp = wp;
            // This holds deferred destroys of capacity Core.BufferSize between the query and
            // Playback.
            cmd = new CommandBuffer(Core.BufferSize);
        }

        public void Update(GameTime gameTime)
        {
            // the queryDescriptions are split to allow for mutability



            // create/delete health cubes to match amount of current HP
            // this is perhaps not what the ECS systems is supposed to do, but the ECS in this project is... cursed...
            QueryDescription queryDescription = new QueryDescription().WithAll<Parent, HealthBar>();
            _wp.World.Query(in queryDescription,
                (Entity e, ref Parent parent, ref HealthBar healthBar) =>
                {
                    // Bars whose owner is gone or has no Health are left untouched.
                    if (parent.ParentEntity == Entity.Null || !parent.ParentEntity.IsAlive()) { return; }
                    if(!parent.ParentEntity.TryGet(out Health parentHealth)) { return; }

                    // Cubes are rebuilt only when Max health implies a different cube count;
                    // changes to Current are handled by recoloring below.
                    if(healthBar.Cubes.Count != HealthBarArchetype.NumCubesForHealth(parentHealth.Max))
                    {
                        foreach(Entity cube in healthBar.Cubes)
                        {
                            Entity cubeENtity = cube;
                            // The destroy is deferred, and the cube is removed only at Playback.
                            // The list is cleared now so CreateCubes starts from an empty list.
                            cmd.Destroy(ref cubeENtity);
                        }
                        healthBar.Cubes.Clear();

                        // Create new cubes/squares
                        _wp.Archetype.HealthBar.CreateCubes(e, parentHealth);
                    }
                }
            );
            // Playback runs before the color query, so destroyed cubes are not recolored.
            cmd.Playback(_wp.World);



            // renders the shining health bar based on the state of the parent
            queryDescription = new QueryDescription().WithAll<Parent, HealthBarCube, MeshColor>();
            _wp.World.Query(in queryDescription,
                (Entity e, ref Parent parent, ref HealthBarCube healthBarCube, ref MeshColor color) =>
                {
                    if (parent.ParentEntity == Entity.Null || !parent.ParentEntity.IsAlive()) { return; }

                    // healthBar -> healthBarEntity -> entityWithHealth
                    Entity healthBarEntity = parent.ParentEntity;
                    if (!healthBarEntity.TryGet(out Parent healthBarParent)) { return; }
                    if (healthBarParent.ParentEntity == Entity.Null || !healthBarParent.ParentEntity.IsAlive()) { return; }
                    if(!healthBarParent.ParentEntity.TryGet(out Health parentEntityHealth)) { return; }

                    // Order matters here. Dead owners hide every cube, and hidden cubes show as
                    // half-transparent black before any threshold applies.
                    if(!parentEntityHealth.Alive())
                    {
                        color.Color = Color.Transparent;
                    }
                    else if(!healthBarCube.IsVisible(parentEntityHealth))
                    {
                        color.Color = new Color(0, 0, 0, 0x80);
                    }
                    // need to be an int, or else the composition is to fragile
                    else if(parentEntityHealth.Current >= (int)(0.5f * parentEntityHealth.Max))
                    {
                        color.Color = Color.YellowGreen;
                    }
                    else if(parentEntityHealth.Current >= (int)(0.1 * parentEntityHealth.Max))
                    {
                        color.Color = Color.Orange;
                    }
                    else
                    {
                        color.Color = Color.OrangeRed;
                    }
                }
            );
        }
    }
}
