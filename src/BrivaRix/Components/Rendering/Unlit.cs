namespace BrivaRix.Components.Rendering
{
    /// <summary>
    /// Objects with the Unlit component will be ignored by the LightingSystem, preventing any dynamic changes to their rendering
    /// </summary>
    public struct Unlit
    {
        public float Factor;

        /// <summary>
        /// Factor is 1 by default; default(Unlit) would leave it at 0.
        /// </summary>
        public Unlit()
        {
            Factor = 1f;
        }
    }
}
