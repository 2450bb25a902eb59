/*
 * Holds a precomputed world matrix and maps local-space points into world space through it.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Components
{
    public struct ComputedTransform
    {
        public Matrix Matrix;

        public Vector3 LocalToWorld(Vector3 localPos)
        {
            return Vector3.Transform(localPos, Matrix);
        }
    }
}
