/*
 * Enums naming four easing curves and two camera angles, yaw and pitch.
 */
namespace BrivaRix.Systems.Camera
{
    public enum InterpolationType
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
    }

    public enum CameraTrackType
    {
        Yaw,
        Pitch,
    }
}
