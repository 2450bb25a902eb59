using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Physics
{
    /// <summary>
    /// Inertia is a component for storing the velocity of an object
    /// </summary>
    public struct Inertia
    {
        public Vector3 Velocity;

        /// <summary>
        /// Starts at rest. default(Inertia) gives the same zero velocity.
        /// </summary>
        public Inertia()
        {
            Velocity = new Vector3();
        }

        public Inertia(Vector3 v)
        {
            Velocity = v;
        }
    }
}
