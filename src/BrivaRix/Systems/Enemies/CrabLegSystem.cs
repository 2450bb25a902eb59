/*
 * Animates crab legs each frame as a two-phase stepping cycle. Every crab brain's frame counter is
 * bumped first. Then each leg either swings forward to its angle limit and plants its foot, or
 * swings back so its tip keeps pointing at the planted foot while the body moves. When a planted
 * foot falls behind, the leg asks the crab brain two parents up for a step, and the shared counter
 * lets at most one leg per crab start a step every four frames. The resulting angle becomes the
 * leg's local rotation about the up axis.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Enemies;

public class CrabLegSystem : Updateable
{
    private WorldProvider wp;

    /// <summary>
    /// Swing speed; at dt = 1/60 a leg turns at most about 0.117 rad per frame.
    /// </summary>
    private const float RAD_PER_SECOND = 7f;
    /// <summary>
    /// Limit of the leg angle on either side of zero; a forward swing from zero reaches it in about
    /// four frames at 60 Hz.
    /// </summary>
    private const float MAX_ANGLE = 0.47123894f;
    /// <summary>
    /// Distance along the leg's local forward axis to the point used as the foot tip.
    /// </summary>
    private const float LEG_LENGTH = 0.4f;
    /// <summary>
    /// Squared drift allowed between the planted foot and the current tip before a step is
    /// requested, about 0.316 world units.
    /// </summary>
    private const float MAX_DIST2 = 0.1f;
    /// <summary>
    /// Frames that must pass on one crab between two leg steps starting.
    /// </summary>
    private const int LEG_MOVE_FRAME_COOLDOWN = 4;

    public CrabLegSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    /// <summary>
    /// Wraps an angle into [-π, π) and turns NaN into 0. Adding 100π first keeps inputs above -100π
    /// positive before the remainder, so -0.3 becomes 2π - 0.3 ≈ 5.98 and then -0.3 again.
    /// </summary>
    private float NormalizeAngle(float angle)
    {
        if (float.IsNaN(angle)) angle = 0;
        angle += MathF.PI * 100f;
        angle %= MathF.PI * 2;
        if (angle >= MathF.PI)
            angle -= MathF.PI * 2;
        return angle;
    }

    private float Clamp(float v, float min, float max)
    {
        return MathF.Max(min, MathF.Min(max, v));
    }

    public void Update(GameTime gameTime)
    {
        float dt = gameTime.GetDeltaTime();
        float maxDeltaAngle = RAD_PER_SECOND * dt;

        // Counters advance before any leg is processed, so the cooldown check below already counts
        // the current frame.
        wp.World.Query(new QueryDescription().WithAll<CrabBrain>(), static (Entity e, ref CrabBrain b) =>
        {
            b.FramesSinceLegMove++;
        });

        wp.World.Query(new QueryDescription().WithAll<CrabLeg, Parent, Transform, ComputedTransform>(),
            (Entity e, ref CrabLeg leg, ref Parent p, ref Transform tf, ref ComputedTransform ctf) =>
            {
                // Compute the target point of the leg
                Vector2 currentTargetPoint = ctf.LocalToWorld(LEG_LENGTH * Vector3.Forward).XZ();

                // Forward phase: right legs swing toward +MAX_ANGLE and left legs toward
                // -MAX_ANGLE. On reaching the limit, the foot is planted where the tip is now and
                // the leg switches to the back phase.
                if (leg.State == CrabLegState.MovingFront)
                {
                    if (leg.Right)
                    {
                        leg.Angle += maxDeltaAngle;
                        if (leg.Angle > MAX_ANGLE)
                        {
                            leg.Angle = MAX_ANGLE;
                            leg.State = CrabLegState.MovingBack;
                            leg.FootTarget = currentTargetPoint;
                        }
                    }
                    else
                    {
                        leg.Angle -= maxDeltaAngle;
                        if (leg.Angle < -MAX_ANGLE)
                        {
                            leg.Angle = -MAX_ANGLE;
                            leg.State = CrabLegState.MovingBack;
                            leg.FootTarget = currentTargetPoint;
                        }
                    }
                }
                else
                {
                    // Back phase: a step is requested if the foot has drifted too far, or if the
                    // leg is pinned at its limit and still being pulled further that way.
                    bool hasRest = false;
                    Vector2 barycenter = ctf.LocalToWorld(Vector3.Zero).XZ();
                    if (Vector2.DistanceSquared(leg.FootTarget, currentTargetPoint) > MAX_DIST2)
                        hasRest = true;
                    else
                    {
                        Vector2 dir = (currentTargetPoint - barycenter).Normalized();
                        Vector2 direction = (leg.FootTarget - barycenter).Normalized();
                        // The 2D cross product of the two unit directions is the sine of the
                        // signed angle between the current tip and the planted foot around the leg
                        // origin. It stands in for that angle and is clamped to one frame's turn.
                        float cross = dir.X * direction.Y - direction.X * dir.Y;
                        float deltaAngle = Clamp(NormalizeAngle(-cross), -maxDeltaAngle, maxDeltaAngle);
                        const float eps = 0.01f;
                        // Pinned case: the turn is within 1% of its per-frame maximum, the angle
                        // is within 1% of its limit, and both share a sign, so the leg cannot
                        // follow the foot any further.
                        if (Math.Abs(deltaAngle) >= ((1 - eps) * maxDeltaAngle) && MathF.Abs(leg.Angle) >= (1 - eps) * MAX_ANGLE &&
                            MathF.Sign(deltaAngle) == MathF.Sign(leg.Angle))
                        {
                            hasRest = true;
                        }
                        
                        // The leg still turns toward the foot even when a step is requested, held
                        // within ±MAX_ANGLE.
                        leg.Angle = Clamp(leg.Angle + deltaAngle, -MAX_ANGLE, MAX_ANGLE);
                    }

                    if (hasRest)
                    {
                        // The crab brain sits two parents up. If that chain is broken or lacks a
                        // CrabBrain, the callback returns here and this leg's rotation is not
                        // rewritten this frame.
                        if (!p.ParentEntity.IsAlive()) return;
                        if (!p.ParentEntity.Has<Parent>()) return;
                        Entity enemy = p.ParentEntity.Get<Parent>().ParentEntity;
                        if (!enemy.IsAlive()) return;
                        if (!enemy.Has<CrabBrain>()) return;
                        ref CrabBrain b = ref enemy.Get<CrabBrain>();
                        // All legs of the crab share this counter, so resetting it makes the other
                        // legs wait. A refused leg stays in the back phase and asks again next
                        // frame.
                        if (b.FramesSinceLegMove >= LEG_MOVE_FRAME_COOLDOWN)
                        {
                            b.FramesSinceLegMove = 0;
                            leg.State = CrabLegState.MovingFront;
                        }
                    }
                }

                tf.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, leg.Angle);
            });
    }
}
