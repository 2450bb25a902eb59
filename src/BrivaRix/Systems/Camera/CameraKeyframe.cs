/*
 * Describes one keyframe of a camera animation track. It holds a start value, an end value, a time
 * span and an easing type, and turns a timeline time into an eased value between them. Vector3
 * tracks move along a straight line, or along a cubic Bezier curve when both control points are
 * set. Float tracks carry yaw or pitch angles, and either end may be given as a look-at target
 * instead. That target is turned into an angle from the camera position supplied at evaluation
 * time. Any other type argument throws when evaluated.
 */
using System;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Camera
{
    public class CameraKeyframe<T>
    {
        public T StartValue;
        public T EndValue;
        public float StartTime;
        public float EndTime;
        public InterpolationType Interpolation;

        // Optional Bezier control points (only used for Vector3)
        public Vector3? BezierP1;
        public Vector3? BezierP2;

        // For LookAt keyframes; if set, compute yaw/pitch from direction to target.
        public Vector3? StartLookAt;
        public Vector3? EndLookAt;
        public CameraTrackType? TrackType;

        // Returns true if this keyframe uses Bezier interpolation.
        public bool IsBezier => BezierP1.HasValue && BezierP2.HasValue;

        // Duration of the keyframe.
        public float Duration => EndTime - StartTime;

        // Evaluate the keyframe at a given time.
        // For float tracks, if LookAt values are set, compute angle based on TrackType.
        public T Evaluate(float time, Vector3 cameraPosition)
        {
            // This maps the time into a 0..1 progress value. For example, StartTime 2, EndTime 6
            // and time 3 give 0.25. Times outside the span clamp to 0 or 1, and a zero or negative
            // duration jumps straight to 1, the end value.
            float t = Duration > 0 ? MathHelper.Clamp((time - StartTime) / Duration, 0f, 1f) : 1f;
            if (typeof(T) == typeof(Vector3))
            {
                // Both control points must be present. With only one set, the keyframe falls back
                // to a plain eased lerp.
                if (IsBezier)
                {
                    return (T)(object)InterpolationUtil.Bezier(
                        (Vector3)(object)StartValue,
                        BezierP1.Value,
                        BezierP2.Value,
                        (Vector3)(object)EndValue,
                        t,
                        Interpolation
                    );
                }
                else
                {
                    return (T)(object)InterpolationUtil.Interpolate(
                        (Vector3)(object)StartValue,
                        (Vector3)(object)EndValue,
                        t,
                        Interpolation
                    );
                }
            }
            else if (typeof(T) == typeof(float))
            {
                // The track type is required for every float keyframe, even one with no look-at
                // targets, because it decides between yaw and pitch.
                if (TrackType == null)
                {
                    throw new InvalidOperationException("TrackType must be specified for float tracks.");
                }

                float startAngle;
                if (StartLookAt.HasValue)
                {
                    // The angle is recomputed on every evaluation from the camera's current
                    // position, so the camera keeps facing the target while it moves.
                    Vector3 dirStart = Vector3.Normalize(StartLookAt.Value - cameraPosition);
                    startAngle = ComputeAngleFromDirection(dirStart, TrackType.Value);
                }
                else
                {
                    startAngle = (float)(object)StartValue;
                }

                float endAngle;
                if (EndLookAt.HasValue)
                {
                    Vector3 dirEnd = Vector3.Normalize(EndLookAt.Value - cameraPosition);
                    endAngle = ComputeAngleFromDirection(dirEnd, TrackType.Value);
                }
                else
                {
                    endAngle = (float)(object)EndValue;
                }

                return (T)(object)InterpolationUtil.Interpolate(startAngle, endAngle, t, Interpolation);
            }
            else
            {
                throw new NotSupportedException("Unsupported type for CameraKeyframe.");
            }
        }

        // Given a direction, compute the yaw or pitch based on the track type.
        private float ComputeAngleFromDirection(Vector3 dir, CameraTrackType trackType)
        {
            switch (trackType)
            {
                case CameraTrackType.Yaw:
                    // This yaw matches the forward vector that CreateFromYawPitchRoll produces. A
                    // direction of (0,0,-1) gives 0, and (-1,0,0) gives π/2.
                    return MathF.Atan2(-dir.X, -dir.Z);
                case CameraTrackType.Pitch:
                    // Asin of the Y component gives pitch, so positive values look up. A direction
                    // of (0,1,0) gives π/2.
                    return MathF.Asin(dir.Y);
                default:
                    throw new ArgumentOutOfRangeException(nameof(trackType));
            }
        }
    }
}
