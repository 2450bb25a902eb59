/*
 * Area damage settings: a radius, damage, two fuse times in milliseconds, and a kind chosen from
 * normal, slime grenade, tentacle nest and grenade.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components.Time;

namespace BrivaRix.Components.Hitpoints;

public enum SplashDamageType
{
    Normal, SlimeNade, TentacleNest, Grenade
}
public struct SplashDamage
{
    public int DamageRadius;
    public int Damage;
    public int FuseTimeInMiliseconds;
    public int FuseActiveTimeInMiliseconds;
    public SplashDamageType SplashDamageType;
}
