using Arch.Core;

namespace BrivaRix.Components
{
    /// <summary>
    /// Lets a moving object know it should be following something
    /// </summary>
    public struct Homing
    {
        public Entity LockOn;

        public Homing()
        {
            // Holds Entity.Null until a target is assigned.
            LockOn = Entity.Null;
        }
    }
}
