/*
 * Destroys entities whose TimeAlive has reached their TimeOfDeath. Those that also have hitpoints
 * and a named mesh burst into small coloured cubes built from that mesh's explosion voxels.
 * Destruction is deferred to a command buffer, and the explosions are spawned only after playback,
 * from positions gathered during the query. Each cube carries its own TimeAlive, TimeOfDeath,
 * Inertia and Vanish, so it shrinks and is later removed by this same system. Cubes have no
 * Hitpoint, so their own removal spawns nothing.
 */
using System;
using System.Collections.Generic;

using Arch.Core;
using Arch.Core.Extensions;
using Arch.Buffer;

using Microsoft.Xna.Framework;

using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Scripts;
using BrivaRix.Components.Time;

namespace BrivaRix.Systems;

public class TimeToDieSystem : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;
    public TimeToDieSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gt)
    {
        var noTimeAlive = new QueryDescription().WithAll<TimeOfDeath>().WithNone<TimeAlive>();
        // Gives a fresh counter to entities that have a death time but no counter, so they join
        // the timed query below.
        wp.World.Add(in noTimeAlive, new TimeAlive());


        var explode = new List<(Vector3, NamedMesh)>();
        var query = new QueryDescription().WithAll<TimeAlive, TimeOfDeath>();
        wp.World.Query(query, (Entity entity, ref TimeAlive ta, ref TimeOfDeath tod) =>
        {
            if (ta.Millis < tod.DeadAt)
            {
                return;
            }

            if (entity.Has<Hitpoint>() && entity.Has<NamedMesh>())
            {
                // Position and mesh are copied now because the entity is gone after playback.
                explode.Add((entity.Get<Transform>().Position, entity.Get<NamedMesh>()));
            }
            cmd.Destroy(entity);
        });
        cmd.Playback(wp.World);
        foreach (var (pos, nm) in explode)
        {
            ExplodeMesh(pos, nm);
        }
    }

    private void ExplodeMesh(Vector3 pos, NamedMesh nm)
    {
        Random random = new Random();

        Vector3 center = pos;
        // The source sits half a unit above the entity, and each voxel's horizontal direction
        // points away from it.
        Vector3 explosionSource = pos + new Vector3(0, 0.5f, 0);

        float voxelSize = 0.1f;

        // A mesh without voxel data logs a message and spawns nothing.
        if (!MeshManager.ExplosionVoxels.ContainsKey(nm))
        {
            System.Console.WriteLine($"No explosion voxels for {nm}");
            return;
        }
        foreach (KeyValuePair<Vector3Int, SixLabors.ImageSharp.PixelFormats.Rgba32> kv in MeshManager.ExplosionVoxels[nm])
        {
            // Only about one voxel in ten is spawned: a roll below 90 out of 100 skips it.
            if (random.Next(100) < 90)
            {
                continue;
            }

            // Calculate voxel position
            float x = kv.Key.X * voxelSize;
            float y = kv.Key.Y * voxelSize;
            float z = kv.Key.Z * voxelSize;

            // Calculate voxel color
            int R = kv.Value.R;
            int G = kv.Value.G;
            int B = kv.Value.B;

            // Calculate initial position relative to center or explosion source
            Vector3 voxelPos = new Vector3(x, y, z) + center;

            float distance = Vector3.Distance(voxelPos, explosionSource);

            float angle = MathHelper.ToRadians(22.5f);
            float direction = (float)Math.Atan2(voxelPos.Z - explosionSource.Z, voxelPos.X - explosionSource.X);

            // Add randomness to initial angle and direction
            angle += (float)(random.NextDouble() * 0.2f - 0.1f);
            direction += (float)(random.NextDouble() * 0.2f - 0.1f);

            // Speed grows with the square root of the distance from the source, using 9.81 as g;
            // e.g. distance 1 gives about 3.13.
            float velocity = (float)Math.Sqrt(9.81 * distance);

            // Calculate initial velocity with deflection
            Vector3 velocityXYZ = new Vector3(
                MathF.Sin(angle) * MathF.Cos(direction),
                MathF.Cos(angle),
                MathF.Sin(angle) * MathF.Sin(direction)
            ) * velocity;

            // Each axis gets extra jitter between -2.5 and 2.5.
            velocityXYZ.X += (float)(random.NextDouble() * 1 - 0.5) * 5;
            velocityXYZ.Y += (float)(random.NextDouble() * 1 - 0.5) * 5;
            velocityXYZ.Z += (float)(random.NextDouble() * 1 - 0.5) * 5;

            // Lifetime is random from 100 to 999 ms; Vanish gets the starting scale, so the cube
            // shrinks toward zero as that time nears.
            wp.World.Create(NamedMesh.UntexturedCube, new Transform { Position = voxelPos, Scale = Vector3.One * voxelSize }, new MeshColor(new Color(R, G, B)), new TimeOfDeath { DeadAt = random.Next(100, 1000) }, new TimeAlive{}, new Forces(), new Inertia{Velocity = velocityXYZ}, new Vanish(Vector3.One * voxelSize));
        }
    }
}
