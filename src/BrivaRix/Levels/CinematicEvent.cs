/*
 * Timed cinematic step with its kind, a position and target, and a flag recording whether it has
 * already played.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix
{
    public class CinematicEvent
    {
        public float GameTime { get; set; }
        public CinematicEventType EventType { get; set; }

        public Vector3 Position { get; set; }
        public Vector3 Target { get; set; }

        public bool Played { get; set; }
    }
}
