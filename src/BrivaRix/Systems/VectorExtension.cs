/*
 * Small helpers for MonoGame vectors: normalized copies, component swizzles and conversion from
 * degrees to radians.
 */
namespace BrivaRix.Systems;

public static class VectorExtension
{
    public static Microsoft.Xna.Framework.Vector2 Normalized(this Microsoft.Xna.Framework.Vector2 v)
    {
        // The vector is a struct passed by value, so normalizing the parameter leaves the caller's
        // vector unchanged.
        v.Normalize();
        return v;
    }

    public static Microsoft.Xna.Framework.Vector3 Normalized(this Microsoft.Xna.Framework.Vector3 v)
    {
        v.Normalize();
        return v;
    }

    public static Microsoft.Xna.Framework.Vector4 Normalized(this Microsoft.Xna.Framework.Vector4 v)
    {
        v.Normalize();
        return v;
    }

    public static Microsoft.Xna.Framework.Vector3 XYZ(this Microsoft.Xna.Framework.Vector4 v)
    {
        return new(v.X, v.Y, v.Z);
    }

    /// <summary>
    /// Dropping Y gives ground-plane coordinates, as used by FindPlayerEntity.
    /// </summary>
    public static Microsoft.Xna.Framework.Vector2 XZ(this Microsoft.Xna.Framework.Vector3 v)
    {
        return new(v.X, v.Z);
    }

    /// <summary>
    /// Converts degrees to radians, so 90f.Deg() gives about 1.5708.
    /// </summary>
    public static float Deg(this float d)
    {
        return Microsoft.Xna.Framework.MathHelper.ToRadians(d);
    }
}
