/*
 * An empty marker; WaveInfo counts only enemies without it as still alive.
 */
namespace BrivaRix.Components.Hitpoints
{
    public struct Dead
    {
    }
}
