/*
 * Enum of the two animations that can be referred to by name.
 */
namespace BrivaRix.Components.Rendering
{
    public enum NamedAnimation
    {
        AttackerWalking,
        FlameTurret,
    }
}
