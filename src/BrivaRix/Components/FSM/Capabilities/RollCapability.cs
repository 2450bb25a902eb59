using Arch.Core;

namespace BrivaRix.Components.FSM.Capabilities
{
    /// <summary>
    /// Description: Rolling upon Hill.cs (Tile), receiving speed boost. 
    /// 
    /// Restrictions: ???
    /// Cannot be rolled upon slopes, barriers
    /// </summary>
    public struct RollCapability
    {

    }
}
