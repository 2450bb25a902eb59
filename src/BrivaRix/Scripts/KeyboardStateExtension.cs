/*
 * Provides frame-edge key detection: EndUpdate stores the viewport keyboard state at the end of
 * each frame, and GetKeyPressed compares the current state against it. EndUpdate must run once per
 * frame after all presses are read.
 */
using Microsoft.Xna.Framework.Input;
namespace BrivaRix.Scripts;

public static class KeyboardStateExtension
{
    /// <summary>
    /// Shared by every caller and null until the first EndUpdate.
    /// </summary>
    static KeyboardState? previousState;
    public static void EndUpdate(InputManager im)
    {
        previousState = im.GetViewportKeyboardState();
    }
    /// <summary>
    /// True only when the key is down now and was up in the stored state. Before any EndUpdate, a
    /// held key counts as pressed on every call.
    /// </summary>
    public static bool GetKeyPressed(this KeyboardState state, Keys key)
    {
        if (state.IsKeyDown(key))
        {
            if (previousState.HasValue)
            {
                return !previousState.Value.IsKeyDown(key);
            }
            else
            {
                return true;
            }
        }
        return false;
    }
}
