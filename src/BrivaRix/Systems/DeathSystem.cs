/*
 * Each update scans living entities that have Health and reacts to those whose health is no longer
 * alive and that carry a NamedMesh. If the mesh has explosion voxel data, ExplodeMesh turns a
 * random subset of its voxels into small coloured physics cubes thrown outward. Otherwise a burst
 * of red particles is spawned through the particle archetype. A small explosive barrel also leaves
 * a Bomb entity at its position. DijkstraConfig sits alongside as a settings holder for
 * pathfinding targets.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Components.Turrets;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Color = Microsoft.Xna.Framework.Color;
using EntityExtensions = Arch.Core.Extensions.EntityExtensions;
using MathF = System.MathF;

namespace BrivaRix.Systems;

/// <summary>
/// Per-target pathfinding settings: the target kind and tile, a refresh interval that defaults to
/// 1000, a weight grid, the computed distance grid, and the last update time.
/// </summary>
public class DijkstraConfig
{
    public TargetType Type;
    public GridPosition TargetPosition;

    public int RefreshInMs = 1000;
    public int[,] GridWeights;
    public int[,] CalculatedDistances;
    public DateTime LastUpdate;
}

public class DeathSystem : Updateable
{
    WorldProvider wp;
    CommandBuffer cmd;

    public DeathSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    /// <summary>
    /// Sends the transform's position and the particle settings straight to the particle
    /// archetype's explosion. The default values are the same ones the red fallback burst passes
    /// explicitly.
    /// </summary>
    void CreateParticles(int amount, World world, Transform tf, Color minColor, Color maxColor, int minSpeed = 2, int maxSpeed = 10, int minSize = 1, int maxSize = 5, int aliveInMs = 5000, float scaleMultiplier = 0.05f)
    {
        wp.Archetype.Particle.CreateExplosion(
                amount,
                tf.Position,
                minColor,
                maxColor,
                minSpeed,
                maxSpeed,
                minSize,
                maxSize,
                aliveInMs,
                scaleMultiplier
            );
    }

    public void Update(GameTime gt)
    {
        var query = new QueryDescription().WithAll<Transform, Health>().WithNone<Dead>();
        var world = wp.World;
        world.Query(query, (Entity entity, ref Transform tf, ref Health health) =>
        {
            Vector3 pos = tf.Position;
            Vector3 scale = tf.Scale;
            Quaternion rot = tf.Rotation;

            // Both conditions are required, so a dead entity without a NamedMesh gets no effect
            // from this system.
            if (!health.Alive() && entity.Has<NamedMesh>())
            {
                //if we have a superset of all voxel data stored in our MeshManager, explode the mesh instead.
                var nm = entity.Get<NamedMesh>();
                // Only meshes with stored voxel data (voxel position mapped to colour) can be
                // broken apart; all other meshes use the fallback.
                if (MeshManager.ExplosionVoxels.ContainsKey(nm))
                {
                    // The barrel leaves a Bomb (damage 100, radius 5) at its own position, so its
                    // destruction can cause another explosion.
                    if (nm == NamedMesh.ExplosiveBarrel_Small)
                    {
                        //if the thing just exploded that has the potential to explode again, spawn a bomb at its position
                        wp.World.Create(new Transform() { Position = pos }, new Bomb() { Damage = 100, Radius = 5, TimeOfExplosion = 0 });
                    }
                    ExplodeMesh(pos, scale, rot, nm);
                    // Returning here ends handling for this entity only, so the red fallback is
                    // skipped for meshes that burst into voxels.
                    return;
                }

                //fallback we emit  a lot of red particles
                CreateParticles(
                    250,
                    world,
                    tf,
                    new Color(128, 0, 0),
                    new Color(255, 0, 0),
                    2, //min speed
                    10, //max speed
                    1,//minsize
                    5,//max size
                    5000,//milliseconds alive
                    0.05f//scale multiplier
                );
            }
        });

        cmd.Playback(world);
    }


    /// <summary>
    /// Picks a random subset of the mesh's voxels and spawns each one as a coloured cube carrying
    /// gravity, inertia, damping, bounce and a limited lifetime. Each cube flies away from a point
    /// just above the origin.
    /// </summary>
    public void ExplodeMesh(Vector3 pos, Vector3 tfScale, Quaternion rot, NamedMesh nm)
    {
        var random = new Random();
        Vector3 startExplosionPosition = pos;
        // Both the horizontal launch direction and the launch speed are measured from this point.
        Vector3 overThatPoint = pos + new Vector3(0, 0.5f, 0);
        float spawnOffsetMultiplier = 0.1f;//the thing to multiply with the textures voxels position to offset a bit
        float flyoffSize = 0.1f; //size each cube shows up with

        //base time until the particles vanish
        int deathTime = 2500;

        int amountOfParticles = 250;
        var vals = MeshManager.ExplosionVoxels[nm];
        // Larger meshes get larger cubes: more than 5000 voxels gives 0.30, more than 2000 gives
        // 0.20, more than 1000 gives 0.15, and anything smaller keeps 0.1. For example, 3000
        // voxels gives 0.20.
        int amountOfVoxels = vals.Count;
        //large entities we want to:
        //increase the size of the particles

        if (amountOfVoxels > 5000)
        {
            flyoffSize = 0.30f;
        } else if (amountOfVoxels > 2000)
        {
            flyoffSize = 0.20f;
        }
        else if (amountOfVoxels > 1000)
        {
            flyoffSize = 0.15f;
        }

        if (wp.Config.GetValue<bool>("Debug:Cinematic") && nm == NamedMesh.Bar)
        {
            amountOfParticles = 20000;
            flyoffSize = 0.15f;
        }

        // This adjustment runs before the per-mesh overrides below, so the fixed counts for
        // AnimeGirl/Player (5000) and Puffer (25) bypass it.
        amountOfParticles = wp.NumberOfParticles(amountOfParticles);
        if (nm == NamedMesh.AnimeGirl || nm == NamedMesh.Player)
        {
            amountOfParticles = 5000;
            flyoffSize = 0.1f;
            if (nm == NamedMesh.AnimeGirl) flyoffSize = 0.08f;
        }
        if (nm == NamedMesh.Puffer)
        {
            amountOfParticles = 25;
        }

        // Ordering by random keys shuffles the voxels. Take then keeps the requested count, or
        // every voxel if the count is larger.
        foreach (var item in vals.OrderBy(x=>random.Next()).Take(amountOfParticles).ToDictionary(x=>x.Key, x=>x.Value))
        {
            //spawn voxel particles at the location
            float x = item.Key.X * spawnOffsetMultiplier;
            float y = item.Key.Y * spawnOffsetMultiplier;
            float z = item.Key.Z * spawnOffsetMultiplier;

            int r = item.Value.R;
            int g = item.Value.G;
            int b = item.Value.B;

            // Scaling, then rotating, then adding the position places the voxel offset in world
            // space.
            x *= tfScale.X;
            y *= tfScale.Y;
            z *= tfScale.Z;

            var tmp = Vector3.Transform(new Vector3(x,y,z), rot);
            x = tmp.X;
            y = tmp.Y;
            z = tmp.Z;

            var offsetSpawnPos = new Vector3(x, y, z) + startExplosionPosition;

            var diff = Vector3.Distance(offsetSpawnPos, overThatPoint);
            //angle between the x/z of the one spawn and the point we want to overshoot by 10% or something
            const float angleOffset = MathHelper.Pi / 8;
            // This is the horizontal angle from the centre to the voxel, so every cube heads
            // outward. It is then jittered by up to ±0.1 rad.
            float angleBetweenXZ = (float)Math.Atan2(offsetSpawnPos.Z - overThatPoint.Z, offsetSpawnPos.X - overThatPoint.X);

            angleBetweenXZ += (float)(random.NextDouble() * 0.2 - 0.1);
            float verticalAngle = angleOffset + (float)(random.NextDouble() * 0.2 - 0.1);

            // Voxels farther from the centre launch faster. For example, a distance of 1 gives
            // sqrt(9.81)≈3.13, which becomes about 9.4 after the ×3. With π/8 the unit direction
            // has about 0.38 horizontally and 0.37 vertically.
            float speed = (float)Math.Sqrt(9.81 * diff);
            var vel = new Vector3(MathF.Sin(verticalAngle) * MathF.Cos(angleBetweenXZ), MathF.Cos(verticalAngle) * 0.4f, MathF.Sin(verticalAngle) * MathF.Sin(angleBetweenXZ));
            vel *= speed * 3;
            // Adds random spread of up to ±1 on X and Z and ±1.5 on Y.
            vel.X += (float)(random.NextDouble() * 1 - 0.5) * 2;
            vel.Y += (float)(random.NextDouble() * 1 - 0.5) * 3;
            vel.Z += (float)(random.NextDouble() * 1 - 0.5) * 2;

            // Each cube lives for 2500 plus a random 500–1249 and then vanishes. It bounces at
            // half strength and cannot fall through the floor.
            wp.World.Create(NamedMesh.UntexturedCube,
                new Transform()
                {
                    Position = offsetSpawnPos,
                    Scale = Vector3.One * flyoffSize,
                },
                new MeshColor(new Color(r, g, b)),
                new TimeOfDeath() { DeadAt = deathTime + random.Next(500, 1250) },
                new TimeAlive(),
                new ParticleEffect(),
                new Forces(),
                new Gravity(),
                new Inertia() { Velocity = vel },
                new Damp(0.4f),
                new Bouncy() { Bounciness = 0.5f, AllowFallThrough = false },
                new Vanish(Vector3.One * flyoffSize));
        }
    }
}
