/*
 * Static math helpers for aiming and moving thrown or fired objects. They give a unit direction,
 * solve the launch speed that lands a shot at a fixed elevation angle phi on a target under a
 * gravity of 9.81, and find a position along such a path. Angles are in radians, heading is
 * measured in the X–Z plane, and Y is up.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix
{
    public class Helper
    {
        public static Vector3 GetDirection(Vector3 from, Vector3 to)
        {
            // When from equals to, the zero vector is normalized and the result has NaN
            // components.
            return Vector3.Normalize(to - from);
        }

        public static (float, Vector3) GetDistanceAndVelocity(Vector3 from, Vector3 to, float phi = MathHelper.PiOver4)
        {
            // Solves the flat-ground range formula R = v²·sin(2φ)/g for v, using the full 3D
            // distance as R. With a distance of 10 and φ = π/4, v = √98.1 ≈ 9.9, split about 7.0
            // horizontal (sin φ) and 7.0 vertical (cos φ).
            float distance = Vector3.Distance(from, to);
            double theta = System.Math.Atan2((double)(to.Z - from.Z), (double)(to.X - from.X));
            var S1 = System.Math.Sqrt(9.81 * distance / System.Math.Sin((double)(2 * phi)));
            var velocityVector = new Vector3(
                (float)(System.Math.Sin(phi) * System.Math.Cos(theta)),
                (float)System.Math.Cos(phi),
                (float)(System.Math.Sin(phi) * System.Math.Sin(theta))) * (float)S1;
            return (distance, velocityVector);
        }

        public static Vector3 GetPositionAtTime(Vector3 from, Vector3 velocity, Quaternion angle, float time, bool activeGravity = true)
        {
            if (activeGravity)
            {
                // Removing g·t/2 from Y before multiplying by t gives y0 + vy·t − g·t²/2. With vy
                // = 10 and t = 1, Y rises 5.095. Vector3 is passed by value, so the caller's
                // velocity is left unchanged.
                velocity.Y -= 9.81f * time / 2;
            }
            return from + velocity * time; 
        }

        /// <summary>
        /// https://www.omnicalculator.com/physics/projectile-motion
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="distanceDampen"></param>
        /// <param name="maxSpeed"></param>
        /// <param name="phi"></param>
        /// <returns></returns>
        public static (Quaternion, Vector3) GetRequiredThrowAngleAndVelocity(Vector3 from, Vector3 to, float distanceDampen = 1f, float maxSpeed = 10000f, float phi = MathHelper.PiOver4)
        {   
            // Only the horizontal distance counts here, scaled by distanceDampen. y is positive
            // when the target lies below the origin.
            float distance = Vector2.Distance(new Vector2(from.X, from.Z), new Vector2(to.X, to.Z));
            distance *= distanceDampen;
            float y = from.Y - to.Y;
            float theta = (float)System.Math.Atan2((double)(to.Z - from.Z), (double)(to.X - from.X));

            double cosθ = System.Math.Cos(phi);
            double sinθ = System.Math.Sin(phi);

            // This comes from solving −y = d·tanφ − g·d²/(2v²cos²φ) for v. A non-positive
            // denominator means the target is on or above the launch line. With d = 10, y = 0 and
            // φ = π/4, the denominator is 10 and v ≈ 9.9.
            double denominator = 2 * cosθ * cosθ * (distance * System.Math.Tan(phi) + y);

            if (denominator <= 0)
            {
                // Cannot reach target with given angle and parameters
                return (Quaternion.Identity, Vector3.Zero);
            }

            // When the speed is clamped to maxSpeed, the shot falls short of the target instead of
            // failing.
            float initialVelocity = (float)System.Math.Sqrt((9.81f * distance * distance) / denominator);

            // Clamp the velocity to the specified maximum speed
            initialVelocity = System.Math.Min(initialVelocity, maxSpeed);

            Vector3 velocityVector = new Vector3(
                (float)(System.Math.Cos(phi) * System.Math.Cos(theta)),
                (float)System.Math.Sin(phi),
                (float)(System.Math.Cos(phi) * System.Math.Sin(theta))) * initialVelocity;

            // The rotation uses the heading as yaw and the launch angle as pitch, with no roll.
            return (Quaternion.CreateFromYawPitchRoll(theta, phi, 0), velocityVector);
        }
    }
}
