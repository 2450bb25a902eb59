/*
 * Turret state holding an attack Cooldown that starts full, at 2 by default.
 */
using BrivaRix.Components.Time;

namespace BrivaRix.Components.Turrets
{
    public struct ElectricTurretState
    {
        public Cooldown AttackCooldown;

        public ElectricTurretState(float cooldownSeconds = 2f)
        {
            AttackCooldown = new Cooldown(cooldownSeconds);
        }
    }
}
