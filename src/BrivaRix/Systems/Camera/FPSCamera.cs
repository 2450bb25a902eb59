/*
 * Provides a free-look first-person camera. Mouse offset from the viewport centre is smoothed and
 * turned into yaw and pitch. W, A, S and D move the camera along its facing. Its height is pinned
 * above the followed entity when that entity has a Transform. Nothing is updated while the wave
 * level is over or Escape is held.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Arch.Core;
using Arch.Core.Extensions;
using Microsoft.Xna.Framework.Graphics;
using BrivaRix.Components;

namespace BrivaRix.Systems.Camera
{
    public class FPSCamera : Updateable, ICamera
    {
        private Vector3 position;
        private float yaw;
        private float pitch;
        private float moveSpeed = 10.0f;
        private float mouseSensitivity = 0.002f;

        // Private field needed for smoothing.
        private Vector2 previousSmoothedDelta = Vector2.Zero;
        // We need this to avoid wobbles and wiggles.
        private readonly float smoothingFactor = 0.5f;

        // Function to get current player position for camera to look at
        private Func<Entity> entityToFollow;

        public WorldProvider wp { get; private set; }
        public float AspectRatio => 16.0f / 9.0f;
        public Matrix ViewMatrix { get; set; }
        public Matrix ProjectionMatrix { get; set; }
        public Vector3 Position => position;

        /// <summary>
        /// The projection is built once with a 90° field of view, a fixed 16:9 aspect and 0.1 to
        /// 1000 clip planes.
        /// </summary>
        public FPSCamera(WorldProvider wp, Func<Entity> entityToFollow)
        {
            this.wp = wp;
            this.entityToFollow = entityToFollow;
            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(90.0f),
                AspectRatio,
                0.1f,
                1000.0f
            );
        }

        private void UpdateMatrices()
        {
            Vector3 forward = GetForwardDirection();
            ViewMatrix = Matrix.CreateLookAt(position, position + forward, Vector3.Up);
        }

        private Vector3 GetForwardDirection()
        {
            return Vector3.Transform(Vector3.Forward, Matrix.CreateFromYawPitchRoll(yaw, pitch, 0));
        }

        public void Update(GameTime gameTime)
        {
            if (wp.Level is WaveLevel level && level.State == LevelState.GameOver) return;

            if (wp.Level is WaveLevel combatLevel) _ = combatLevel.State;

            KeyboardState kstate = wp.InputManager.GetViewportKeyboardState();
            // Returning here skips the matrix update too, so the view stays frozen while Escape is
            // held.
            if (kstate.IsKeyDown(Keys.Escape)) return;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Viewport viewport = wp.GraphicsDevice.Viewport;
            Point center = new Point(viewport.Width / 2, viewport.Height / 2);

            MouseState mstate = Mouse.GetState(); // We don't use wp.MouseManager since we don't move the mouse in the viewport.
            // The raw delta is the cursor's offset from the viewport centre this frame, read
            // directly from the mouse.
            Vector2 rawMouseDelta = new Vector2(mstate.X - center.X, mstate.Y - center.Y);

            // Apply smoothing to the raw mouse delta
            Vector2 smoothedDelta = Vector2.Lerp(previousSmoothedDelta, rawMouseDelta, smoothingFactor);
            // This is an exponential moving average with factor 0.5. A steady raw delta of 10
            // gives 5, then 7.5, then 8.75, so spikes are halved.
            previousSmoothedDelta = smoothedDelta;

            // Update yaw and pitch using the smoothed delta.
            yaw -= smoothedDelta.X * mouseSensitivity;
            pitch -= smoothedDelta.Y * mouseSensitivity;
            // Pitch is kept just under ±90°. At exactly straight up or down, the forward vector
            // would be parallel to Vector3.Up and CreateLookAt would have no defined orientation.
            pitch = MathHelper.Clamp(pitch, -89.9f * (MathHelper.PiOver2) / 90.0f,
                                                89.9f * (MathHelper.PiOver2) / 90.0f);

            // Keyboard movement.
            KeyboardState keyState = Keyboard.GetState();
            Vector3 forward = GetForwardDirection();
            // Forward × Up yields a horizontal right vector. Its length shrinks as pitch grows,
            // which is why moveDir is normalized before it is applied.
            Vector3 right = Vector3.Cross(forward, Vector3.Up);
            Vector3 moveDir = Vector3.Zero;
            if (keyState.IsKeyDown(Keys.W)) moveDir += forward;
            if (keyState.IsKeyDown(Keys.S)) moveDir -= forward;
            if (keyState.IsKeyDown(Keys.A)) moveDir -= right;
            if (keyState.IsKeyDown(Keys.D)) moveDir += right;
            if (moveDir != Vector3.Zero)
            {
                moveDir.Normalize();
                // Speed is 10 units per second, independent of frame rate. Diagonal movement is
                // normalized so it is not faster.
                position += moveDir * moveSpeed * dt;
            }

            // Stick camera to player height by adjusting the y coordinate.
            Entity player = entityToFollow();
            if (player != Entity.Null && player.Has<Transform>())
            {
                var playerPos = player.Get<Transform>().Position;
                // Any vertical drift from moving along a pitched forward vector is overwritten
                // here. The eye is kept 2.45 units above the player.
                position.Y = playerPos.Y + 2.45f;
            }

            UpdateMatrices();
        }
    }
}
