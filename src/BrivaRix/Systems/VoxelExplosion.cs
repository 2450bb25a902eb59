/*
 * Animates explosion debris and ground shockwaves. Each Update first moves every particle under
 * gravity and bounces it off the ground plane. Particles older than their lifespan are destroyed.
 * Each shockwave then grows a ring from its minimum to maximum radius over a 750 ms cycle,
 * spawning cube debris along the ring and damaging living entities near its edge, and ends after
 * one cycle. Destruction goes through a command buffer played back at the end of Update.
 */
using System;
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems;

public class VoxelExplosion : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;
    private Vector3 Gravity = new(0, -9.81f, 0);
    private Random random = new Random();
    
    public VoxelExplosion(WorldProvider wp)
    {
        this.wp = wp;
        this.cmd = new CommandBuffer(Core.BufferSize);
    }
    
    public void Update(GameTime gt)
    {
        // query all entities with ParticleEffect components
        var description = new QueryDescription();
        description = description.WithAll<NamedMesh, ParticleEffect, Transform>();
        wp.World.Query(in description, (Entity entity, ref NamedMesh nm, ref ParticleEffect pa, ref Transform tf) =>
        {
            // update lifespan
            if (pa.AgeInMs > pa.LifespanInMs)
            {
                cmd.Destroy(entity);
                return;
            }

            // Milliseconds is the whole-millisecond part of the frame time, so fractions are
            // dropped: 16.67 ms counts as 16.
            pa.AgeInMs += gt.ElapsedGameTime.Milliseconds;

            if (!pa.IgnoreGravity)
            {
                pa.VelocityVector += Gravity * gt.GetDeltaTime();
            }
            tf.Position += pa.VelocityVector * gt.GetDeltaTime();

            if (tf.Position.Y < 0f)
            {
                tf.Position.Y = 0f;
                // With random b in [0,1), vertical speed is reversed and scaled by b*scale*3 and
                // horizontal speed by b*b*scale*3; scale 0.2 and b 0.5 give 0.3 and 0.15.
                float bounce = (float)random.NextDouble();
                pa.VelocityVector.Y = -pa.VelocityVector.Y * bounce * tf.Scale.X*3f;
                pa.VelocityVector.X *= bounce*bounce * tf.Scale.X * 3f;
                pa.VelocityVector.Z *= bounce*bounce * tf.Scale.X * 3f;
                // Each ground hit adds 250 ms of age, so bouncing debris expires sooner.
                pa.AgeInMs += 250;
            }
        });
        
        // animate ground shockwave
        description = new QueryDescription();
        description = description.WithAll<NamedMesh, GroundShock, Transform>();
        wp.World.Query(in description, (Entity entity, ref NamedMesh nm, ref GroundShock gs, ref Transform tf) =>
        {
            gs.EffectAgeInMs += gt.ElapsedGameTime.Milliseconds;

            float minRadius = gs.MinRadius;
            float maxRadius = gs.MaxRadius;
            // full cycle duration in ms
            int period = 750;
            // Progress repeats every 750 ms within [0,1); age 375 gives 0.5, so min 0.5 and max 3
            // give radius 1.75 and 43 particles this frame.
            float progress = (float)(gs.EffectAgeInMs % period) / period;
            
            // linearly grow spawn radius
            float spawnRadius = minRadius + (maxRadius - minRadius) * progress;
            
            // spawn particles in a sphere-like pattern around the center
            int particleCount = (int)(spawnRadius * 25);
            for (int i = 0; i < particleCount; i++)
            {
                // generate random direction in 3D space
                float theta = (float)(random.NextDouble() * MathHelper.TwoPi);
                float phi = (float)(random.NextDouble() * MathHelper.Pi);

                // sphere direction for particle velocity
                Vector3 direction = new Vector3(
                    (float)(Math.Sin(phi) * Math.Cos(theta)),
                    (float)(Math.Cos(phi)), 
                    (float)(Math.Sin(phi) * Math.Sin(theta))
                ) * 5;

                // calculate spawn position at a random radius on the radius sphere
                Vector3 spawnPos = tf.Position + new Vector3(
                    (float)(Math.Sin(theta) * spawnRadius), 
                    -0.5f,
                    (float)(Math.Cos(theta) * spawnRadius)
                );

                // randomize the speed of each particle for a more chaotic explosion
                float speed = random.Next(1, 5) * 0.1f;

                // Y is forced upward and scaled by speed, which also sets cube size (0.1 to 0.4,
                // as Next(1,5) returns 1 to 4), so larger cubes rise faster.
                direction.Y = Math.Abs(direction.Y) * speed;

                Color brown = new Color(139, 69, 19);
                Color gray = new Color(105, 105, 105);
                var randColor = random.Next(0,2) == 0 ? brown : gray;
                // Subtracting (0, -0.5, 0) cancels the -0.5 offset, so cubes start at the
                // shockwave's height on a horizontal circle; the first query later ages them out
                // after 3000 ms.
                wp.World.Create(NamedMesh.UntexturedCube, new ParticleEffect()
                {
                    Type = ParticleType.Kill,
                    VelocityVector = direction,
                    LifespanInMs = 3000,
                    AgeInMs = 0
                }, new Transform()
                {
                    Scale = Vector3.One * speed,
                    Position = spawnPos - new Vector3(0f, -0.5f,0f)
                }, new MeshColor()
                {
                    Color = randColor
                }, new Gravity
                {
                }, new Bouncy
                {
                    StickOnLanding = false,
                    Bounciness = 0.5f
                });
            }
                        
            // apply damage
            Vector3 damagePosition = tf.Position;
            // Only past radius 1, entities within 0.4 of the ring take 3 damage on every frame
            // they stay there; radius 2 hits distances between 1.6 and 2.4.
            if (spawnRadius > 1f)
            {
                var d = new QueryDescription();
                d = d.WithAll<Transform, Health>().WithNone<Dead>();
                wp.World.Query(in d, (Entity e, ref Transform tf2, ref Health h) =>
                {
                    if (Math.Abs(Vector3.Distance(damagePosition, tf2.Position) - spawnRadius) < 0.4f)
                    {
                        h.DoDamage(3);
                    }
                });
            }
            
            // end player particles effect after a certain duration
            if (gs.EffectAgeInMs > period)
            {
                // Past 750 ms the GroundShock component is removed at once and the entity is
                // destroyed at playback, so only one cycle runs.
                entity.Remove<GroundShock>();
                cmd.Destroy(entity);
            }
        });
        
        cmd.Playback(wp.World, true);
    }
}
