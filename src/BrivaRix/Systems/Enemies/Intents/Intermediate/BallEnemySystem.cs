using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;
using System;
using GameTime = Microsoft.Xna.Framework.GameTime;

namespace BrivaRix.Systems.Enemies.Intents.Intermediate
{
    /// <summary>
    /// Handling of the ball (pomegranate) type enemy
    /// This enemy walks much faster and throws more grenades in comparison to other enemies
    /// </summary>
    public class BallEnemySystem : Updateable
    {
        /// <summary>
        /// Assigned once in the constructor and used for the world, random numbers and attack
        /// helpers.
        /// </summary>
        private WorldProvider wp;

        public BallEnemySystem(WorldProvider wp)
        {
            this.wp = wp;
        }

        /// <summary>
        /// Depending on distance and target thinks what to do
        /// </summary>
        private void ProcessEnemy(
            Entity entity,
            ref Enemy enemy,
            ref Transform tf,
            ref BallEnemy simpleEnemy,
            ref HighLevelIntent hli,
            ref IntermediateLevelIntent ili,
            GameTime gt)
        {
            if (entity.Has<Dead>())
            {
                return;
            }

            Vector3 currentPosition = tf.Position;
            // The grenade range is also passed to the melee attempt below as its reach.
            var gRange = simpleEnemy.GrenadeRange;

            // Try to throw a pomegranite grenade
            if (simpleEnemy.LastGrenadeTime + simpleEnemy.GrenadeCooldown < gt.TotalGameTime)
            {

                // if you can throw a grenade at the player, do
                if (CommonAIExtensions.CommonAttack(entity, wp, currentPosition, ref hli, ref ili, gRange, WeaponType.Grenade, gt))
                {
                    // Only a throw that actually happened moves the timer, so a failed attempt is
                    // retried next frame. Random.Next(1, 1500) adds 1–1499 ms, so with a 3 s
                    // cooldown and a roll of 500 the next throw is allowed no sooner than 3.5 s
                    // later.
                    simpleEnemy.LastGrenadeTime = (gt.TotalGameTime + TimeSpan.FromMilliseconds(wp.Random.Next(1, 1500)));
                } 
            }

            // Try to walk towards the target if there is no intention to throw
            if (!ili.AttackIntent.Ready)
            {
                // try to try to meelee attack nearby player instead!
                CommonAIExtensions.MeeleeAttack(entity, wp, currentPosition, ref hli, ref ili, gRange, gt);
            }

            // Movement runs every frame, whether or not an attack was started above.
            CommonAIExtensions.CommonMove(entity, wp, currentPosition, ref hli, ref ili);
        }

        public void Update(GameTime gt)
        {
            // Dead enemies are left out here, so ProcessEnemy only sees living ones when called
            // from Update.
            var queryDescription = new QueryDescription().WithAll<
                Enemy,
                Transform,
                BallEnemy,
                HighLevelIntent,
                IntermediateLevelIntent
            >().WithNone<Dead>();


            wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy, ref Transform tf, ref BallEnemy be, ref HighLevelIntent hli, ref IntermediateLevelIntent ili) =>
            {
                ProcessEnemy(entity, ref enemy, ref tf, ref be, ref hli, ref ili, gt);
            });
        }
    }
}
