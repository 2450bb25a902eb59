/*
 * Component holding an entity's age in whole milliseconds; the impact and grenade systems read it.
 */
namespace BrivaRix.Components.Time
{
    public struct TimeAlive
    {
        public int Millis;
    }
}
