/*
 * Shared enemy decision helpers that fill an IntermediateLevelIntent from the world state.
 * CommonMove picks a pathfinding destination toward the player or the core and routes it into
 * either a roll or a walk intent. MeeleeAttack puts CommonAttack behind a per-entity cooldown.
 * CommonAttack scans the world for live players, cores, turrets and walls and picks an attack
 * target within range. Callers pass the intents by ref, so everything written here lands directly
 * on the entity's components for later systems to act on.
 */
using System;
using BrivaRix.Components;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Turrets;
using BrivaRix.Components.FSM.Capabilities;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using Arch.Core;
using Arch.Core.Extensions;

namespace BrivaRix.Systems.Enemies.Intents.Intermediate
{
    public static class CommonAIExtensions
    {
        public static void CommonMove(this Entity entity, WorldProvider wp, Vector3 position, ref HighLevelIntent hli, ref IntermediateLevelIntent ili)
        {
            // Any high-level intent other than Core, None included, sends the enemy toward the
            // player.
            var targetType = TargetType.FindPlayer;

            if (hli.IntentType == HighLevelIntentType.Core)
            {
                targetType = TargetType.FindCore;
            }

            var  walkTargetPosition = wp.DijkstraContinued.GetBestLocation(position, targetType);

            // Exactly one of the two movement intents is left Ready. An entity with RollCapability
            // never walks, and one without it never rolls; both use speed 3.
            if (entity.Has<RollCapability>())
            {
                ili.RollIntent.TargetPosition = walkTargetPosition;
                ili.RollIntent.Ready = true;
                ili.RollIntent.Speed = 3f;
                ili.WalkIntent.Ready = false;
            }
            else
            {
                ili.WalkIntent.TargetPosition = walkTargetPosition;
                ili.WalkIntent.Ready = true;
                ili.WalkIntent.Speed = 3f;
                ili.RollIntent.Ready = false;
            }
        }

        public static bool MeeleeAttack(this Entity entity, WorldProvider wp, Vector3 position, ref HighLevelIntent hli, ref IntermediateLevelIntent ili, float range, GameTime gt)
        {
            // A pending attack intent is left alone, and entities without MeeleeCapability never
            // melee.
            if (!ili.AttackIntent.Ready && entity.Has<MeeleeCapability>())
            {
                ref var mc = ref entity.Get<MeeleeCapability>();

                // The cooldown check is strict. With LastMeeleeTime at 10 s and MeeleeCooldown at
                // 2 s, the attack is allowed only once total game time passes 12 s.
                if (mc.LastMeeleeTime + mc.MeeleeCooldown < gt.TotalGameTime)
                {
                    var attackSuccess = CommonAttack(entity, wp, position, ref hli, ref ili, range, WeaponType.Meelee, gt);

                    if (attackSuccess)
                    {
                        // Only a successful attack restarts the cooldown. It is stamped slightly
                        // in the future by a random number of milliseconds from wp.Random.Next(1,
                        // 100), which staggers enemies that struck on the same frame.
                        mc.LastMeeleeTime = gt.TotalGameTime + TimeSpan.FromMilliseconds((double)wp.Random.Next(1, 100));
                    }
                    return attackSuccess;
                }
            }
            return false;
        }

        public static bool CommonAttack(this Entity entity, WorldProvider wp, Vector3 ep, ref HighLevelIntent hli, ref IntermediateLevelIntent ili, float range, WeaponType weaponType, GameTime gt)
        {
            var exitLoopEarly = false;
            var directEnemyTargetPosition = new Vector2(0, 0);

            // All distances are measured on the ground plane. XZ drops the height, so the Vector2
            // Y component holds world Z.
            var enemyPosition = ep.XZ();
            var playerPosition = Vector2.Zero;
            var corePosition = Vector2.Zero;
            var closestWallPosition = Vector2.Zero;
            var smallestWallDistance = float.MaxValue;
            var closestTowerPosition = Vector2.Zero;
            var smallestTowerDistance = float.MaxValue;

            // The local functions write into the captured locals above. If several living players
            // or cores match, the last one visited is kept.
            void ExtractPlayerFromEntity(Entity entity, ref Player player, ref Transform transform)
            {
                playerPosition = transform.Position.XZ();
            }

            void ExtractPlayerCoreFromEntity(Entity entity, ref BaseCore core, ref Transform transform)
            {
                corePosition = transform.Position.XZ();
            }

            // Towers and walls keep a running minimum. With none present their distance stays
            // float.MaxValue, which is never below range.
            void FindClosestTower(Entity entity, ref TurretIntent a, ref Transform transform)
            {
                var distanceToEnemy = Vector2.Distance(transform.Position.XZ(), enemyPosition);
                if (distanceToEnemy < smallestTowerDistance)
                {
                    smallestTowerDistance = distanceToEnemy;
                    closestTowerPosition = transform.Position.XZ();
                }
            }

            void GetClosestWallPosition(Entity entity, ref Wall wall, ref Transform transform)
            {
                var distanceToEnemy = Vector2.Distance(transform.Position.XZ(), enemyPosition);

                if (distanceToEnemy < smallestWallDistance)
                {
                    smallestWallDistance = distanceToEnemy;
                    closestWallPosition = transform.Position.XZ();
                }
            }

            QueryDescription qd = new QueryDescription()
                .WithAll<Player, Transform>()
                .WithNone<Dead>();

            wp.World.Query<Player, Transform>(in qd, ExtractPlayerFromEntity);

            qd = new QueryDescription()
                .WithAll<BaseCore, Transform>()
                .WithNone<Dead>();
            wp.World.Query<BaseCore, Transform>(in qd, ExtractPlayerCoreFromEntity);

            qd = new QueryDescription()
                .WithAll<TurretIntent, Transform>()
                .WithNone<Dead>();
            wp.World.Query<TurretIntent, Transform>(in qd, FindClosestTower);

            qd = new QueryDescription()
                .WithAll<Wall, Transform>()
                .WithNone<Dead>();
            wp.World.Query<Wall, Transform>(in qd, GetClosestWallPosition);

            var distancePlayerAndEnemy = Vector2.Distance(enemyPosition, playerPosition);
            var distanceCoreAndEnemy = Vector2.Distance(enemyPosition, corePosition);

            // Targets are ranked rather than compared. A player in range beats a core, which beats
            // the nearest wall, which beats the nearest tower, even when a lower-ranked target is
            // closer. Range is strict, so a target at exactly range is skipped.
            if (distancePlayerAndEnemy < range)
            {
                exitLoopEarly = true; directEnemyTargetPosition = playerPosition;
            }
            else if (distanceCoreAndEnemy < range)
            {
                exitLoopEarly = true; directEnemyTargetPosition = corePosition;
            }
            else if (smallestWallDistance < range)
            {
                exitLoopEarly = true; directEnemyTargetPosition = closestWallPosition;
            }
            else if (smallestTowerDistance < range)
            {
                exitLoopEarly = true; directEnemyTargetPosition = closestTowerPosition;
            }

            // A chosen target sitting exactly at the origin counts as no target: the intent is not
            // written and Ready ends false.
            if (exitLoopEarly && directEnemyTargetPosition != Vector2.Zero)
            {
                // The target is converted back to 3D at height 0, since only X and Z were kept.
                ili.AttackIntent.TargetPosition = new Vector3(directEnemyTargetPosition.X, 0, directEnemyTargetPosition.Y);
                ili.AttackIntent.WeaponType = weaponType;
            }
            // Ready is overwritten on every call, so a call that finds nothing clears an attack
            // intent set earlier.
            ili.AttackIntent.Ready = exitLoopEarly && directEnemyTargetPosition != Vector2.Zero;

            return ili.AttackIntent.Ready;
        }
    }
}
