/*
 * Component recording, as an integer, when an entity died.
 */
namespace BrivaRix.Components.Time
{
    public struct TimeOfDeath
    {
        public int DeadAt;

        public TimeOfDeath(int d)
        {
            DeadAt = d;
        }
    }
}
