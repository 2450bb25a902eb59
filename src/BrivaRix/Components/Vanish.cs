/*
 * Holds an initial scale for a vanishing entity, which defaults to Vector3.One.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Components
{
    public struct Vanish
    {
        public Vector3 InitialScale;

        public Vanish()
        {
            InitialScale = Vector3.One;
        }

        public Vanish(Vector3 initialScale)
        {
            InitialScale = initialScale;
        }
    }
}
