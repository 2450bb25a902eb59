/*
 * Moves implosion particles each frame and then launches them. Each entity with Transform,
 * Inertia, ImplosionParticle and TimeAlive is placed along its Direction from Origin, using a
 * curve of its age. After about 0.776 s of life it gets a random velocity and color. The launch
 * adds Gravity, sets MeshColor and removes ImplosionParticle through the command buffer, so the
 * particle leaves this query once Update plays the buffer back.
 */
using System;
using System.Collections.Generic;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Time;
using BrivaRix.Components.Weapons;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems;

public class ImplosionSystem : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;

    public ImplosionSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gt)
    {
        var rng = new Random();
        QueryDescription query = new QueryDescription().WithAll<Transform, Inertia, ImplosionParticle, TimeAlive>();
        wp.World.Query(query, (Entity e, ref Transform tf, ref Inertia pp, ref ImplosionParticle ip, ref TimeAlive ta) =>
        {
            // Age is turned into seconds after adding 1 ms, so an age of 0 gives 0.001 s.
            var progressMs = ta.Millis + 1;
            var progressD = progressMs * 0.001f;
            
            float progress;

            // The parabola rises from 0.04 at 0 s to 2 at 0.7 s. The line below also gives 2 at
            // 0.7 s, so the path is continuous, and it reaches 0 near 0.767 s.
            if (progressD <= 0.7)
            {
                progress = 2 - MathF.Pow(2 * progressD - 1.4f, 2);
            }
            else
            {
                progress =  -30 * progressD + 23;
            }

            progress *= 1.2f;

            tf.Position = ip.Origin + ip.Direction * (progress);
            
            // A particle enters Implode only from Explode, so an Explode particle must pass
            // through Implode before it can launch.
            if (progressMs > 700 && ip.Stage == ImplosionStage.Explode)
            {
                ip.Stage = ImplosionStage.Implode;
            }

            if (progressMs > 776 && ip.Stage == ImplosionStage.Implode)
            {
                ip.Stage = ImplosionStage.Explode;

                var power = 7.0f;

                // About 100 of every 256 launches get a power of 7 times a random factor in [0,
                // 5), which is 0 to 35. The rest get 7 plus up to 3.
                if (rng.Next() % 256 < 100)
                {
                    power *= (float)rng.NextDouble() * 5f;
                }
                else
                {
                    power += (float)rng.NextDouble() * 3;
                }
            
                var velocity = ip.Direction * (power);
                velocity.Y += 1;
                pp.Velocity = velocity;

                Microsoft.Xna.Framework.Color col;
                // About 200 of every 256 launches get a warm color with high red and little blue;
                // the rest get a random gray.
                if (rng.Next() % 256 < 200)
                {
                    col = new Microsoft.Xna.Framework.Color(
                        rng.Next(220, 256),
                        rng.Next(50, 256),
                        rng.Next(20)
                    );
                }
                else
                {
                    var c = rng.Next(256);
                    col = new Microsoft.Xna.Framework.Color(c, c, c);
                }
                cmd.Add(e, new Gravity());
                cmd.Set(e, new BrivaRix.Components.Rendering.MeshColor(col));
                cmd.Remove<ImplosionParticle>(e);
            }
        });
        
        cmd.Playback(wp.World);
    }
} 
