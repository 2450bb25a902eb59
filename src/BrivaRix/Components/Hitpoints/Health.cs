namespace BrivaRix.Components.Hitpoints
{
    /// <summary>
    /// Health is a struct that holds information relating to an item's health
    /// </summary>
    public struct Health
    {
        /// <summary>
        /// How much damage has been done to the object that hasn't been animated
        /// in the health bar yet. Because the health updates rapidly, this is
        /// useful for "catching" visualizations up to game state for things like health bars
        /// 
        /// Unlike the other properties it should be *Reduced* in the systems that animate this component
        /// </summary>
        public int OutstandingDamage;

        /// <summary>
        /// Current health value
        /// </summary>
        public int Current;

        /// <summary>
        /// Maximum health value
        /// </summary>
        public int Max;

        public Health(int max)
        {
            OutstandingDamage = 0;
            // Starts at full health with no damage waiting to be animated.
            Current = Max = max;
        }

        /// <summary>
        /// Check if the health has below or equal to 0 health points
        /// </summary>
        public bool Alive()
        {
            return Current > 0;
        }

        public bool FullHealth()
        {
            return Current == Max;
        }

        /// <summary>
        /// Applies damage to the Health.Current health value.
        /// 
        /// Returns true if alive
        /// </summary>
        public bool DoDamage(int Damage)
        {
            // Example: Current 10 and Damage 15 leave Current 0, add 15 to OutstandingDamage and
            // return false.
            Current -= Damage;
            
            if(Current < 0)
            {
                Current = 0; // Health never drops below 0
            }

            // OutstandingDamage gets the full amount even when Current was clamped at 0.
            this.OutstandingDamage += Damage;
            return Alive();
        }

        /// <summary>
        /// Applies healing to the Health.Current health value, up to Health.Max, returns value of healing done
        /// If not healing amount passed, or healing amount <= 0 , heals to full
        /// </summary>
        public int DoHeal(int amt = -1)
        {

            // For zero or negative amounts, returns the missing health: Max 100 with Current 70
            // returns 30.
            if (amt <=0)
            {
                var oldCurrent = this.Max - Current;
                this.Current = this.Max;
                return oldCurrent;
            }

            // Reported healing is capped by the missing health: Current 90, Max 100 and amt 25
            // gives 10.
            int oldHealing = System.Math.Min(amt, (this.Max - this.Current));
            Current = System.Math.Min(Current + amt, this.Max);

            return oldHealing;
        }
    }
}
