/*
 * Provides a follow camera that sits at a zoom distance along a fixed diagonal offset from the
 * followed entity and looks back along that offset. Shift plus the scroll wheel changes the zoom,
 * clamped to configured limits. Each Update recomputes the target position and eases toward it, or
 * jumps there when far away. SnapZoom and AnimateZoom let other code set the zoom directly, with
 * or without the jump.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Extensions.Configuration;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;

namespace BrivaRix.Systems.Camera
{
    public class TopDownCamera : Updateable, ICamera
    {
        private Vector3 position;
        private Vector3 lookatPosition;
        private Vector3 offsetDir;
        private float offsetAmt;

        private Func<Entity> entityToFollow;

        // These fields are needed for animating zoom
        public Vector3 targetPosition;
        private float speed = 10f;
        private float smoothFactor = .06f;

        public WorldProvider wp { get; private set; }
        /// <summary>
        /// This is recomputed from the live viewport on each read. Because the projection is
        /// rebuilt every frame, it follows window resizes.
        /// </summary>
        public float AspectRatio => wp.GraphicsDevice.Viewport.Width * 1.0f / wp.GraphicsDevice.Viewport.Height;
        public Matrix ViewMatrix { get; set; }
        public Matrix ProjectionMatrix { get; set; }
        public Vector3 Position => position;

        public TopDownCamera(WorldProvider wp, Func<Entity> entityToFollow)
        {
            this.wp = wp;
            this.entityToFollow = entityToFollow;

            float mapDepth = 25f;
            this.position = new Vector3(mapDepth * 0.5f, mapDepth, mapDepth);
            // The unit offset (0,1,1)/√2 puts the camera up and behind along +Z at 45°.
            this.offsetDir = new Vector3(0, 1, 1).Normalized();
            this.offsetAmt = 20f;

            this.lookatPosition = Vector3.Zero;
            this.targetPosition = position;
            // This runs after lookatPosition is set to the origin. A clamped zoom of 30 places the
            // camera at about (0, 21.2, 21.2).
            SnapZoom(30f);
        }

        private void UpdateMatrices()
        {
            Vector3 shake = wp.ScreenShake.GetShakeOffset();
            Vector3 shakenPos = position + shake;
            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(60f),
                AspectRatio,
                0.1f,
                200f
            );
            // The camera looks along -offsetDir, parallel to the line toward the look-at point.
            // Shake moves the eye and the target together, so the angle never wobbles.
            ViewMatrix = Matrix.CreateLookAt(shakenPos, shakenPos - offsetDir, Vector3.Up);
        }

        public void SnapZoom(float zoom)
        {
            offsetAmt = MathHelper.Clamp(
                zoom,
                wp.Config.GetValue<float>("Game:CameraMinZoom"),
                wp.Config.GetValue<float>("Game:CameraMaxZoom")
            );
            targetPosition = _computeTargetPosition(lookatPosition, offsetDir, offsetAmt);
            // This places the camera on the target immediately, with no easing.
            position = targetPosition;
        }

        public void AnimateZoom(float zoom)
        {
            offsetAmt = MathHelper.Clamp(
                zoom,
                wp.Config.GetValue<float>("Game:CameraMinZoom"),
                wp.Config.GetValue<float>("Game:CameraMaxZoom")
            );
            // Only the target moves here. Update then eases the position toward it over later
            // frames.
            targetPosition = _computeTargetPosition(lookatPosition, offsetDir, offsetAmt);
        }

        private Vector3 _computeTargetPosition(Vector3 lookatPosition, Vector3 offsetDir, float offsetAmt) =>
            lookatPosition + offsetAmt * offsetDir;

        public void Update(GameTime gameTime)
        {
            // Don't update camera if game is over.
            if (wp.Level is WaveLevel level && level.State == LevelState.GameOver)
            {
                return;
            }

            KeyboardState kstate = wp.InputManager.GetViewportKeyboardState();
            int scrollDelta = wp.InputManager.GetViewportMouseState().ScrollWheelValue - wp.InputManager.GetPreviousViewportMouseState().ScrollWheelValue;

            // Update zoom with scroll wheel (only when LeftShift is held)
            if (scrollDelta != 0 && kstate.IsKeyDown(Keys.LeftShift))
            {
                // Scrolling up shrinks the offset and zooms in. For example, a wheel delta of 120
                // moves the zoom by 3.6 units before clamping.
                float zoomDelta = scrollDelta * speed * 0.003f;
                offsetAmt = MathHelper.Clamp(
                    offsetAmt - zoomDelta,
                    wp.Config.GetValue<float>("Game:CameraMinZoom"),
                    wp.Config.GetValue<float>("Game:CameraMaxZoom")
                );
            }

            // Update target position based on entity being followed
            Entity entity = entityToFollow();
            if (entity != Entity.Null && entity.Has<Transform>())
            {
                // If the entity is missing or lacks a Transform, the last known look-at point is
                // kept.
                lookatPosition = entity.Get<Transform>().Position;
            }
            targetPosition = _computeTargetPosition(lookatPosition, offsetDir, offsetAmt);

            // Snap camera instantly if too far from target; smoothly transition otherwise
            if (Vector3.Distance(position, targetPosition) > 30f)
            {
                position = targetPosition;
            }
            else
            {
                position = Vector3.Lerp(position, targetPosition, smoothFactor);
            }

            UpdateMatrices();
        }
    }
}
