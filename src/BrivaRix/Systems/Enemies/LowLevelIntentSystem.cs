/*
 * While a battle is active, each update walks every enemy's intermediate intents and executes the
 * ready ones in a fixed order: attack, jump, dig, walk, roll. Attack, jump, walk and roll flags
 * are cleared after one execution, so upstream systems must raise them again to repeat. Dig is the
 * exception: its flag is cleared only by Dig itself, so digging runs over many frames. Jump and
 * roll write Inertia velocity directly, walk only adds to Forces, and dig moves the Transform
 * without physics.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.FSM.Capabilities;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Weapons;
using Microsoft.Xna.Framework;
using GameTime = Microsoft.Xna.Framework.GameTime;
using ParticleEffect = BrivaRix.Components.ParticleEffect;

namespace BrivaRix.Systems.Enemies;

/// <summary>
/// Takes care of the lowest level of enemy intents (intermediate level intents) and actually moves the enemies
/// </summary>
public class LowLevelIntentSystem : Updateable
{
    private WorldProvider wp;

    public LowLevelIntentSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    /// <summary>
    /// Uses the second item of the helper's result as the launch velocity, passing π/4 ÷ 1.5 = π/6
    /// as the third argument.
    /// </summary>
    private void Jump(Entity entity, ref Enemy enemy, ref Transform tf, ref JumpIntent ji, GameTime gameTime)
    {
        Vector3 fromPos = tf.Position;
        Vector3 target = ji.TargetPosition;

        Console.WriteLine("Jumping to " + target + " from " + fromPos);

        // I don't really know the trajectory this function calculates, but it works for this
        Vector3 velocity = Helper.GetDistanceAndVelocity(fromPos, target, MathHelper.PiOver4 / 1.50f).Item2;

        Console.WriteLine("Jump velocity: " + velocity);

        tf.Position.Y += 0.3f;

        // Gravity and Forces are added only when missing, so an enemy that has jumped before keeps
        // its existing components.
        if (!entity.Has<Gravity>())
        {
            entity.Add<Gravity>(new Gravity());
        }

        if (!entity.Has<Forces>())
        {
            entity.Add<Forces>(new Forces());
        }

        // The previous velocity is overwritten, not added to, so any motion before the jump is
        // discarded.
        if (entity.Has<Inertia>())
        {
            // modify
            entity.Get<Inertia>().Velocity = velocity;
        }
        else
        {
            entity.Add(new Inertia()
            {
                Velocity = velocity
            });
        }
    }

    /// <summary>
    /// Pushes the enemy by adding force rather than setting velocity, and reads Forces without
    /// checking for it, so the entity must already have that component.
    /// </summary>
    private void Walk(Entity entity, ref Enemy enemy, ref Transform tf, ref WalkIntent wi, GameTime gt)
    {
        Vector3 currentPos = tf.Position;
        Vector3 target = wi.TargetPosition;

        // within a certain threshold don't move
        if (Vector3.Distance(currentPos, target) < 0.1f)
        {
            return;
        }

        Vector3 direction = Helper.GetDirection(currentPos, target);
        // Dropping Y and renormalizing keeps the push horizontal at unit length even when the
        // target is higher or lower.
        direction.Y = 0;
        direction.Normalize();

        // Yaw comes only from the X and Z difference; a target straight along +Z gives atan2(1, 0)
        // = π/2, applied as -π/2.
        float yaw = (float)Math.Atan2(target.Z - currentPos.Z, target.X - currentPos.X);
        tf.Rotation = Quaternion.CreateFromYawPitchRoll(-yaw, 0, 0);

        // The force is 5 × Speed along the direction, for example 10 for a Speed of 2.
        entity.Get<Forces>().Force += 5 * wi.Speed * direction;
    }

    /// <summary>
    /// Computes a per-frame displacement, then divides by the frame time again to store it as a
    /// velocity, and spins the mesh to match the distance covered.
    /// </summary>
    private void Roll(Entity entity, ref Enemy enemy, ref Transform tf, ref RollIntent ri, GameTime gt)
    {
        Vector3 currentPosition = tf.Position;
        Vector3 targetPosition = ri.TargetPosition;

        if (Vector3.Distance(currentPosition, targetPosition) < 0.1f)
        {
            return;
        }

        Vector3 directionVector = Helper.GetDirection(currentPosition, targetPosition);
        Vector3 movementVector = directionVector * ri.Speed * (float)gt.ElapsedGameTime.TotalSeconds;
        // A NaN in any component stops this frame's roll before it can reach the rotation or the
        // velocity.
        if (float.IsNaN(movementVector.X) || float.IsNaN(movementVector.Y) || float.IsNaN(movementVector.Z))
        {
            return;
        }

        var radius = 0.5f;
        var deltaTime = (float)gt.ElapsedGameTime.TotalSeconds;

        // I have to stop it from flying into other directions
        Vector3 rotationAxis = Vector3.Cross(Vector3.Up, directionVector);

        // crossproduct of collinear vectors is zero, so we have to handle that case
        if (rotationAxis == Vector3.Zero)
        {
            rotationAxis = Vector3.Right;
        }
        else
        {
            rotationAxis.Normalize();
        }

        // Rolling angle is arc length over radius: Speed 1, radius 0.5 and a 0.016 s frame give
        // 0.032 radians.
        var rotationAngle = ri.Speed / radius * deltaTime;

        // Rotate the ball in the direction of movement
        Quaternion currentRotation = tf.Rotation;
        Quaternion rotationDelta = Quaternion.CreateFromAxisAngle(rotationAxis, rotationAngle);
        tf.Rotation = Quaternion.Concatenate(currentRotation, rotationDelta);

        // Height and scale are pinned on every rolling frame, overriding any vertical motion from
        // physics.
        tf.Position.Y = 0.5f;
        tf.Scale = Vector3.One * 0.5f;
        
        var velocity = movementVector / deltaTime;
        
        if(entity.Has<Inertia>())
        {
            // modify
            entity.Get<Inertia>().Velocity = velocity;
        }
        else
        {
            entity.Add(new Inertia()
            {
                Velocity = velocity
            });
        }
    }

    /// <summary>
    /// Moves the entity straight toward the target at DigSpeed and spawns 50 particles around it
    /// every frame until it arrives within 0.1.
    /// </summary>
    private void Dig(Entity entity, ref Enemy enemy, ref Transform tf, ref DigIntent di, GameTime gt)
    {
        if (!entity.Has<DigCapability>())
        {
            // Without DigCapability the intent is dropped so this method is not called again each
            // frame.
            di.Ready = false;
            Console.WriteLine("Digging stopped, no dig capability");
            return;
        }
        
        Vector3 currentPosition = tf.Position;
        Vector3 targetPosition = di.TargetPosition;
        Vector3 directionVector = Helper.GetDirection(currentPosition, targetPosition);
        float distance = Vector3.Distance(currentPosition, targetPosition);
        ref var digCapability = ref entity.Get<DigCapability>();

        if (distance < 0.1f)
        {
            // On arrival the intent and IsDigging are cleared and LastDigTime restarts the dig
            // cooldown from this moment.
            di.Ready = false;
            digCapability.IsDigging = false;
            digCapability.LastDigTime = gt.TotalGameTime;
            return;
        }

        var movementVector = directionVector * digCapability.DigSpeed * (float)gt.ElapsedGameTime.TotalSeconds;
        if (float.IsNaN(movementVector.X) || float.IsNaN(movementVector.Y) || float.IsNaN(movementVector.Z))
        {
            return;
        }
        
        tf.Position += movementVector;
        
        for (int i = 0; i < 50; i++)
        {
            // Offsets are only positive: X and Z gain 0.1 to 0.9, and Y is set to 0.2 to 0.8
            // regardless of the entity's height.
            var position = new Vector3(tf.Position.X + wp.Random.Next(1, 10) * 0.1f,
                (wp.Random.Next(1, 5) * 0.2f), tf.Position.Z + wp.Random.Next(1, 10) * 0.1f);

            // Channels fall in 150–199, 100–149 and 50–99, since Next excludes its upper bound.
            var color =
                new Color(wp.Random.Next(150, 200), wp.Random.Next(100, 150), wp.Random.Next(50, 100));

            // Particles live 3500 to 6499 ms at scale 0.1 or 0.2.
            wp.World.Create(NamedMesh.UntexturedCube, new ParticleEffect
            {
                Type = ParticleType.Damage,
                VelocityVector = Vector3.Zero,
                LifespanInMs = wp.Random.Next(3500, 6500),
                AgeInMs = 0
            }, new Transform()
            {
                Scale = Vector3.One * .1f * wp.Random.Next(1, 3),
                
                Position = position,
            }, new MeshColor()
            {
                Color = color
            });
        }
    }

    /// <summary>
    /// Spawns the projectile or applies the hit for the intent's weapon type from a point slightly
    /// above the enemy.
    /// </summary>
    private void Attack(Entity entity, ref Enemy enemy, ref Transform tf, ref AttackIntent ai, GameTime gt)
    {
        Vector3 fromPos = tf.Position;
        fromPos.Y += 0.2f; //so it does not intersect with other objects
        Vector3 toPos = ai.TargetPosition;

        switch (ai.WeaponType)
        {
            case WeaponType.Grenade:
                GrenadeSettings grenadeSettings = new GrenadeSettings(fromPos)
                {
                    Damage = enemy.AttackStrength,
                    TimeOfExplosion = 3000,
                    ColorFrom = Color.Green,
                    ColorTo = Color.Yellow,
                    DamageTargetType = DamageTargetType.Player
                };

                wp.Archetype.Grenade.CreateByTargetPosition(fromPos, toPos, grenadeSettings);
                break;
            // Melee ignores the intent's target and enemy.AttackStrength: it deals a fixed 5
            // damage to every living non-enemy, non-prop entity with Health within 1.5 units,
            // measured on the ground plane.
            case WeaponType.Meelee:
                fromPos.Y = 0;
                var queryDescription = new QueryDescription().WithAll<Health, Transform>().WithNone<Dead, Enemy, Prop>();
                wp.World.Query(in queryDescription, (Entity entity, ref Health health, ref Transform transform) =>
                {
                    Vector3 pos = transform.Position;
                    pos.Y = 0;
                    if (Vector3.Distance(fromPos, pos) < 1.5f)
                    {
                        health.DoDamage(5);
                    }
                });
                break;
            case WeaponType.PomeGrenade:
                wp.Archetype.PomeGrenade.Create(fromPos, toPos, Color.Purple, DamageTargetType.Player);
                break;
            case WeaponType.Missile:
                // If several players match, the last one queried is used; if none does,
                // Entity.Null is passed to the missile.
                Entity player = Entity.Null;
                var queryDescription2 = new QueryDescription().WithAll<Player, Transform>().WithNone<Dead>();
                wp.World.Query(in queryDescription2, (Entity entity, ref Player playerComponent, ref Transform transform) =>
                {
                    player = entity;
                });
                wp.Archetype.Missile.Create(fromPos, toPos, player, DamageTargetType.Player);
                break;
            default:
                // Any weapon type without a case throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Either does nothing or behaves as the chosen (hehe) intent type dicates
    /// </summary>
    public void Update(GameTime gt)
    {
        // Outside a battle nothing is cleared either, so ready flags wait until the battle starts.
        if (!wp.ActiveBattle)
        {
            return;
        }
        
        var queryDescription = new QueryDescription().WithAll<Enemy, Transform, IntermediateLevelIntent>();
        wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy, ref Transform tf, ref IntermediateLevelIntent ili) =>
        {
            if (ili.AttackIntent.Ready)
            {
                Attack(entity, ref enemy, ref tf, ref ili.AttackIntent, gt);
                ili.AttackIntent.Ready = false;
            }

            if (ili.JumpIntent.Ready)
            {
                Jump(entity, ref enemy, ref tf, ref ili.JumpIntent, gt);
                
                // A jump in the same frame cancels walking, so the walk force is not added on top
                // of the launch velocity.
                if (ili.WalkIntent.Ready)
                {
                    Console.WriteLine("Jumping and walking at the same time, this should not happen");
                    ili.WalkIntent.Ready = false;
                }

                ili.JumpIntent.Ready = false;
            }

            // intentionally the second to last
            if (ili.DigIntent.Ready)
            {
                Dig(entity, ref enemy, ref tf, ref ili.DigIntent, gt);
            }

            if (ili.WalkIntent.Ready)
            {
                Walk(entity, ref enemy, ref tf, ref ili.WalkIntent, gt);
                ili.WalkIntent.Ready = false;
            }

            if (ili.RollIntent.Ready)
            {
                Roll(entity, ref enemy, ref tf, ref ili.RollIntent, gt);
                ili.RollIntent.Ready = false;
            }
        });
    }
}
