/*
 * An empty marker struct whose meaning lies only in being attached to an entity.
 */
namespace BrivaRix.Components.Info
{
    public struct PositionIndicator
    {
    }
}
