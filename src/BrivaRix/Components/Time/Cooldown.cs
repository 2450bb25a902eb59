namespace BrivaRix.Components.Time
{
    /// <summary>
    /// Cooldown is a component that tracks the time remaining until an event should occur
    /// IMPORTANT: Cooldown does not track units. Time can be seconds, punches, etc. 
    /// </summary>
    public struct Cooldown
    {
        /// <summary>
        /// How much time is left
        /// </summary>
        public float TimeRemaining;

        /// <summary>
        /// The total time until the interval
        /// </summary>
        public float TimeTotal;

        /// <summary>
        /// Create a cooldown with a set TimeRemaining
        /// </summary>
        public Cooldown(float TimeTotal)
        {
            // Starts full, so Ready is false until TimeTotal has been reduced away. A TimeTotal of
            // 0 or less is ready at once.
            this.TimeTotal = this.TimeRemaining = TimeTotal;
        }

        /// <summary>
        /// Returns true if the time interval has passed, false otherwise.
        /// </summary>
        public bool Ready()
        {
            return TimeRemaining <= 0;
        }

        /// <summary>
        /// Checks if the cooldown has been reached, and if so, reloads
        /// </summary>
        public bool TryReset()
        {
            if (TimeRemaining <= 0)
            {
                // Overshoot below zero is discarded, so the next cycle always lasts a full
                // TimeTotal.
                TimeRemaining = TimeTotal;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets the cooldown
        /// </summary>
        public void Reset()
        {
            TimeRemaining = TimeTotal;
        
        }
        /// <summary>
        /// Reduces the time remaining by a set amount
        /// </summary>
        /// <param name="dt">Amount to reduce cooldown by. Typically passed by ECS.Stage.DeltaTime</param>
        public void Reduce(float dt)
        {
            // Only counts down while positive, so it overshoots by at most one dt: 0.3 minus 0.5
            // stops at -0.2.
            if(TimeRemaining > 0)
                TimeRemaining -= dt;
        }

        public void Skip()
        {
            // Makes Ready and TryReset succeed on the next check.
            TimeRemaining = 0;
        }

    } // Cooldown
} // BrivaRix.Components.Time
