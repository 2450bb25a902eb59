/*
 * Turret components: an intent naming a target entity, a target point and whether to shoot; a
 * rotation with a readiness flag; a gun's attack cooldown; and two empty markers.
 */
using Arch.Core;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Turrets
{
    public struct TurretIntent
    {
        public Entity TargetEntity;
        public Vector3 TargetPosition;
        public bool Shoot;
    }

    public struct TurretState
    {
        public float Rotation;
        public bool Ready;
    }

    public struct GunTurretState
    {
        public Cooldown AttackCooldown;
    }

    public struct TurretHead
    {
    }

    public struct FireTurret
    {
    }
}
