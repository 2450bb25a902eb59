/*
 * Each update turns the damage pending on living entities that have a transform and health into
 * visible feedback, then clears it. A small explosive barrel prop that is hit during an active
 * battle is set burning instead of showing numbers, and other props keep their pending damage. For
 * every other entity it picks a tint from the mesh, shakes the screen when the player is hit,
 * spawns one floating digit entity per decimal digit of the damage, and bursts ten gold particles.
 * The burning component is queued in a command buffer and played back once the query ends, so the
 * barrel's archetype does not change mid-iteration.
 */
using System;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Damp = BrivaRix.Components.Physics.Damp;
using Inertia = BrivaRix.Components.Physics.Inertia;
using Transform = BrivaRix.Components.Transform;

namespace BrivaRix.Systems;

public class DamageHandlerSystem : Updateable
{
    private Texture2D pixel;
    private readonly WorldProvider wp;

    /// <summary>
    /// Collects component additions made inside the query callback; it is played back at the end of
    /// every Update.
    /// </summary>
    private CommandBuffer cmd;
    private Random random = new();

    public DamageHandlerSystem(WorldProvider wp)
    {
        this.wp = wp;

        cmd = new(Core.BufferSize);
    }

    public void Update(GameTime gt)
    {
        var world = wp.World;
        // Entities tagged Dead are skipped, so damage landing on them is never shown or cleared
        // here.
        var queryDesc = new QueryDescription()
            .WithAll<Transform, Health>()
            .WithNone<Dead>();

        world.Query(in queryDesc,
            (Entity entity, ref Transform tf, ref Health health) => {
                // While a wave level is over, every entity returns early and keeps its pending
                // damage.
                if (wp.Level is WaveLevel wv && wv.State == LevelState.GameOver)
                    return;

                var isEnemy = entity.Has<Enemy>();
                var isProp = entity.Has<Prop>();

                // Zero or negative pending damage means nothing to show.
                if (health.OutstandingDamage <= 0) { return; }

                // The barrel rule applies only to props without Burning; a barrel that already
                // burns falls through and, being a prop, keeps its damage untouched.
                if (isProp && entity.Has<NamedMesh>() && health.OutstandingDamage > 0 && !entity.Has<Burning>() && entity.Get<NamedMesh>() == NamedMesh.ExplosiveBarrel_Small) {
                    // Outside an active battle the barrel returns with its damage still pending,
                    // so the check repeats on the next update.
                    if (!wp.ActiveBattle) {
                        return;
                    }
                    // Twenty is handed to the Burning component, and clearing the damage stops the
                    // barrel from being queued again next frame.
                    cmd.Add(entity, new Burning(20f));
                    health.OutstandingDamage = 0;
                    return;
                }

                // Props reach this point only when they are not an unlit barrel, and they are left
                // as they are.
                if (health.OutstandingDamage > 0 && !isProp) {
                    Color tint = Color.White;

                    if (entity.Has<NamedMesh>())
                    {
                        // Attackers tint red, untextured cubes green, the base core gold and any
                        // other named mesh purple; entities without a NamedMesh use red.
                        switch (entity.Get<NamedMesh>())
                        {
                            case NamedMesh.Attacker:
                                tint = Color.Red;
                                break;
                            case NamedMesh.UntexturedCube:
                                tint = Color.Green;
                                break;
                            default:
                                if (entity.Get<NamedMesh>() == NamedMesh.BaseCore)
                                    tint = Color.Gold;
                                else
                                    tint = Color.Purple;
                                break;
                        }
                    } else
                    {
                        tint = Color.Red;
                    }

                    if (entity.Has<Player>())
                    {
                        wp.ScreenShake.ShakeIt(wp.Util.Positions.Player.ToVector3(), 0.5f);
                    }

                    // Passed on to every digit so core hits can be told apart from other damage.
                    var core = entity.Has<BaseCore>();

                    // Digits start half a unit above the entity, shifted by up to ±0.5 on X and Z
                    // so repeated hits do not stack exactly.
                    var posToShow = tf.Position;
                    posToShow.Y += 0.5f;
                    posToShow.X += (float)(random.NextDouble() - 0.5);
                    posToShow.Z += (float)(random.NextDouble() - 0.5);

                    var velX = (float)(random.NextDouble() - 0.5);
                    var velY = (float)(random.NextDouble() - 0.5) * 2;
                    var velZ = (float)(random.NextDouble() - 0.5);

                    // The upward speed falls between 7.5 and 9.5, and the sideways drift is within
                    // ±0.5 on X and Z.
                    var velOfInt = new Vector3(velX, 8.5f + velY, velZ);

                    var currentNrToShow = health.OutstandingDamage;
                    // Random.Next excludes its upper bound, so every digit of this hit gets the
                    // same lifetime, from 550 to 599.
                    var life = random.Next(550, 600);

                    // Digits come off least significant first and each one moves 0.65 left, so
                    // they read correctly: for 47, a 7 sits at X and a 4 at X minus 0.65.
                    while (currentNrToShow > 0)
                    {
                        var namedMesh = NamedMesh.Zero;
                        // The number is positive here, so the remainder is always 0 to 9 and the
                        // default branch is not reached.
                        switch (currentNrToShow % 10) {
                            case 1: namedMesh = NamedMesh.One; break;
                            case 2: namedMesh = NamedMesh.Two; break;
                            case 3: namedMesh = NamedMesh.Three; break;
                            case 4: namedMesh = NamedMesh.Four; break;
                            case 5: namedMesh = NamedMesh.Five; break;
                            case 6: namedMesh = NamedMesh.Six; break;
                            case 7: namedMesh = NamedMesh.Seven; break;
                            case 8: namedMesh = NamedMesh.Eight; break;
                            case 9: namedMesh = NamedMesh.Nine; break;
                            case 0: namedMesh = NamedMesh.Zero; break;
                            default: namedMesh = NamedMesh.UntexturedCube; break;
                        }

                        // When Debug:Cinematic is true the loop still runs but creates no digit
                        // entities; a missing key reads as false.
                        if (!wp.Config.GetValue<bool>("Debug:Cinematic"))
                        {
                            // All digits of one hit share tint, velocity, lifetime and damping, so
                            // they move together as one number.
                            var ent = world.Create(
                                namedMesh,
                                new Hitpoint()
                                {
                                    Value = health.OutstandingDamage,
                                    Color = tint,
                                    IsCoreDamage = core
                                },
                                new TimeAlive(),
                                new TimeOfDeath(life),
                                new Inertia()
                                {
                                    Velocity = velOfInt
                                },
                                new Transform()
                                {
                                    Position = posToShow,
                                    Scale = Vector3.One
                                }, new Damp(0.5f));
                        }

                        currentNrToShow = currentNrToShow / 10;

                        posToShow.X -= 0.65f;
                    }

                    // Cleared even when cinematic mode spawned nothing, so the same damage is
                    // never shown twice.
                    health.OutstandingDamage = 0;

                    for (int i = 0; i < 10; i++)
                    {
                        var inv = 6;
                        // A random azimuth in 0 to 2π and polar angle in 0 to π give a unit
                        // direction on the sphere, which is scaled to a speed of 6.
                        float xzAngle = (float)(random.NextDouble() * MathHelper.TwoPi);
                        float yAngle = (float)(random.NextDouble() * MathHelper.Pi);

                        Vector3 direction = new Vector3(
                            (float)(Math.Sin(yAngle) * Math.Cos(xzAngle)), // x,z
                            (float)Math.Cos(yAngle), // y
                            (float)(Math.Sin(yAngle) * Math.Sin(xzAngle)) // x,z
                        );

                        direction *= inv;

                        float x = (float)(random.NextDouble() / 2 - 0.25);
                        float y = (float)(random.NextDouble() / 2 - 0.25);
                        float z = (float)(random.NextDouble() / 2 - 0.25);

                        // Each particle starts at the entity's centre as a 0.1-scale gold cube
                        // that lives 2500 ms.
                        var ent = wp.World.Create<NamedMesh, ParticleEffect, Transform, MeshColor>(
                            NamedMesh.UntexturedCube,
                            new ParticleEffect()
                            {
                                Type = ParticleType.Kill,
                                VelocityVector = direction,
                                LifespanInMs = 2500,
                                AgeInMs = 0
                            },
                            new Transform()
                            {
                                Position = new Vector3(tf.Position.X, tf.Position.Y, tf.Position.Z),
                                Scale = Vector3.One * 0.1f
                            }, 
                            new MeshColor()
                            {
                                Color = Color.Gold
                            }
                        );
                    }
                }
            });
        // Applies the queued Burning components after iteration has finished.
        cmd.Playback(wp.World);
    }

}
