/*
 * An implosion particle stores its origin, its direction and whether it is exploding or imploding.
 * ImplosionMarker is an empty tag.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Weapons
{
    public enum ImplosionStage
    {
        Explode,
        Implode,
    }

    public struct ImplosionParticle
    {
        public Vector3 Origin;
        public Vector3 Direction;
        public ImplosionStage Stage;
    }

    public struct ImplosionMarker
    {
    }
}
