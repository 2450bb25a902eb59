using System;

namespace BrivaRix.Components
{
    /// <summary>
    /// Gives entities the "hovering" effect in the air
    /// </summary>
    public struct Bobber
    {
        /// <summary>
        /// How quickly the bob effectrepeats (exclusive of Time)
        /// </summary>
        public float Frequency;

        /// <summary>
        /// How high or low the object should be (exclusive of Time)
        /// </summary>
        public float Base;

        /// <summary>
        /// How high and low the object should go (exclusive of Time)
        /// </summary>
        public float Amplitude;

        /// <summary>
        /// This value should be random. Ensures all bobbers aren't synced.
        /// </summary>
        public float TimeOffset;

        /// <summary>
        /// default(Bobber) and new arrays skip this constructor and leave every field zero,
        /// including Amplitude.
        /// </summary>
        public Bobber()
        {
            Frequency = 1f;
            Base = 0.00f;
            Amplitude = 0.25f;
            // A fresh Random per instance gives each bobber its own phase offset in the range [0,
            // 1000).
            TimeOffset = 1000 * (float)new Random().NextDouble();
        }
    }
}
