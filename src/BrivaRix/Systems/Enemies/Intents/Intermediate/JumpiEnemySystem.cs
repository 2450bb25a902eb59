/*
 * Controls jumping enemies. Each frame it may start a jump toward the player's pathfinding
 * destination and throw a PomeGrenade through CommonAttack when off cooldown. It falls back to
 * CommonMove only when the enemy is not mid-jump.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.FSM.Capabilities;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Enemies.Intents.Intermediate
{
    public class JumpiEnemySystem : Updateable
    {
        private WorldProvider wp;
        public JumpiEnemySystem(WorldProvider wp)
        {
            this.wp = wp;
        }

        private void ProcessEntity(Entity entity, ref Components.Transform tf, ref JumpiEnemy jumpiEnemy, ref HighLevelIntent hli, ref IntermediateLevelIntent ili, GameTime gt)
        {
            if (entity.Has<Dead>())
            {
                return;
            }
            if (hli.IntentType == HighLevelIntentType.None)
            {
                return;
            }

            var enemyPosition = tf.Position;

            if (entity.Has<JumpCapability>())
            {
                ref var jc = ref entity.Get<JumpCapability>();
                // A jump starts only after the cooldown and only when the destination is more than
                // 3 units away; closer targets are walked to instead.
                if (jc.LastJumpTime + jc.JumpCooldown < gt.TotalGameTime)
                {
                    var walkTargetPosition = wp.DijkstraContinued.GetBestLocation(enemyPosition, TargetType.FindPlayer);

                    if (Vector3.Distance(enemyPosition, walkTargetPosition) > 3f)
                    {
                        jc.LastJumpTime = gt.TotalGameTime;
                        jc.IsJumping = true;
                        ili.JumpIntent.Ready = true;
                        ili.JumpIntent.TargetPosition = walkTargetPosition;
                    }
                }
                // Landing is inferred: the flag clears once the enemy is below height 0.2 and at
                // least 1000 ms have passed since the jump began. The time condition keeps the low
                // starting height from ending the jump at once.
                if (jc.IsJumping && enemyPosition.Y < 0.2f && jc.LastJumpTime + TimeSpan.FromMilliseconds(1000) < gt.TotalGameTime)
                {
                    jc.IsJumping = false;
                }
            }

            var jumpiEnemyPomeGrenadeRange = jumpiEnemy.PomeGrenadeRange;
            // The cooldown is checked first, so CommonAttack's world scan runs only when a grenade
            // is allowed. A failed attack leaves the last-throw time unchanged.
            if (
                jumpiEnemy.LastPomeGrenadeTime + jumpiEnemy.PomeGrenadeCooldown < gt.TotalGameTime &&
                CommonAIExtensions.CommonAttack(entity, wp, enemyPosition, ref hli, ref ili, jumpiEnemyPomeGrenadeRange, WeaponType.PomeGrenade, gt)
                )
            {
                // Success pushes the last-throw time into the future by wp.Random.Next(1, 1000)
                // milliseconds, which lengthens the next wait.
                jumpiEnemy.LastPomeGrenadeTime = gt.TotalGameTime + TimeSpan.FromMilliseconds((double)wp.Random.Next(1, 1000));
            }

            // Movement intents are not refreshed while airborne, so walking does not compete with
            // the jump intent.
            if (entity.Has<JumpCapability>() && entity.Get<JumpCapability>().IsJumping)
            {
                return;
            }

            CommonAIExtensions.CommonMove(entity, wp, enemyPosition, ref hli, ref ili);
        }

        public void Update(GameTime gt)
        {
            var queryDescription = new QueryDescription().WithAll<Enemy, JumpiEnemy, HighLevelIntent, IntermediateLevelIntent>();
            wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy, ref Components.Transform tf, ref JumpiEnemy je, ref HighLevelIntent hli, ref IntermediateLevelIntent ili) => ProcessEntity(entity, ref tf, ref je, ref hli, ref ili, gt));
        }
    }
}
