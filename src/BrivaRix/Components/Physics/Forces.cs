/*
 * Physics components: Forces carries one force vector and Gravity is an empty marker.
 * PomegrenadeSystem gives every seed it spawns both of them.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Physics
{
    public struct Forces
    {
        public Vector3 Force;
    }

    public struct Gravity
    {
    }
}
