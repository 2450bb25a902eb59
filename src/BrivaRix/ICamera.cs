/*
 * Implementers supply the view and projection matrices, a position and wp, and the default methods
 * here do the camera math from them. World points are projected to pixels through both matrices
 * and the viewport of wp.GraphicsDevice. Pixels are turned back into a ray that is cut against the
 * ground at Y = 0. Two-dimensional world points use X and Z, so the mouse helpers return that
 * plane position or its nearest grid cell.
 */
namespace BrivaRix
{
    using BrivaRix.Components;
    using BrivaRix.Components.Rendering;
    using BrivaRix.Systems;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public interface ICamera
    {
        public WorldProvider wp { get; }

        public Matrix ViewMatrix { get; }
        public Matrix ProjectionMatrix { get; }
        public Vector3 Position { get; }
        public Vector2 WorldToScreen(Vector2 world)
        {
            return WorldToScreen(new Vector3(world.X, 0, world.Y));
        }
        public Vector2 WorldToScreen(Vector3 world)
        {
            var v = Vector4.Transform(Vector4.Transform(world, ViewMatrix), ProjectionMatrix);
            // Perspective divide into normalized device coordinates (-1 to 1); these are then
            // mapped to 0..1 with Y flipped, because screen Y grows downward, and scaled to
            // pixels, so NDC (0, 0) lands at the viewport center.
            v /= v.W;
            var screenCoordinates = (new Vector2(v.X, v.Y) + Vector2.One) * 0.5f;
            screenCoordinates.Y = (1 - screenCoordinates.Y);
            screenCoordinates.X *= wp.GraphicsDevice.Viewport.Width;
            screenCoordinates.Y *= wp.GraphicsDevice.Viewport.Height;
            return screenCoordinates;
        }

        public Vector2 ScreenToWorld(Vector2 screen)
        {
            var screenCoordinate = screen;
            screenCoordinate.X /= wp.GraphicsDevice.Viewport.Width;
            screenCoordinate.Y /= wp.GraphicsDevice.Viewport.Height;
            screenCoordinate.Y = 1 - screenCoordinate.Y;
            screenCoordinate = screenCoordinate * 2 - Vector2.One;
            var intermediate = Vector4.Transform(new Vector4(screenCoordinate.X, screenCoordinate.Y, -1, 1), Matrix.Invert(ProjectionMatrix));
            // Setting Z to -1 and W to 0 turns the unprojected point into a direction, so the
            // inverse view below rotates it without adding the camera translation.
            intermediate.Z = -1;
            intermediate.W = 0;
            var normal = Vector4.Transform(intermediate, Matrix.Invert(ViewMatrix)).XYZ().Normalized();
            var basepos = Vector4.Transform(Vector4.UnitW, Matrix.Invert(ViewMatrix)).XYZ();
            Ray R = new Ray(basepos, normal);
            // The box's top face at Y = 0 acts as the ground. Intersects yields null on a miss,
            // which makes p null and the method return Vector2.Zero.
            var distance = R.Intersects(new BoundingBox(new Vector3(-1000, -10, -1000), new Vector3(1000, 0, 1000)));
            var p = basepos + normal * distance;
            if (p.HasValue)
            {
                return new Vector2(p.Value.X, p.Value.Z);
            }
            else
            {
                return Vector2.Zero;

            }


        }

        public Vector2 GetMouseWorldPosition()
        {
            var mouseScreen = new Vector2(wp.InputManager.GetViewportMouseState().X, wp.InputManager.GetViewportMouseState().Y);
            return ScreenToWorld(mouseScreen);
        }

        public GridPosition GetMouseWorldGridPosition()
        {
            // Rounds to the nearest integer, so (2.6, -0.4) becomes cell (3, 0); the cell's Y is
            // the world Z.
            var p = Vector2.Round(GetMouseWorldPosition());

            return new GridPosition() { X = (int)p.X, Y = (int)p.Y };
        }
    }
}
