/*
 * Gives a gun enemy a shot Cooldown that starts full at 1.8 units.
 */
using BrivaRix.Components.Time;

namespace BrivaRix.Components.Enemies
{
    public struct GunEnemy
    {
        public Cooldown ShotCooldown;
        public GunEnemy()
        {
            this.ShotCooldown = new Cooldown(1.8f);
        }
    }
}
