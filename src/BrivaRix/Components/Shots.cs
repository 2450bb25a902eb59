/*
 * Shot-effect data: a ground shock with an age and radius bounds, a temperature cooldown with an
 * initial emission and a duration in milliseconds, and an effect-type enum.
 */
using Arch.Core;
using BrivaRix.Archetype;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using BrivaRix.Components.Hitpoints;

namespace BrivaRix.Components;

public struct GroundShock
{
    public int EffectAgeInMs;
    public float MaxRadius;
    public float MinRadius;
}

public struct TemperatureCooldown
{
    public float InitialEmission;
    public int CooldownTimeInMs;
}

public enum EffectType
{
    None,
    Slime
}
