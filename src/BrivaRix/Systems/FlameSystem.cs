/*
 * Runs fire effects each frame as a fixed sequence of queries that share one command buffer. It
 * first advances Burning timers and drops expired burns, then burning entities emit rising flames
 * and gain an orange point light. Next, lights of that exact color are stripped from entities that
 * no longer burn, and LigthtFire entities flicker their light and emit flames or smoke depending
 * on time of day. Last, burning entities take periodic damage during a battle; outside a battle
 * the damage timer resets and burns without BurnDuringBuild are removed.
 */
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace BrivaRix.Systems;

public class FlameSystem : Updateable
{
    private WorldProvider wp;
    /// <summary>
    /// Structural changes are queued here during queries and applied by each Playback before the
    /// next query, so every later query sees the previous one's result.
    /// </summary>
    private CommandBuffer cmd;

    public FlameSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gt)
    {
        var dt = gt.GetDeltaTime();

        // Tick burning status effects and remove the expired ones
        wp.World.Query(new QueryDescription().WithAll<Burning>().WithNone<Dead>(),
            (Entity e, ref Burning b) =>
            {
                b.SecondsRemaining -= dt;
                b.CurrentBurnTime += dt;

                // Strictly below zero, so a burn that reaches exactly zero keeps burning for one
                // more frame.
                if (b.SecondsRemaining < 0)
                {
                    cmd.Remove<Burning>(e);
                }
            });

        cmd.Playback(wp.World);

        // Update entities that currently have fire effects
        wp.World.Query(new QueryDescription().WithAll<ComputedTransform, Burning>().WithNone<Dead>(),
            (Entity e, ref ComputedTransform ctf, ref Burning b) =>
            {
                wp.Archetype.Flame.CreateRising(ctf.Matrix.Translation + Vector3.Up * b.YOffset,
                    b.Radius, 5, 200,
                    b.Speed,
                    b.RandomSpread);

                // Queued only when missing, so an entity gets one fire light however many frames
                // it burns; the light's color is also the marker the removal pass below matches
                // on.
                if (!wp.World.Has<PointLight>(e))
                {
                    var pl = new PointLight
                    {
                        LightColor = new Color(255, 140, 40),
                        LightIntensity = 1f,
                        LightRadius = 10,
                    };
                    cmd.Add(e, pl);
                }
            });

        cmd.Playback(wp.World);

        // Remove fire lights from entities that no longer burn
        wp.World.Query(new QueryDescription().WithAll<Transform, PointLight>().WithNone<Burning, LigthtFire>(),
            (Entity e, ref Transform tf, ref PointLight pl) =>
            {
                // don't delete the day/night cycle light
                if (pl.LightColor != new Color(255, 140, 40)) {
                    return;
                }
                Console.WriteLine($"DELECTING LIGHT {pl.LightColor} {pl.LightIntensity} {pl.LightRadius}");
                // Only lights with the exact fire color are removed; any other PointLight on a
                // non-burning entity stays.
                cmd.Remove<PointLight>(e);
            });

        cmd.Playback(wp.World);

        // Update entities that currently have fire effects
        wp.World.Query(new QueryDescription().WithAll<Transform, LigthtFire, PointLight>(),
            (Entity e, ref Transform tf, ref LigthtFire lt, ref PointLight pl) =>
            {
                // The sine term swings between -0.3 and 0.3 about every 2.1 seconds and noise adds
                // up to ±0.05, so intensityMod lies between -0.35 and 0.35.
                var oscillation = (float)Math.Sin(gt.TotalGameTime.TotalSeconds * 3f) * 0.3f; // frequency & amplitude
                var noise = ((float)wp.Random.NextDouble() - 0.5f) * 0.1f; // small random flicker
                var intensityMod = oscillation + noise;

                // Apply a subtle glow instead of a blink
                pl.LightRadius = lt.BaseLightRadius + intensityMod * 2f;
                pl.LightIntensity = lt.BaseLightIntensity + intensityMod * 0.25f;

                // Prevent dimming too much
                pl.LightRadius = MathF.Max(lt.BaseLightRadius * 0.7f, pl.LightRadius);
                // The floor matters only for small bases: a base radius of 2 can fall to 1.3 and
                // is raised to 1.4, while a base of 10 never drops below 9.3.
                pl.LightIntensity = MathF.Max(lt.BaseLightIntensity * 0.7f, pl.LightIntensity);

                var flameRadius = lt.FlameRadius;
                int segments = 5;
                // Next excludes its upper bound, so duration is 600 to 999 and spread 0.2 to under
                // 0.4.
                int duration = 600 + wp.Random.Next(0, 400);
                float spread = 0.2f + (float)wp.Random.NextDouble() * 0.2f;
                float tod = wp.Level.GetTimeOfDay();

                if (wp.StateManager.State.IsDay(tod)) { 
                     // too bright for flames, so just smoke
                    wp.Archetype.Particle.CreateSmoke(tf.Position + Vector3.Up * lt.YOffset,
                        600, 1700);
                    return;
                }

                wp.Archetype.Flame.Create(
                    tf.Position + Vector3.Up * lt.YOffset,
                    Vector3.Up * spread, flameRadius, 0.2f, segments, duration, true);

                wp.Archetype.Particle.CreateSmoke(tf.Position + Vector3.Up * (1 + lt.YOffset),
                    600, 1700);
            });

        // Only uses damage during battle
        var tickTime = 0.5f;
        if (wp.ActiveBattle)
        {
            wp.StateManager.State.SecondsSinceLastBurnDamage += dt;
            // The interval is subtracted rather than reset so the remainder carries over: with dt
            // 0.3 the timer goes 0.3, then 0.6, ticks and keeps 0.1. At most one damage tick
            // happens per frame.
            if (wp.StateManager.State.SecondsSinceLastBurnDamage > tickTime)
            {
                wp.StateManager.State.SecondsSinceLastBurnDamage -= tickTime;

                // Damage tick
                wp.World.Query(
                    new QueryDescription().WithAll<Health, Burning>().WithNone<Dead>(),
                    (Entity e, ref Health h, ref Burning b) =>
                    {
                        h.DoDamage(1);
                    });
            }
        }
        else
        {
            // Leaving battle discards any partial interval, so the next battle's first tick needs
            // more than half a second.
            wp.StateManager.State.SecondsSinceLastBurnDamage = 0;

            // Outside battle, only keep burns that persist during build time
            wp.World.Query(
                new QueryDescription().WithAll<Burning>(),
                (Entity e, ref Burning b) =>
                {
                    // This query has no Dead filter, so dead entities also lose burns that do not
                    // persist.
                    if (!b.BurnDuringBuild)
                    {
                        cmd.Remove<Burning>(e);
                    }
                });

            cmd.Playback(wp.World);
        }
    }
}
