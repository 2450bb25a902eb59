/*
 * Empty rendering markers; arc cubes and slime splatters both carry DoNotCastShadow.
 */
namespace BrivaRix.Components.Rendering
{
    public struct DoNotCastShadow
    {
    }

    public struct Transparent
    {
    }
}
