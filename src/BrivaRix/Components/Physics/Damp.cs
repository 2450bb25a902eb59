namespace BrivaRix.Components.Physics
{
    /// <summary>
    /// Gives entities the ability to slow down - deaccelerate - over time
    /// </summary>
    public struct Damp  
    {
        public float Factor;

        /// <summary>
        /// Factor is stored as given, with no range check.
        /// </summary>
        public Damp(float f)
        {
            Factor = f;
        }
    }
}
