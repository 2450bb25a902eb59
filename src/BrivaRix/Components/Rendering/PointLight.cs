/*
 * Light components. PointLight holds a light's colour, intensity and radius. The fade-in and
 * fade-out structs each carry a time, target values and flags that choose whether the radius, the
 * intensity or both change. LightBlink swings the intensity between two bounds at a fixed
 * interval.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Rendering
{
    public struct PointLight
    {
        public Color LightColor;
        public float LightIntensity;
        public float LightRadius;
    }

    public struct LightFadeIn
    {
        public float FadeInTime;
        public float Radius;
        public float Intensity;
        public bool AffectRadius;
        public bool AffectIntensity;
    }

    public struct LightFadeOut
    {
        public float FadeOutTime;
        public float Radius;
        public float Intensity;
        public bool AffectRadius;
        public bool AffectIntensity;
    }

    public struct LightBlink
    {
        public int IntervalInMs;
        public float MaxIntensity;
        public float MinIntensity;
    }
}
