/*
 * Component data pairing a 3D target point with a count of remaining firing milliseconds.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Components
{
    public struct FlameThrower
    {
        public Vector3 Target;
        public int RemainingFiringMillis;
    }
}
