namespace BrivaRix.Components.Enemies
{
    /// <summary>
    /// Splitters split into two if they hit an Entity with SimbaDamage at the time
    /// </summary>
    public struct SplitterEnemy
    {
        public int SplitLevel;

        public int SplitTotalLevels;

        /// <summary>
        /// With one argument the total equals the starting level, so SplitterEnemy(3) gives level 3
        /// of 3.
        /// </summary>
        public SplitterEnemy(int splitLevel)
        {
            this.SplitLevel = splitLevel;
            SplitTotalLevels = splitLevel;
        }

        public SplitterEnemy(int splitLevel, int splitTotalLevels)
        {
            this.SplitLevel = splitLevel;
            this.SplitTotalLevels = splitTotalLevels;
        }
    }
}
