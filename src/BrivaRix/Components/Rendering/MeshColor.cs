/*
 * Per-mesh base color plus emissive color and intensity. The constructor leaves emission off, with
 * a default color and zero intensity.
 */
using Microsoft.Xna.Framework;
namespace BrivaRix.Components.Rendering
{
    public struct MeshColor
    {
        public Color Color;

        public Color EmissiveColor;
        public float EmissiveIntensity;

        public MeshColor(Color color)
        {
            Color = color;
            EmissiveColor = new Color();
            EmissiveIntensity = 0;
        }
    }
}
