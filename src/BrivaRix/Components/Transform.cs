using Microsoft.Xna.Framework;
using System.Runtime.CompilerServices;

namespace BrivaRix.Components
{
    /// <summary>
    /// A position in the game world
    /// 
    /// Future entities will require a three dimensional position, which the point contains
    /// </summary>
    public struct Transform
    {
        public Vector3 Position;
        public Vector3 Scale;
        public Quaternion Rotation;

        public Transform()
        {
            Position = Vector3.Zero;
            Scale = Vector3.One;
            Rotation = Quaternion.Identity;
        }

        /// <summary>
        /// Grid Y becomes world Z at height 0, matching GridPosition.ToVector3.
        /// </summary>
        public Transform(GridPosition p)
        {
            Position = new Vector3(p.X, 0, p.Y);
            Scale = Vector3.One;
            Rotation = Quaternion.Identity;
        }

        public Transform(Vector3 v)
        {
            Position = v;
            Scale = Vector3.One;
            Rotation = Quaternion.Identity;
        }

        public Transform(Vector3 v, Quaternion q, Vector3 s)
        {
            Position = v;
            Rotation = q;
            Scale = s;
        }

        /// <summary>
        /// WARNING: This returns a new Matrix object. Obviously this is slow and should only be used when totally necessary.
        /// Consider using pooling features of the component library to keep temporary matrices around to avoid allocations
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Matrix ToMatrix()
        {
            // Scales each rotation row by one axis, then writes the translation into row 4. This
            // equals scale, then rotate, then translate.
            var transform = Matrix.CreateFromQuaternion(Rotation);
            transform.M11 *= Scale.X;
            transform.M12 *= Scale.X;
            transform.M13 *= Scale.X;

            transform.M21 *= Scale.Y;
            transform.M22 *= Scale.Y;
            transform.M23 *= Scale.Y;

            transform.M31 *= Scale.Z;
            transform.M32 *= Scale.Z;
            transform.M33 *= Scale.Z;

            // Assigned, not multiplied, because the rotation matrix carries no translation.
            transform.M41 = Position.X;
            transform.M42 = Position.Y;
            transform.M43 = Position.Z;
            return transform;
        }
    }
}
