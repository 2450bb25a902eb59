/*
 * Holds an ordered list of keyframes for one camera track and picks which keyframe answers a given
 * time.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Camera
{
    public class CameraTimeline<T>
    {
        // List of keyframes.
        public List<CameraKeyframe<T>> Keyframes = new();

        // Evaluate the timeline at a given time.
        public T Evaluate(float time, Vector3 cameraPosition)
        {
            foreach (var keyframe in Keyframes)
            {
                // Ranges are inclusive and the list is scanned in order, so a time on a shared
                // boundary goes to the earlier keyframe in the list.
                if (time >= keyframe.StartTime && time <= keyframe.EndTime)
                {
                    return keyframe.Evaluate(time, cameraPosition);
                }
            }
            // Outside every range, the last listed keyframe that ended before the time is held,
            // because its clamped t gives its end value. Before any keyframe, the first one is
            // used. An empty list yields default(T).
            var held = Keyframes.LastOrDefault(keyframe => keyframe.EndTime < time) ?? Keyframes.FirstOrDefault();
            return held == null ? default(T) : held.Evaluate(time, cameraPosition);
        }
    }
}
