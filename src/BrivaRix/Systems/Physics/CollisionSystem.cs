/*
 * Pushes overlapping colliders apart in the horizontal plane on each fast update, using a uniform
 * spatial hash. Entities with Transform, Collider and Forces are sorted into grid buckets keyed by
 * their rounded X and Z. Every pair inside a bucket is tested, and so is every pairing of a bucket
 * with the neighbours from GridNeighbors.BigCircle. Pushes accumulate in the Forces stored in the
 * bucket tuples and are written back to the entities at the end. A contact involving a projectile
 * is also recorded on that projectile as LastCollision.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Physics;

public class CollisionSystem : FastUpdateable
{
    private const float BUCKET_DIAMETER = 1.0f;
    /// <summary>
    /// Bucket lists persist across frames and are only cleared, so their storage is reused. Buckets
    /// that stay empty remain in the dictionary and are skipped.
    /// </summary>
    private readonly Dictionary<GridPosition, List<(Entity entity, Transform tf, Collider c, Forces force)>>
        buckets;

    private WorldProvider wp;

    public CollisionSystem(WorldProvider wp)
    {
        this.wp = wp;
        buckets = new
            Dictionary<GridPosition, List<(Entity entity, Transform tf, Collider c, Forces force)>>();
    }

    /// <summary>
    /// Divides by the cell size and rounds X and Z to the nearest integer, e.g. (2.4, 5, 3.6) maps
    /// to cell (2, 4). Height plays no part.
    /// </summary>
    private GridPosition GetBucketPos(Vector3 pos)
    {
        pos /= BUCKET_DIAMETER;
        pos.Round();
        return new GridPosition((int)pos.X, (int)pos.Z);
    }

    private List<(Entity entity, Transform tf, Collider c, Forces force)>
        GetBucket(GridPosition pos)
    {
        if (buckets.ContainsKey(pos))
        {
            return buckets[pos];
        }

        var bucket =
            new List<(Entity entity, Transform tf, Collider c, Forces force)>();
        buckets[pos] = bucket;
        return bucket;
    }

    /// <summary>
    /// Adds to A only the push away from B. Callers must call it in both orders for both sides of a
    /// pair to move.
    /// </summary>
    private void ApplyCollisionForce(
        List<(Entity entity, Transform tf, Collider c, Forces force)>
            bucketA,
        int indexA,
        (Entity entity, Transform tf, Collider c, Forces force) b)
    {
        var a = bucketA[indexA];
        var entityA = a.entity;
        var tfA = a.tf;
        var cA = a.c;
        var forceA = a.force;

        var (entityB, tfB, cB, _) = b;

        if (entityA.Has<Dead>() || entityB.Has<Dead>())
        {
            return;
        }

        var minDist = 0.5f * (cA.Diameter + cB.Diameter);
        var dir = tfA.Position - tfB.Position;
        dir.Y = 0;
        var dirLength = dir.Length();
        // Flooring the distance avoids dividing by zero. Two entities at the same spot get a zero
        // direction and therefore no push.
        dirLength = Math.Max(dirLength, 0.001f);
        dir *= 1 / dirLength;
        if (dirLength >= minDist)
        {
            return;
        }

        // The push grows as the overlap deepens. Diameters 1 and 1 give minDist 1, and at distance
        // 0.25 the force is 4, scaled by 3 to 12.
        var force = minDist / dirLength;

        // set a as last collision for projectiles if collision, so damage can be determined
        var isAProjectile = entityA.Has<Projectile>();
        var isBProjectile = entityB.Has<Projectile>();

        if (isAProjectile)
        {
            entityA.Get<Projectile>().LastCollision = entityB;
        }

        // don't collide with bullets, they absorb damage instead
        if (!isBProjectile)
        {
            forceA.Force += dir * force * 3;
        }

        // List indexing returns a copy of the value tuple, so the updated tuple must be stored
        // back for the push to persist.
        bucketA[indexA] = (entityA, tfA, cA, forceA);
    }

    public void FastUpdate(GameTime gt)
    {
        var dt = gt.GetDeltaTime();

        foreach (var kvp in buckets)
        {
            kvp.Value.Clear();
        }

        var query =
            new QueryDescription().WithAll<Transform, Collider, Forces>();
        wp.World.Query(in query,
                       (Entity entity,
                        ref Transform tf,
                        ref Collider co,
                        ref Forces fo) =>
                       {
                           var hash = GetBucketPos(tf.Position);
                           // Entities whose cell lies outside the range from -1 to the map Width
                           // (X) or Height (Y) get no collision this step.
                           if (hash.X < -1 ||
                               hash.Y < -1 ||
                               hash.X >
                               wp.StateManager.State.MapDimensions.Width ||
                               hash.Y >
                               wp.StateManager.State.MapDimensions.Height)
                           {
                               return;
                           }

                           var bucket = GetBucket(hash);
                           bucket.Add((entity, tf, co, fo));
                       });

        foreach (var kvp in buckets)
        {
            var pos = kvp.Key;
            var bucket = kvp.Value;

            if (bucket.Count == 0)
            {
                continue;
            }

            // in-bucket collisions
            for (var indexA = 0; indexA < bucket.Count; indexA++)
            {
                for (var indexB = indexA + 1; indexB < bucket.Count;
                     indexB++)
                {
                    ApplyCollisionForce(bucket, indexA, bucket[indexB]);
                    ApplyCollisionForce(bucket, indexB, bucket[indexA]);
                }
            }

            // cross-bucket collisions
            foreach (var indexOffset in GridNeighbors.BigCircle)
            {
                // Only entities in the current bucket are pushed here. Neighbour entries are read
                // but not changed.
                var neighborPos = pos + indexOffset;
                if (!buckets.ContainsKey(neighborPos))
                {
                    continue;
                }

                var neighborBucket = buckets[neighborPos];

                for (var indexA = 0; indexA < bucket.Count; indexA++)
                {
                    for (var indexB = 0; indexB < neighborBucket.Count;
                         indexB++)
                    {
                        ApplyCollisionForce(bucket,
                                            indexA,
                                            neighborBucket[indexB]);
                    }
                }
            }
        }

        foreach (var kvp in buckets)
        {
            foreach (var (entity, _, _, force) in kvp.Value)
            {
                // Each entity is in a single bucket, so its accumulated force is written back
                // once.
                entity.Set(in force);
            }
        }
    }
}
