/*
 * Each frame, gives basic enemies a melee attack attempt and then movement toward their target,
 * using the shared helpers in CommonAIExtensions.
 */
using Arch;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Enemies.Intents.Intermediate
{
    public class SimpleEnemySystem : Updateable
    {
        private WorldProvider wp;
        public SimpleEnemySystem(WorldProvider wp)
        {
            this.wp = wp;
        }

        private void Walk(Entity entity, ref Enemy enemy, ref Transform tf, ref SimpleEnemy simpleEnemy, ref HighLevelIntent hli, ref IntermediateLevelIntent ili, GameTime gt)
        {
            var enemyPosition = tf.Position;
            // The SimpleEnemy's GrenadeRange value is what gets passed as the melee range.
            var enemyTargetRange = simpleEnemy.GrenadeRange;

            if (hli.IntentType == HighLevelIntentType.None)
            {
                return;
            }

            // A pending attack intent is not recomputed. MeeleeAttack's return value is ignored
            // because the method writes the intent itself.
            if (!ili.AttackIntent.Ready)
            {
                CommonAIExtensions.MeeleeAttack(entity, wp, enemyPosition, ref hli, ref ili, enemyTargetRange, gt);
            }
            // Movement is set every frame regardless of attacking, so the enemy keeps walking or
            // rolling while it strikes.
            CommonAIExtensions.CommonMove(entity, wp, enemyPosition, ref hli, ref ili);
        }

        public void Update(GameTime gt)
        {
            var queryDescription = new QueryDescription()
                .WithAll<Enemy, Transform, SimpleEnemy, HighLevelIntent, IntermediateLevelIntent>()
                .WithNone<Dead>();

            wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy, ref Transform tf, ref SimpleEnemy simpleEnemy, ref HighLevelIntent hli, ref IntermediateLevelIntent ili) => Walk(entity, ref enemy, ref tf, ref simpleEnemy, ref hli, ref ili, gt));
        }
    }
}
