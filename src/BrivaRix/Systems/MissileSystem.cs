/*
 * Steers homing missiles through three timed phases and turns each one into an instant grenade
 * explosion when it reaches the ground. Each frame a missile emits an exhaust particle, updates
 * its last known target position when the target is alive and has a Transform, and turns to face
 * along its velocity. Missiles are destroyed through the command buffer, which is played back
 * after the query.
 */
using System;
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Components.Weapons;
using BrivaRix.Scripts;
using Microsoft.Xna.Framework;
using Arch.Core.Extensions;

namespace BrivaRix.Systems;

public class MissileSystem : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;

    public MissileSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gt)
    {
        QueryDescription query = new QueryDescription().WithAll<Missile, Inertia, Transform, TimeAlive, Forces>();
        wp.World.Query(query, (Entity entity, ref Missile mi, ref Inertia i, ref Transform tf, ref TimeAlive ta, ref Forces f) =>
        {
            wp.Archetype.Particle.CreateExhaust(tf.Position, 0, 0);

            // A dead target, or one without a Transform, leaves the missile flying toward where
            // the target was last seen.
            if(wp.World.IsAlive(mi.Target) && wp.World.Has<Transform>(mi.Target))
                mi.LastKnownTargetPosition = wp.World.Get<Transform>(mi.Target).Position;

            var target = mi.LastKnownTargetPosition;

            tf.Rotation = Vector3Extension.RotationTowards(Vector3.Forward, i.Velocity);

            var forceScalar = 6.0f;

            // Under 1 s the missile climbs with an upward force of 6. From 1 s to 4 s it adds a
            // force of 6 toward the target. After that, its velocity is steered directly.
            if (ta.Millis < 1000)
            {
                f.Force += Vector3.Up * forceScalar;
            }else if(ta.Millis < 4000)
            {
                var direction = target - tf.Position;
                direction.Normalize();
                f.Force += direction * forceScalar;
            }
            else
            {
                if (tf.Position.Y > 0)
                {
                    var direction = target - tf.Position;

                    // Within 20 units the vertical pull grows by 5% and horizontal speed drops by
                    // 3% per frame.
                    if (Vector3.Distance(target, tf.Position) < 20f)
                    {
                        direction.Y *= 1.05f;
                        i.Velocity.X*= 0.97f;
                        i.Velocity.Z*= 0.97f;
                    }

                    // Normalizing happens before the axis scaling below, so the final direction is
                    // not of unit length.
                    direction.Normalize();


                    float powerMultiplier = 7.0f;
                    var distToTarget2D = Vector3.Distance(new Vector3(target.X, 0.0f, target.Z),
                        new Vector3(tf.Position.X, 0.0f, tf.Position.Z));

                    var distUntilCorrectHeight = 5;
                    // Within 5 units horizontally the missile keeps full vertical weight with a
                    // multiplier of 10. Farther out, vertical is cut to 0.3 and horizontal raised
                    // 1.5 times, so it closes distance along a flatter path.
                    if (distToTarget2D < distUntilCorrectHeight)
                    {
                        direction.Y *= 1.00f;
                        powerMultiplier = 10f;
                    }
                    else
                    {
                        direction.Y *= 0.3f;
                        direction.X *= 1.5f;
                        direction.Z *= 1.5f;
                    }
                    // Velocity decays by 2% per frame, then gains direction times 6 times the
                    // multiplier per second, e.g. 42 with a multiplier of 7.
                    i.Velocity = i.Velocity * 0.98f;
                    i.Velocity += direction * forceScalar * powerMultiplier * gt.GetDeltaTime();
                }
                else
                {
                    // At or below Y 0 the missile spawns a grenade with zero velocity and
                    // TimeOfExplosion 0. The grenade keeps the missile's Damage target type, or
                    // All if it has no Damage.
                    var targetType = DamageTargetType.All;
                    if (entity.Has<Damage>())
                    {
                        var damageComponent = entity.Get<Damage>();
                        targetType = damageComponent.TargetType;
                    }
                    var nadeSettings = new GrenadeSettings(tf.Position) { TimeOfExplosion = 0, DamageTargetType = targetType};
                    wp.Archetype.Grenade.CreateByVelocity(tf.Position, Vector3.Zero, nadeSettings);
                    cmd.Destroy(entity);
                }
            }

        });

        cmd.Playback(wp.World);
    }
} 
