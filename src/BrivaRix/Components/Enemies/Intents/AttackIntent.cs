/*
 * An attack request: which of four weapon kinds to use, the world position to aim at, and a Ready
 * flag. It fills the AttackIntent slot of IntermediateLevelIntent.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Enemies.Intents;

public enum WeaponType : int {
    Meelee,
    Grenade,
    Missile,
    PomeGrenade
}

public struct AttackIntent
{
    public WeaponType WeaponType;
    public Vector3 TargetPosition;
    public bool Ready;
}
