/*
 * Drives every splitter enemy not marked Dead on each update. An enemy with health left tries a
 * melee attack at range 1.5 and then moves according to its intents. One whose Health is at zero
 * or below instead spawns four copies around its position, each with half its max health and a
 * split level one lower. Copies stop appearing once the level reaches zero.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Enemies.Intents;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Enemies.Intents.Intermediate;

public class SplitterEnemySystem : Updateable
{
    private WorldProvider wp;

    public SplitterEnemySystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    private void Walk(Entity entity, ref Enemy enemy, ref Transform tf, ref SplitterEnemy splitterEnemy,
        ref HighLevelIntent hli, ref IntermediateLevelIntent ili, GameTime gt)
    {
        var pos = tf.Position;

        // With no high-level intent, the enemy neither attacks nor moves.
        if (hli.IntentType == HighLevelIntentType.None)
            return;

        // The attack is tried before the move, with the position taken before this update's
        // movement.
        entity.MeeleeAttack(wp, pos, ref hli, ref ili, range: 1.5f, gt);

        var ready = ili.AttackIntent.Ready;

        entity.CommonMove(wp, pos, ref hli, ref ili);
    }

    public void Update(GameTime gt)
    {
        var queryDescription = new QueryDescription()
            .WithAll<Enemy, Transform, SplitterEnemy, HighLevelIntent, IntermediateLevelIntent>()
            .WithNone<Dead>();

        wp.World.Query(in queryDescription,
            (Entity entity, ref Enemy enemy, ref Transform tf, ref SplitterEnemy se, ref HighLevelIntent hli,
                ref IntermediateLevelIntent ili) =>
            {
                if (entity.Has<Health>() && entity.Get<Health>().Current <= 0)
                {
                    if (!entity.Has<Dead>())
                    {
                        var maxHealth = entity.Get<Health>().Max;
                        SpawnCopies(tf.Position, se, maxHealth);
                    }

                    return;
                }

                Walk(entity, ref enemy, ref tf, ref se, ref hli, ref ili, gt);
            });
    }

    private void SpawnCopies(Vector3 position, SplitterEnemy se, int maxHealth)
    {
        // Level zero is the last generation and does not split.
        if (se.SplitLevel <= 0)
            return;

        for (int i = 0; i < 4; i++)
        {
            // The cast truncates to 0, 1 or 2, so each offset is -1.5, -0.5 or 0.5 units, and Y is
            // placed at 0.
            float offsetX = position.X + ((int)(wp.Random.NextDouble() * 3)) - 1.5f;
            float offsetZ = position.Z + ((int)(wp.Random.NextDouble() * 3)) - 1.5f;
            var spawnPos = new Vector3(offsetX, 0f, offsetZ);

            // The ratio uses the parent's level: level 2 of 3 gives about 0.67, while the copies
            // get level 1.
            float splitLevelRatio = se.SplitLevel / (float)se.SplitTotalLevels;

            // Integer halving: a max health of 7 gives copies 3, and 1 gives 0.
            wp.Archetype.Enemy.CreateSplitterEnemy(spawnPos, maxHealth / 2, se.SplitLevel - 1, se.SplitTotalLevels,
                splitLevelRatio);
        }
    }
}
