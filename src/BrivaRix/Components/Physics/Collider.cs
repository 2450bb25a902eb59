namespace BrivaRix.Components.Physics
{
    /// <summary>
    /// Colliders are simple spheres used for detecting when two objects should collide
    /// </summary>
    public struct Collider
    {
        /// <summary>
        /// The diameter of the sphere, where the entity position is in the dead center of the sphere
        /// </summary>
        public float Diameter;

        /// <summary>
        /// Reach from the center is half the diameter, so Diameter 1 covers 0.5 each way.
        /// </summary>
        public Collider(float d)
        {
            Diameter = d;
        }
    }
}
