using Microsoft.Xna.Framework;

namespace BrivaRix.Components
{
    /// <summary>
    /// Denotes an effect that should be played when the point is hit
    /// 
    /// </summary>
    public struct GameEffect
    {
        // The type of effect. The system that displays effects in game
        // will know how to match the type to a visual behavior
        public EffectType Type;
        
        // The color of the effect
        public Color Color;

        /// <summary>
        /// Color is a struct, so the value is copied into the component.
        /// </summary>
        public GameEffect(EffectType type, Color color)
        {
            Type = type;
            Color = color;
        }
    }
}
