/*
 * Plays a looping scripted camera flight from three separate timelines for position, yaw and
 * pitch. The timelines are set with SetTimelines. Each Update advances the clock by frame time and
 * evaluates position first, then the angles. It then builds the view matrix with screen shake
 * added.
 */
using System;
using System.Linq;
using Arch.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.Systems.Camera;

public class CinematicCamera : Updateable, ICamera
{
    // Keyframes can be static (start/end) or bezier (p1/p2) and interpolated
    private CameraTimeline<Vector3> positionTimeline = new();
    private CameraTimeline<float> yawTimeline = new();
    private CameraTimeline<float> pitchTimeline = new();

    private Vector3 currentPosition;

    private float currentYaw;
    private float currentPitch;

    public float TimelineTime = 0;
    public bool ResetTimeline;
    private float lastTimelineTime;

    public WorldProvider wp { get; private set; }

    public float AspectRatio => 16.0f / 9.0f;
    public Matrix ViewMatrix { get; private set; }
    public Matrix ProjectionMatrix { get; private set; }
    public Vector3 Position => currentPosition;

    /// <summary>
    /// The projection is fixed at a 90° field of view with a 16:9 aspect and 0.1 to 1000 clip
    /// planes. It is built once and never changes.
    /// </summary>
    public CinematicCamera(WorldProvider wp, Func<Entity> entityToFollow)
    {
        this.wp = wp;
        ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
            MathHelper.ToRadians(90.0f),
            AspectRatio, 0.1f, 1000.0f
        );
    }
    public void SetTimelines(CameraTimeline<Vector3> position,
                             CameraTimeline<float> yaw,
                             CameraTimeline<float> pitch)
    {
        positionTimeline = position;
        yawTimeline = yaw;
        pitchTimeline = pitch;

        TimelineTime = 0f;
        ResetTimeline = true;

        // Each timeline must contain at least one keyframe, otherwise indexing [^1] throws.
        var lastPosKF = positionTimeline.Keyframes[^1];
        var lastYawKF = yawTimeline.Keyframes[^1];
        var lastPitchKF = pitchTimeline.Keyframes[^1];

        float endPos = lastPosKF.EndTime;
        float endYaw = lastYawKF.EndTime;
        float endPitch = lastPitchKF.EndTime;

        // The loop length is the largest end time among the three last keyframes. For example, 8,
        // 10 and 9 give 10.
        lastTimelineTime = MathF.Max(endPos, endYaw);
        lastTimelineTime = MathF.Max(lastTimelineTime, endPitch);
    }

    public void Update(GameTime gameTime)
    {
        TimelineTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Once the clock passes the loop end, it wraps to 0 and raises ResetTimeline.
        if (TimelineTime > lastTimelineTime)
        {
            TimelineTime = 0;
            ResetTimeline = true;
        }
        currentPosition = positionTimeline.Evaluate(TimelineTime, currentPosition);
        // Position is evaluated first so that look-at angles are computed from this frame's camera
        // position, not last frame's.
        currentYaw = yawTimeline.Evaluate(TimelineTime, currentPosition);
        currentPitch = pitchTimeline.Evaluate(TimelineTime, currentPosition);

        UpdateMatrices();
    }

    private void UpdateMatrices()
    {
        Vector3 shake = wp.ScreenShake.GetShakeOffset();
        Vector3 shakenPos = currentPosition + shake;

        Vector3 forward = GetForwardDirection(currentYaw, currentPitch);
        // The shake offset moves the eye and the look target together, so shaking translates the
        // view without turning it.
        ViewMatrix = Matrix.CreateLookAt(shakenPos, shakenPos + forward, Vector3.Up);
    }

    private Vector3 GetForwardDirection(float yaw, float pitch)
    {
        return Vector3.Transform(Vector3.Forward,
            Matrix.CreateFromYawPitchRoll(yaw, pitch, 0));
    }
}
