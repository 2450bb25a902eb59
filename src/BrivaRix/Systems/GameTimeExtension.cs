/*
 * Converts a GameTime's elapsed time since the previous update into float seconds.
 */
namespace BrivaRix.Systems;

using Microsoft.Xna.Framework;

public static class GameTimeExtension
{
    public static float GetDeltaTime(this GameTime gt)
    {
        return (float)gt.ElapsedGameTime.TotalSeconds;
    }
}
