/*
 * Handles death each frame in four ordered passes. First, entities whose health is no longer alive
 * get Dead, and enemies queue a positional death sound. Second, dead enemies and, transitively,
 * their descendants or children with a null parent are marked for removal. Third, everything
 * marked is destroyed. Fourth, Dead spreads to the children of dead parents. Structural changes go
 * through a command buffer, which is played back after each query.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Hitpoints
{
    public class Coroner : Updateable
    {
        private WorldProvider wp;
        /// <summary>
        /// This single buffer is reused by every pass. It is played back after each query, so no
        /// commands carry over between passes.
        /// </summary>
        private CommandBuffer cmd; // used to avoid modifying entities while its being iterated
        /// <summary>
        /// Sound entity creation is deferred into these actions because creating entities inside a
        /// query would change the world while it is being iterated.
        /// </summary>
        private List<Action> deathSounds = new();

        public Coroner(WorldProvider wp)
        {
            this.wp = wp;
            this.cmd = new CommandBuffer(Core.BufferSize);
        }

        public void Update(GameTime gt)
        {
            // add dead tags
            {
                QueryDescription queryDescription = new QueryDescription().WithAll<Health>().WithNone<Dead>();
                wp.World.Query(queryDescription,
                    (Entity entity, ref Health health) =>
                    {
                        if (!health.Alive())
                        {
                            cmd.Add<Dead>(entity);

                            if (entity.Has<Enemy, Transform>())
                            {
                                // SOUND: enemy death (override previous)
                                Vector3 enemyPos = entity.Get<Transform>().Position;
                                deathSounds.Add(() => wp.World.Create(new Sound
                                {
                                    SoundEffect = SoundEffectEnum.EnemyDead,
                                    PlayEffect = true,
                                    PitchRandomVariation = new(-0.1f, 0.1f),
                                    Is3D = true,
                                    SourcePosition = new(enemyPos.X, enemyPos.Y, enemyPos.Z),
                                }));
                            }
                        }
                    }
                );
                cmd.Playback(wp.World);
                // This runs after Playback, so the Dead tags are already applied when the sound
                // entities are created. The list is then cleared so sounds never repeat.
                deathSounds.ForEach(create => create());
                deathSounds.Clear();
            }

            // mark children to be removed/killed
            // this probably should be some sort of transparent cascade rule, if these kinds of cases appears
            {
                QueryDescription queryDescription = new QueryDescription().WithAll<Dead, Enemy>();
                // Only dead enemies are scheduled for removal. Other Dead entities stay in the
                // world with just the tag.
                wp.World.Add(queryDescription, new MarkedForRemoval());

                bool mod = true;
                // Each pass marks one more level of the parent chain. For enemy → health bar →
                // cube, the first pass marks the bar, the second marks the cube, and the third
                // finds nothing. The loop ends because marked entities drop out of the query.
                while (mod)
                {
                    mod = false;
                    queryDescription = new QueryDescription().WithAll<Parent>().WithNone<MarkedForRemoval>();
                    wp.World.Query(queryDescription, (Entity e, ref Parent p) =>
                    {
                        if (p.ParentEntity == Entity.Null || p.ParentEntity.Has<MarkedForRemoval>())
                        {
                            cmd.Add<MarkedForRemoval>(e);
                            mod = true;
                        }
                    });
                    cmd.Playback(wp.World);
                }
            }

            // remove children
            {
                // Descendants are already marked at this point, so they are destroyed together
                // with their enemy in one call.
                wp.World.Destroy(new QueryDescription().WithAll<MarkedForRemoval>());
            }

            // mark children as dead
            {
                bool mod = true;
                // This repeats level by level, like the removal loop, so Dead reaches children at
                // any depth. The IsAlive check keeps Has from being called on a parent entity that
                // no longer exists.
                while (mod)
                {
                    mod = false;
                    QueryDescription queryDescription = new QueryDescription().WithAll<Parent>().WithNone<Dead>();
                    wp.World.Query(queryDescription, (Entity e, ref Parent p) =>
                    {
                        if (p.ParentEntity == Entity.Null || p.ParentEntity.IsAlive() && p.ParentEntity.Has<Dead>())
                        {
                            cmd.Add<Dead>(e);
                            mod = true;
                        }
                    });
                    cmd.Playback(wp.World);
                }
            }
        }
    }
}
