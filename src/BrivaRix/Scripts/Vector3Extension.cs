/*
 * Computes the shortest-arc rotation that turns one direction vector toward another.
 */
namespace BrivaRix.Scripts;
using Microsoft.Xna.Framework;

public static class Vector3Extension
{
    public static Quaternion RotationTowards (this Vector3 from, Vector3 to)
    {
        Vector3 cross = Vector3.Cross(from, to);
        Quaternion q;
        q.X = cross.X;
        q.Y = cross.Y;
        q.Z = cross.Z;
        // The xyz part is the cross product and w is |from||to| + dot. For (1,0,0)→(0,1,0) this
        // gives (0,0,1,1), which normalises to 90° about Z.
        q.W = MathF.Pow(from.LengthSquared() * to.LengthSquared(), 0.5f) + Vector3.Dot(from,to);
        q.Normalize();
        return q;
    }
}
