/*
 * Drives the self-destructing enemy. While untriggered it walks toward its target, and it arms
 * itself when it reaches that target or appears stuck. Once armed it counts down a fuse, blinks
 * its child meshes, and finally replaces itself with a Bomb entity. Entity removal and the beeping
 * Sound are queued on a CommandBuffer that Update plays back after the query, while the bomb and
 * the warning light are created on the world immediately. A second pass in Update darkens the
 * LaBombaDiGiorgio child mesh of each triggered parent as the fuse burns.
 */
using System;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Enemies.Intents.Intermediate
{
    public class GiorgioLaBombaSystem : Updateable
    {
        private WorldProvider wp;
        /// <summary>
        /// Collects structural changes made during the query; they take effect only at Playback in
        /// Update.
        /// </summary>
        private CommandBuffer cmd;
        public GiorgioLaBombaSystem(WorldProvider wp)
        {
            this.wp = wp;
            cmd = new CommandBuffer(Core.BufferSize);
        }

        private void Walk(Entity entity, ref Enemy enemy, ref Transform tf, ref GiorgioLaBombaEnemy bke, ref HighLevelIntent hli, ref IntermediateLevelIntent ili, ref TimeAlive ta, GameTime gt)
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

            // Once triggered, the enemy stops issuing movement and only advances its fuse.
            if (bke.Triggered)
            {
                // The fuse accumulates each frame's elapsed game time in seconds.
                bke.CurrentFuseTimeInSeconds += (float)gt.ElapsedGameTime.TotalSeconds;

                if (bke.CurrentFuseTimeInSeconds >= bke.TotalFuseTimeInSeconds)
                {
                    // Destruction is deferred to the buffer, but the Bomb at the same position is
                    // created right away, so both exist until Playback.
                    cmd.Destroy(in entity);

                    wp.World.Create(
                        new Transform(enemyPosition),
                        new Bomb
                    {
                        Damage = 75,
                        Radius = 4,
                        TimeOfExplosion = 0
                    },
                        new TimeAlive()
                    );
                    return;
                }
                else
                {
                    // Times are converted to whole milliseconds so the blink can use integer
                    // modulo.
                    var currentFuseTime = (int)(bke.CurrentFuseTimeInSeconds * 1000);
                    var totalBlinkTime = (int)(bke.TotalFuseTimeInSeconds * 1000);
                    // Runs over every Parent/MeshColor entity and changes only the children of
                    // this enemy.
                    void SetMeshColor(Entity e, ref Parent pa, ref MeshColor mc)
                    {
                        if (pa.ParentEntity == entity)
                        {
                            var t = ((float)currentFuseTime / (float)totalBlinkTime);

                            // Both ends are 250, so the blink period is 250 ms at every point of
                            // the fuse.
                            var interval = (int)MathHelper.Lerp(250, 250, t);

                            // Example: 300 ms into the fuse gives 300 % 250 = 50, doubled to 100,
                            // which falls in the rising half, so intensity is Lerp(0, 3, 0.4) =
                            // 1.2. At 200 ms the doubled value of 400 falls in the falling half
                            // with progress 0.6, which also gives 1.2.
                            var normalizedBlinkTime = currentFuseTime % interval;
                            var cycleTime = normalizedBlinkTime * 2;

                            if (cycleTime < interval)
                            {
                                var progress = (float)cycleTime / (float)interval;
                                mc.EmissiveIntensity = MathHelper.Lerp(0, 3, progress);
                            }
                            else
                            {
                                var progress = (float)(cycleTime - interval) / (float)interval;
                                mc.EmissiveIntensity = MathHelper.Lerp(3, 0, progress);
                            }
                        }
                    }

                    var qb = new QueryDescription()
                        .WithAll<Parent, MeshColor>();

                    wp.World.Query<Parent, MeshColor>(in qb, SetMeshColor);
                }
            }
            else
            {
                // CommonMove runs first, but the lines after it overwrite its walk intent with
                // speed 2 and always turn rolling off. As a result, this enemy walks even if it
                // has RollCapability.
                CommonAIExtensions.CommonMove(entity, wp, enemyPosition, ref hli, ref ili);
                var targetType = TargetType.FindPlayer;

                if (hli.IntentType == HighLevelIntentType.Core)
                {
                    targetType = TargetType.FindCore;
                }

                var walkTargetPosition = wp.DijkstraContinued.GetBestLocation(enemyPosition, targetType);

                ili.WalkIntent.TargetPosition = walkTargetPosition;
                ili.WalkIntent.Ready = true;
                ili.WalkIntent.Speed = 2f;
                ili.RollIntent.Ready = false;

                // The enemy arms when it is within 0.1 of the pathfinding destination. After its
                // first 500 ms alive, it also arms when it moved less than a tenth of the frame's
                // delta time since the last frame and a 5% roll for that frame succeeds.
                if (Vector3.Distance(enemyPosition, walkTargetPosition) < 0.1f ||
                    ((ta.Millis > 500 && Vector3.DistanceSquared(bke.LastPosition, tf.Position) < MathF.Pow(gt.GetDeltaTime() * 0.1f, 2)) && 
                    new Random().NextDouble() < 0.05000000074505806))
                {
                    bke.Triggered = true;

                    ili.WalkIntent.Ready = false;

                    // The red warning light carries a TimeOfDeath equal to the fuse length in
                    // milliseconds and blinks every 500 ms.
                    var pointLight = wp.World.Create(
                        new PointLight
                        {
                            LightColor = new Color(255, 0, 0),
                            LightIntensity = 2f,
                            LightRadius = 5f,
                        },
                        new Transform { Position = enemyPosition },
                        new TimeOfDeath { DeadAt = (int)(bke.TotalFuseTimeInSeconds * 1000) },
                        new LightBlink { IntervalInMs = 500, MaxIntensity = 2f, MinIntensity = 0f }
                    );

                    cmd.Add(entity, new Sound()
                    {
                        SoundEffect = SoundEffectEnum.GiorgioBeeping,
                        Is3D = true,
                        PlayEffect = true
                    });
                }
            }

            // Recorded on every frame that reaches this point, giving the stuck check its previous
            // position; frames that return early skip it.
            bke.LastPosition = tf.Position;
        }

        public void Update(GameTime gt)
        {
            var queryDescription = new QueryDescription()
                .WithAll<Enemy, Transform, GiorgioLaBombaEnemy, HighLevelIntent, IntermediateLevelIntent, TimeAlive>()
                .WithNone<Dead>();

            wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy, ref Transform tf, ref GiorgioLaBombaEnemy bke, ref HighLevelIntent hli, ref IntermediateLevelIntent ili, ref TimeAlive ta) => Walk(entity, ref enemy, ref tf, ref bke, ref hli, ref ili, ref ta, gt));

            // Applies the queued destroys and sounds before the second pass reads parent entities.
            cmd.Playback(wp.World);

            queryDescription = new QueryDescription()
                .WithAll<Parent, LaBombaDiGiorgio, MeshColor>()
                .WithNone<Dead>();

            wp.World.Query(in queryDescription,
            static (Entity e, ref Parent pa, ref LaBombaDiGiorgio a, ref MeshColor mc) =>
            {
                if (!pa.ParentEntity.IsAlive())
                {
                    return;
                }
                var parent = pa.ParentEntity;
                if (!parent.Has<GiorgioLaBombaEnemy>())
                {
                    return;
                }
                var giorgio = parent.Get<GiorgioLaBombaEnemy>();
                if (!giorgio.Triggered)
                {
                    return;
                }
                // The color reaches black at 0.5 s of fuse; for example, 0.25 s gives a halfway
                // grey.
                mc.Color = Color.Lerp(Color.White, Color.Black, giorgio.CurrentFuseTimeInSeconds / 0.5f);
            });
        }
    }
}
