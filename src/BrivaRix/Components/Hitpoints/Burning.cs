namespace BrivaRix.Components.Hitpoints
{
    /// <summary>
    /// Burning is a struct that signifies that an entity is currently on fire. Contains information about flame particles
    /// </summary>
    public struct Burning
    {
        /// <summary>
        /// The seconds an object is on fire for after beginning burning. This can be extended / reduced by water
        /// </summary>
        public float SecondsRemaining;
        public float CurrentBurnTime;

        /// <summary>
        /// The radius from the center of the object at which Burning particles have the potential to be drawn
        /// </summary>
        public float Radius;

        /// <summary>
        /// The offset off the ground at which burning particles have the potential to be drawn
        /// </summary>
        public float YOffset;

        /// <summary>
        /// The speed modifier for burning particles
        /// </summary>
        public float Speed;

        public bool BurnDuringBuild;

        /// <summary>
        /// Increase this number if you want the full burn animation to look like it's taking
        /// longer (overlapping parts of the animation)
        /// </summary>
        public float RandomSpread;

        /// <summary>
        /// Default Burning duration in seconds. It spawns a burning effect, that is being rendered using a sprite.
        /// </summary>
        public const float DEFAULT_BURNING_DURATION = 10;
        /// <summary>
        /// Defaults are 10 seconds of burning, with particles within radius 0.2 at height 0.5,
        /// speed 2 and spread 2.
        /// </summary>
        public Burning(float secs = DEFAULT_BURNING_DURATION)
        {
            // CurrentBurnTime starts at 0, while SecondsRemaining comes from the argument.
            CurrentBurnTime = 0;
            Speed = 2;
            // BurnDuringBuild stays off unless it is set after construction.
            BurnDuringBuild = false;
            RandomSpread = 2;
            SecondsRemaining = secs;
            YOffset = 0.5f;
            this.Radius = 0.2f;
            
        }
    }
}
