/*
 * Builds a chain-lightning effect. Starting from pos, it repeatedly picks the nearest living enemy
 * within maxDistance of the previous link, never picking one twice. It then creates one entity
 * that holds an ElectricArc, made from the source and the chained enemies, and a TimeOfDeath.
 */
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Archetype.Weapons;

public class ElectricArcArchetype : Loadable
{
    private WorldProvider wp;

    public ElectricArcArchetype(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void LoadContent(Microsoft.Xna.Framework.Content.ContentManager cm) { }

    /// When creating with this the position should be of the first entity!
    public void Create(Arch.Core.Entity source, Vector3 pos, int damage, float maxDistance)
    {
        // The keys mark enemies already in the chain, so later searches skip them; the values keep
        // their positions.
        var targets = new Dictionary<Arch.Core.Entity, Vector3>();
        var query = new Arch.Core.QueryDescription()
            .WithAll<Enemy, Transform>()
            .WithNone<Dead>();

        /// Find Targets
        var lastTargetPosition = pos;
        // Caps the chain at 15 links even when more enemies are in range.
        var maxChains = 15;
        var chainCount = 0;

        while (true)
        {
            var closestDistance = float.MaxValue;
            var closestPosition = Vector3.Zero;
            var closestEntity = Arch.Core.Entity.Null;
            var found = false;

            wp.World.Query(
                in query,
                (Arch.Core.Entity e, ref Enemy enemy, ref Transform tf) =>
                {
                    if (targets.ContainsKey(e)) // skip if already in list..
                        return;

                    // Squared distances avoid a square root, so the range test uses maxDistance
                    // squared: maxDistance 4 allows under 16. An enemy exactly at maxDistance is
                    // skipped, and on a tie the first one visited wins.
                    var distance = Vector3.DistanceSquared(lastTargetPosition, tf.Position);

                    if (distance < (maxDistance * maxDistance) && distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestPosition = tf.Position;
                        closestEntity = e;
                        found = true;
                    }
                }
            );

            // The check runs after each query, so the loop ends once no enemy that is not yet
            // chained lies in range, or 15 are added. With no enemy near pos, the target list is
            // empty.
            if (chainCount >= maxChains || !found)
            {
                break;
            }

            // get pos of "closest"
            targets.Add(closestEntity, closestPosition);
            // The next search measures from this enemy, so the chain can reach up to 15 ×
            // maxDistance from the start.
            lastTargetPosition = closestPosition;
            chainCount++;
        }

        Console.WriteLine("Found " + targets.Count + " targets");

        // Create arc
        var world = wp.World;
        // The arc entity gets a TimeOfDeath of 1000 alongside the source and the target list.
        world.Create(
            new ElectricArc(source, targets.Keys.ToList()),
            new TimeOfDeath(1_000)
        );
    }
}
