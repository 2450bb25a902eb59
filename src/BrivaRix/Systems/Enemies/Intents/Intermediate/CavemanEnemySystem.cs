using System;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.FSM.Capabilities;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;
using GameTime = Microsoft.Xna.Framework.GameTime;

namespace BrivaRix.Systems.Enemies.Intents.Intermediate;

/// <summary>
/// Handling of the cave man type enemy
/// This enemy can throw missiles in addition to the normal behavior shared by all enemies
/// </summary>
/// <remarks>
/// Making an enemy specific system for this one, because I found it annoying to make an 
/// common function handle them all, which are, by the way, different.
/// </remarks>
public class CavemanEnemySystem : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;

    public CavemanEnemySystem(WorldProvider wp)
    {
        this.wp = wp;
        
        cmd = new CommandBuffer();
    }

    /// <summary>
    /// Order matters: a due dig takes priority and ends the frame, so that frame has no missile
    /// attempt and no movement.
    /// </summary>
    private void Walk(Entity e, ref Transform tf, ref CavemanEnemy ce, ref HighLevelIntent hli, ref IntermediateLevelIntent ili, GameTime gt)
    {
        // The query below does not exclude Dead, so dead cavemen are filtered out here.
        if (e.Has<Dead>())
        {
            return;
        }

        Vector3 currentPosition = tf.Position;

        if (e.Has<DigCapability>())
        {
            ref var digCapability = ref e.Get<DigCapability>();
            // Strictly later than last dig plus cooldown; when exactly equal, the dig waits one
            // more frame.
            if (digCapability.LastDigTime + digCapability.DigCooldown < gt.TotalGameTime)
            {
                // The dig target is the best location toward the player from the continued
                // Dijkstra data.
                Vector3 deepestHit = wp.DijkstraContinued.GetBestLocation(currentPosition, TargetType.FindPlayer);

                // The cooldown restarts when the dig begins, not when it ends.
                digCapability.LastDigTime = gt.TotalGameTime;
                
                // Nothing in this method clears IsDigging. While it stays true, the check below
                // skips CommonMove.
                digCapability.IsDigging = true;
                
                ili.DigIntent.Ready = true;
                ili.DigIntent.TargetPosition = deepestHit;
                
                return;
            }
        }
        
        float gRange = ce.MissileRange;

        // Try to throw a missile
        if (ce.LastMissileTime + ce.MissileCooldown < gt.TotalGameTime)
        {

            if (CommonAIExtensions.CommonAttack(e, wp, currentPosition, ref hli, ref ili, gRange, WeaponType.Missile, gt))
            {
                // Like the ball enemy, a successful throw pushes the timer forward by a random
                // 1–1499 ms.
                ce.LastMissileTime = (gt.TotalGameTime + TimeSpan.FromMilliseconds(wp.Random.Next(1, 1500)));
            }
        }
        
        // A digging caveman can still throw missiles, but does not move.
        if (e.Has<DigCapability>() &&
            e.Get<DigCapability>().IsDigging)
        {
            return;
        }
        
        CommonAIExtensions.CommonMove(e, wp, currentPosition, ref hli, ref ili);
    }

    public void Update(GameTime gt)
    {
        var queryDescription = new QueryDescription().WithAll<
            Enemy,
            CavemanEnemy,
            HighLevelIntent,
            IntermediateLevelIntent
        >();

        wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy, ref Transform tf, ref CavemanEnemy ce, ref HighLevelIntent hli, ref IntermediateLevelIntent ili) =>
        {
            Walk(entity, ref tf, ref ce, ref hli, ref ili, gt);
        });
    }
}
