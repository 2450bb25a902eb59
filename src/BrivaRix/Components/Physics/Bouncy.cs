namespace BrivaRix.Components.Physics
{
    /// <summary>
    /// Bouncy objects will ricochet off of stuff.
    /// </summary>
    public struct Bouncy
    {
        /// <summary>
        /// A multiplier on how much the object bounces the angle of reflection, ex 0.9 -> 90% of the angle reflected
        /// </summary>
        public float Bounciness;

        /// <summary>
        /// True if the object should not bounce if it hits the floor, and instead come to a rest
        /// (ie it's a granade)
        /// </summary>
        public bool StickOnLanding;

        /// <summary>
        /// True if it should disregard any bounce limits and go until the bounciness becomes 0
        /// </summary>
        public bool InifiniteBounce;

        /// <summary>
        /// True if it should fall straight through walls when contacting them, 
        /// instead of colliding normally.
        /// </summary>
        public bool AllowFallThrough;

        /// <summary>
        /// Only Bounciness comes from the argument. Sticking, infinite bounce and fall-through all
        /// start off and must be set afterwards.
        /// </summary>
        public Bouncy(float b)
        {
            StickOnLanding = false;
            InifiniteBounce = false;
            AllowFallThrough = false;
            Bounciness = b;
        }
    }
}
