using BrivaRix.Systems;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix;

/// <summary>
/// One snapshot of keyboard, mouse and gamepads per frame, taken on the first request after EndUpdate.
/// Global states are the raw device states. Viewport states are what the 3D world may react to: neutral
/// while the window is inactive, and for the mouse also while the cursor is outside the window or over UI.
/// </summary>
public class InputManager
{
    private WorldProvider wp;
    private bool _snapshotTaken;
    private int _blockedScroll;

    private KeyboardState _viewportKeyboard, _previousViewportKeyboard;
    private MouseState _globalMouse, _previousGlobalMouse, _viewportMouse, _previousViewportMouse;
    private GamePadState[] _viewportGamePads = new GamePadState[GamePad.MaximumGamePadCount];

    public void Initialize(WorldProvider wp)
    {
        this.wp = wp;
    }

    private void Snapshot()
    {
        if (_snapshotTaken)
            return;
        _snapshotTaken = true;

        _viewportKeyboard = wp.IsActive ? Keyboard.GetState() : default;
        for (int i = 0; i < _viewportGamePads.Length; i++)
            _viewportGamePads[i] = wp.IsActive ? GamePad.GetState(i) : GamePadState.Default;

        var m = _globalMouse = Mouse.GetState();
        bool blocked = !wp.IsActive
                       || !wp.GraphicsDevice.PresentationParameters.Bounds.Contains(m.X, m.Y)
                       || wp.IngameUI.isMouseOverUI;
        if (blocked)
            _blockedScroll += m.ScrollWheelValue - _previousGlobalMouse.ScrollWheelValue;
        _viewportMouse = blocked
            ? new MouseState(m.X, m.Y, m.ScrollWheelValue - _blockedScroll, ButtonState.Released, ButtonState.Released,
                ButtonState.Released, ButtonState.Released, ButtonState.Released, m.HorizontalScrollWheelValue)
            : new MouseState(m.X, m.Y, m.ScrollWheelValue - _blockedScroll, m.LeftButton, m.MiddleButton,
                m.RightButton, m.XButton1, m.XButton2, m.HorizontalScrollWheelValue);
    }

    public KeyboardState GetViewportKeyboardState()
    {
        Snapshot();
        return _viewportKeyboard;
    }

    public KeyboardState GetPreviousViewportKeyboardState() => _previousViewportKeyboard;

    public MouseState GetViewportMouseState()
    {
        Snapshot();
        return _viewportMouse;
    }

    public MouseState GetPreviousViewportMouseState() => _previousViewportMouse;

    public MouseState GetGlobalMouseState()
    {
        Snapshot();
        return _globalMouse;
    }

    public MouseState GetPreviousGlobalMouseState() => _previousGlobalMouse;

    public GamePadState GetViewportGamePadState(int index)
    {
        Snapshot();
        return _viewportGamePads[index];
    }

    public void EndUpdate()
    {
        Snapshot();
        _previousViewportKeyboard = _viewportKeyboard;
        _previousGlobalMouse = _globalMouse;
        _previousViewportMouse = _viewportMouse;
        _snapshotTaken = false;
    }
}
