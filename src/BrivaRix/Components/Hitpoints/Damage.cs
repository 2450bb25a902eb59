/*
 * Marks which group a damaging entity may hurt. The Gustav and shot builders set TargetType on
 * each projectile.
 */
using Arch.Core;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Hitpoints;

public enum DamageTargetType
{
    All,
    Player,
    EnemyAndProp,
    MovingPlayer
}
public struct Damage
{
  public DamageTargetType TargetType;
}
