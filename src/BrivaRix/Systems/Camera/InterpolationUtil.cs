using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Camera
{
    // Interpolation helpers with easing functions.
    public static class InterpolationUtil
    {
        // Interpolate a float value.
        public static float Interpolate(float start, float end, float t, InterpolationType type)
        {
            t = ApplyEasing(t, type);
            return MathHelper.Lerp(start, end, t);
        }

        // Interpolate a Vector3 value.
        public static Vector3 Interpolate(Vector3 start, Vector3 end, float t, InterpolationType type)
        {
            t = ApplyEasing(t, type);
            return Vector3.Lerp(start, end, t);
        }

        // Computes cubic Bezier interpolation for Vector3 values.
        // p0: start point, p1 and p2: control points, p3: end point.
        public static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t, InterpolationType type)
        {
            // Easing reshapes the curve parameter, not the distance travelled, so speed along the
            // curve still varies with control point spacing.
            t = ApplyEasing(t, type);
            float oneMinusT = 1f - t;
            return oneMinusT * oneMinusT * oneMinusT * p0 +
                   3 * oneMinusT * oneMinusT * t * p1 +
                   3 * oneMinusT * t * t * p2 +
                   t * t * t * p3;
        }

        /// <summary>
        /// t is expected in [0,1] and is not clamped. Values outside that range extrapolate past
        /// start and end.
        /// </summary>
        private static float ApplyEasing(float t, InterpolationType type)
        {
            switch (type)
            {
                case InterpolationType.EaseIn:
                    return t * t;
                case InterpolationType.EaseOut:
                    return 1 - (1 - t) * (1 - t);
                case InterpolationType.EaseInOut:
                    // Smoothstep: 0.5 maps to 0.5 and 0.25 maps to 0.15625, with zero slope at
                    // both ends.
                    return t * t * (3 - 2 * t);
                default:
                    return t;
            }
        }
    }
}
