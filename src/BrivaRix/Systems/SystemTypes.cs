/*
 * Shared constants and enums. Core.BufferSize is the size given to the CommandBuffers of
 * ImpactSystem and PomegrenadeSystem. LightingSettings groups the light colour, the ambient colour
 * and the light direction.
 */
namespace BrivaRix.Systems;

public static class Core
{
    public const int BufferSize = 128;
}

public enum UIState
{
    Level,
    Menu,
    Paused,
}

public enum LevelState
{
    Build,
    GettingReady,
    Fight,
    AfterFightTime,
    UnlockScreen,
    GameOver,
}

public enum TargetType
{
    FindPlayer,
    FindCore,
    FindTower,
}

public struct LightingSettings
{
    public Color LightColor;
    public Color AmbientColor;
    public Vector3 LightDirection;
}
