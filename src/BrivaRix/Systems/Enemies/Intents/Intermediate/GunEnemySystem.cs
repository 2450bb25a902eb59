/*
 * Fires enemy shots from each living GunEnemy at a nearby player whenever its cooldown allows. It
 * does nothing outside an active battle or in the menu background and cinematic levels.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Enemies.Intents.Intermediate
{
    public class GunEnemySystem : Updateable
    {
        private WorldProvider wp;
        public GunEnemySystem(WorldProvider wp)
        {
            this.wp = wp;
        }

        public void Update(GameTime gt)
        {
            if (!wp.ActiveBattle)
            {
                return;
            }

            if (wp.Level is MainMenuBackgroundLevel || wp.Level is CinematicLevel)
            {
                return;
            }

            var dt = gt.GetDeltaTime();

            void ProcessEntity(Entity e, ref Components.Transform tf, ref GunEnemy ge)
            {
                // The cooldown drains every frame before the ready check, whether or not a player
                // is near.
                ge.ShotCooldown.Reduce(dt);

                if (!ge.ShotCooldown.Ready())
                {
                    return;
                }

                var (entity, closestPlayerPosition) = wp.FindPlayerEntity(tf.Position, 10f);

                // With no player found, the cooldown is not reset, so the enemy tries again next
                // frame and fires as soon as a player appears.
                if (entity == Entity.Null) return;

                ge.ShotCooldown.Reset();
                wp.Archetype.Shot.CreateEnemyShot(tf.Position, closestPlayerPosition);
                return;

            }
            var queryDescription = new QueryDescription()
                .WithAll<Transform, GunEnemy>()
                .WithNone<Dead>();

            wp.World.Query<Components.Transform, GunEnemy>(in queryDescription, ProcessEntity);
        }
    }
}
