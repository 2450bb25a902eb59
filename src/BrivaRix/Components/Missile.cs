/*
 * Component pairing a target Entity with a Vector3 of its last known position.
 */
using Arch.Core;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components
{
    public struct Missile
    {
        public Entity Target;
        public Vector3 LastKnownTargetPosition;
    }
}
