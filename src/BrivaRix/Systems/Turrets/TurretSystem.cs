/*
 * Runs the turrets each frame during a battle. It pushes the current turret stats onto every
 * turret, picks a target and aim point for each turret with an intent, turns turrets toward that
 * aim, and spawns shots, flame bursts and electric arcs. Tene turrets are handled on their own:
 * they plan shots against every enemy so that hits land on cooldown boundaries, queue the matching
 * headings, and rotate toward the planned angle. The queries run in a fixed order, so intents are
 * filled before rotation reads them, and rotation sets Ready before the gun query reads it.
 * Outside a battle only the turret heads are synced to the stored rotation.
 */
using System;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Turrets;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Turrets;

public class TurretSystem : Updateable
{
    private WorldProvider wp;

    /// <summary>
    /// Seconds summed over active battle frames only. Tene shot timing is measured against it, so
    /// it pauses whenever no battle is active.
    /// </summary>
    private float time;
    
    public TurretSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    /// <summary>
    /// Wraps an angle into [-π, π) so rotation deltas always take the short way round. Example:
    /// -π/2 plus 100π is 99.5π, mod 2π gives 1.5π, and minus 2π gives -π/2.
    /// </summary>
    private float NormalizeAngle(float angle)
    {
        // A NaN angle would poison the stored rotation for good, so it is reset to zero.
        if (float.IsNaN(angle))
            angle = 0;
        
        // The shift by a multiple of 2π makes the remainder non-negative for any input above
        // -100π, because C# % keeps the sign of the dividend.
        angle += 100f * MathF.PI; 
        angle %= MathF.PI * 2f; 
        if (angle >= MathF.PI)  
            angle -= 2 * MathF.PI;
        return angle;
    }

    
    /// <summary>
    /// Copies each parent's TurretState.Rotation onto the child head's Transform. The angle,
    /// measured with Atan2(z, x), is turned into a spin about Vector3.Up with a quarter-turn offset
    /// and a flipped sign. Heads whose parent is gone or has no TurretState keep their last
    /// rotation.
    /// </summary>
    private void AdjustTurretHeadRotation()
    {
        if (wp.Level is MainMenuBackgroundLevel or CinematicLevel)
            return;
        
        // Adjust all turret's rotation
        var query = new QueryDescription()
            .WithAll<Transform, TurretHead, Parent>();
        wp.World.Query(in query, (Entity e, ref Transform tf, ref TurretHead h, ref Parent p) =>
        {
            if (p.ParentEntity.IsAlive() && p.ParentEntity.Has<TurretState>())
            {
                var rot = p.ParentEntity.Get<TurretState>().Rotation;
                
                var deg90 = 90f.Deg();
                var rot2 = rot + deg90;

                var rot3 = -NormalizeAngle(rot2);
                tf.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, rot3);
            }
        });
    }
    
    public void Update(GameTime gt)
    {
        // With no battle running, turrets neither aim nor fire, but their heads still follow the
        // stored rotation.
        if (!wp.ActiveBattle)
        {
            AdjustTurretHeadRotation();
            return;
        }

        time += gt.GetDeltaTime();

        var dt = (float)gt.ElapsedGameTime.TotalSeconds;
        var stats = wp.StateManager.State.Stats.SimpleTurretStats();
        
        var world = wp.World;

        var allQuery = new QueryDescription().WithAll<Health, TurretIntent>().WithNone<Dead>();
        world.Query(in allQuery, (Entity e, ref Health Health, ref TurretIntent a) =>
        {
            // Max health is overwritten every frame, so a change to the turret stats reaches
            // turrets that already exist.
            Health.Max = stats.Health;
        });

        allQuery = new QueryDescription().WithAll<GunTurretState>();
        world.Query(in allQuery, (Entity e, ref GunTurretState s) =>
        {
            s.AttackCooldown.TimeTotal = stats.AttackCooldown;
        });
        
        var globalPositionIntentQuery = new QueryDescription().WithAll<GridPosition, TurretIntent>().WithNone<Dead>();
        world.Query(in globalPositionIntentQuery, (Entity e, ref GridPosition gp, ref TurretIntent i) =>
        {
            // Asks wp for an enemy within attack range and where it is. Entity.Null means there is
            // none.
            var (entity, enemyPosition) = wp.GetEnemyAndPosition(gp, stats.AttackRange);
            
            i.TargetEntity = entity;
            i.TargetPosition = enemyPosition;

            var distance = Vector3.DistanceSquared( i.TargetPosition,gp.ToVector3());
            // Both the squared range test and the non-null check are needed before firing.
            i.Shoot = distance <= stats.AttackRange * stats.AttackRange && entity != Entity.Null;

            if (entity.IsAlive() && entity.TryGet(out Inertia inertia))
            {
                // With a known velocity, the aim moves to a lead point. A zero result is ignored,
                // because zero is the "no target" marker that the rotation query tests for.
                var newPos = ComputeIntentTargetPosition(gt, gp, new GridPosition(enemyPosition), inertia.Velocity);
                if (newPos != Vector3.Zero)
                    i.TargetPosition = newPos;
            }
        });

        var range2 = Math.Pow(stats.AttackRange, 2);
        var teneTurretQuery = new QueryDescription()
            .WithAll<GridPosition, TurretState, TeneTurretState>().WithNone<Dead>();
        world.Query(in teneTurretQuery, (Entity e, ref GridPosition gp, ref TurretState ts, ref TeneTurretState tts) =>
        {
            // Local functions cannot capture ref parameters, so the component values are copied
            // into locals for planTenetShot.
            var tts2 = tts;
            var ts2 = ts;
            var gp2 = gp;
            Vector3 from = new Vector3(gp.X, 0, gp.Y);
            // Run once for each live enemy, and may plan a shot against it. The 30 units per
            // second matches the projectile speed in ComputeIntentTargetPosition.
            void planTenetShot(Entity en, ref Enemy a, ref Transform tf)
            {
                var pos = tf.Position;

                float d = Vector3.DistanceSquared(from, pos);
                if (d > range2) return;
                var distance = MathF.Pow(d, 0.5f);

                var speed = 30f;
                var delay = distance / speed;

                // A shot is planned only if its hit falls at most 0.015 s past a multiple of the
                // cooldown. Example: cooldown 1, time 4.3, distance 21.3 gives a delay of 0.71, a
                // sum of 5.01 and a remainder of 0.01, so it fires.
                var remainder = (time + delay) % stats.AttackCooldown;
                if (remainder > 0.015f)
                {
                    return;
                }
                else
                {
                    // Shortening the delay by the remainder moves the hit onto the boundary
                    // exactly. In the example, 0.71 becomes 0.70 and the arrival becomes 5.0.
                    delay = delay - remainder;

                    var arrivalTime = time + delay; 
                    speed = distance / delay; 
                    
                    var angle = MathF.Atan2(pos.Z - from.Z, pos.X - from.X);

                    var turretSnap = new TurretSnapshot
                    {
                        Time = arrivalTime,
                        Angle = angle,
                    };

                    // only if the tene turret has "time" to reach the enemy
                    if (!tts2.TryAddPlannedMovement(time, ts2, stats, turretSnap))
                        return;
                    
                    // The delay is handed over in whole milliseconds.
                    wp.Archetype.Shot.CreateTenetShot(pos, gp2.ToVector3(), (int) (1000.0f * delay), stats.AttackStrength);
                }
            }
            world.Query<Enemy, Transform>(new QueryDescription()
                .WithAll<Enemy, Transform>().WithNone<Dead>(), planTenetShot);
            
            // remove outdated data
            tts.Prune(time);
            
            // now determine what the current rotation and target rotation are
            var target = tts.TargetAngle(ts.Rotation);
            var delta = NormalizeAngle(target - ts.Rotation);
            
            // now rotate towards target
            var maxRotation = 1.01f * stats.RadPerSecond * dt; // max rotation per second * dt

            // jetzt muss die kanone von where sie ist auf den Ziel rotieren
            ts.Ready = false;
            // The turn is clamped to ±maxRotation, so large deltas take several frames.
            ts.Rotation += MathF.Max(-maxRotation, MathF.Min(maxRotation, delta)); 

        });
        
        var targetPositionIntentQuery = new QueryDescription().WithAll<Transform, TurretIntent, TurretState>().WithNone<Dead>();
        world.Query(in targetPositionIntentQuery, (Entity e, ref Transform tf, ref TurretIntent i, ref TurretState s) =>
        {
            // A zero target means nothing to aim at. Rotation and Ready are left as they were.
            if (i.TargetPosition == Vector3.Zero) 
                return;
            
            // The normalized value is written back so the stored rotation does not grow without
            // limit.
            var rotationNormalized = s.Rotation = NormalizeAngle(s.Rotation); 
            var target = i.TargetPosition - tf.Position;
            target = new Vector3(target.X, 0, target.Z);
            var dir = new Vector2(target.X, target.Z).Normalized();

            var delta = MathF.Atan2(dir.Y, dir.X) - rotationNormalized; 
            // Example: rotation 170° and target -170° give a raw delta of -340°, which normalizes
            // to 20°, so the turret turns 20° instead of 340°.
            delta = NormalizeAngle(delta);
            var maxRotation = stats.RadPerSecond * dt; // max rotation per second * dt
            
            // Ready means the remaining turn fits into this frame's step.
            s.Ready = MathF.Abs(delta) <= maxRotation; // set to ready if target is reached
            s.Rotation += MathF.Max(-maxRotation, MathF.Min(maxRotation, delta));
        });
        
        var gunAttackQuery = new QueryDescription()
            .WithAll<GridPosition, TurretIntent, GunTurretState, TurretState>().WithNone<Dead>();
        world.Query(in gunAttackQuery, (Entity e, ref GridPosition gp, ref TurretIntent i, ref GunTurretState s, ref TurretState ts) =>
        {
            // The cooldown keeps running down even while the turret is not aimed.
            s.AttackCooldown.Reduce(dt);
            if (ts.Ready && i.Shoot && s.AttackCooldown.TryReset())
            {
                wp.Archetype.Shot.CreateShot(gp.ToVector2(), stats.AttackRange, stats.AttackStrength, new(i.TargetPosition.X,i.TargetPosition.Z), i.TargetEntity, DamageTargetType.EnemyAndProp, 0.05f, SoundEffectEnum.RifleShot);
            }
        });

        var ftShoot = new QueryDescription()
            .WithAll<GridPosition, TurretIntent, FlameThrower, TurretState>().WithNone<Dead>();
        world.Query(in ftShoot,
            (Entity e, ref GridPosition gp, ref TurretIntent i, ref FlameThrower ft, ref TurretState ts) =>
            {
                if (ts.Ready && i.Shoot)
                {
                    // Each frame that aims at a target refreshes a 200 ms firing window.
                    // FlameThrowerSystem draws the flames, burns the cells and counts this down.
                    ft.RemainingFiringMillis = 200;
                    ft.Target = i.TargetPosition;
                }
            });

        var electroQuery = new QueryDescription().WithAll<Transform, ElectricTurretState, TurretState>().WithNone<Dead>();
        world.Query(in electroQuery, (Entity e, ref Transform tf, ref ElectricTurretState s, ref TurretState ts) =>
        {
            s.AttackCooldown.Reduce(dt);
            // Electric turrets fire whenever their cooldown allows, with no check on aim or
            // intent.
            if (s.AttackCooldown.TryReset())
            {
                wp.Archetype.ElectricArc.Create(e, new(tf.Position.X,0, tf.Position.Z), stats.AttackStrength, stats.AttackRange);
            }
        });

        // Heads are synced after all rotation changes, so they show this frame's angle.
        AdjustTurretHeadRotation();
    }

    /// <summary>
    /// Finds a lead point by fixed-point iteration, assuming a projectile speed of 30 units per
    /// second. Flight time is distance over 30, and the enemy is moved along its XZ velocity by
    /// that time. Each pass recomputes the time from the distance to the last guess. Example: an
    /// enemy 30 away moving 3 per second sideways gives 1 s, then a distance of about 30.15 and
    /// about 1.005 s.
    /// </summary>
    protected Vector3 ComputeIntentTargetPosition(GameTime gt, GridPosition turretPosition, GridPosition EnemyPosition, Vector3 velocity)
    {
        Vector2 enemyVelocity = new(velocity.X, velocity.Z);

        Vector3 turretPos3 = new Vector3(turretPosition.X, 0, turretPosition.Y);
        Vector3 enemyPos3 = new Vector3(EnemyPosition.X, 0, EnemyPosition.Y);

        float distance = Vector3.Distance(turretPos3, enemyPos3) / 30f;
        Vector3 interceptPoint = new Vector3(
            EnemyPosition.X + distance * enemyVelocity.X,
            0,
            EnemyPosition.Y + distance * enemyVelocity.Y
        );

        for (int iteration = 0; iteration < 5; iteration++)
        {
            distance = Vector3.Distance(turretPos3, interceptPoint) / 30f;
            interceptPoint = new Vector3(
                EnemyPosition.X + distance * enemyVelocity.X,
                0,
                EnemyPosition.Y + distance * enemyVelocity.Y
            );
        }

        return interceptPoint;
    }
}
