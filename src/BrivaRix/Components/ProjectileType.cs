/*
 * Projectile kinds. Gustav has value zero, so a Projectile with no Type set reads as Gustav.
 */
namespace BrivaRix.Components;

public enum ProjectileType
{
    Gustav,
    Bullet,
    Granade
}
