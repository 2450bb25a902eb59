/*
 * Owns the render targets shared by the drawing systems. These are a 4096-square single-channel
 * shadow map and three window-sized targets: a single-float depth map and HalfVector4 back-buffer
 * and light textures, each with a 24-bit depth buffer. They are created once in LoadContent, with
 * window sizes read from the "Game:WindowWidth" and "Game:WindowHeight" configuration keys.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Drawing;

public class RenderTargetStorage : Loadable, IDisposable
{
    private WorldProvider wp;

    public RenderTargetStorage(WorldProvider wp)
    {
        this.wp = wp;
    }

    /// <summary>
    /// Side length of the square shadow map. Its single-float colour surface alone takes 4096 ×
    /// 4096 × 4 bytes, which is 64 MiB.
    /// </summary>
    const int SHADOWMAP_SIZE = 4096;
    public RenderTarget2D shadowMapRenderTarget;
    public RenderTarget2D backBuffer;
    public RenderTarget2D depthMap;
    public RenderTarget2D lightTexture;

    public void LoadContent(ContentManager cm)
    {
        shadowMapRenderTarget =
            new RenderTarget2D(wp.GraphicsDevice, SHADOWMAP_SIZE, SHADOWMAP_SIZE, false, SurfaceFormat.Single,
                DepthFormat.Depth24);

        depthMap = new RenderTarget2D(
            wp.GraphicsDevice,
            wp.Config.GetValue<int>("Game:WindowWidth"),
            wp.Config.GetValue<int>("Game:WindowHeight"),
            false,
            SurfaceFormat.Single,
            DepthFormat.Depth24
        );

        backBuffer = new RenderTarget2D(
            wp.GraphicsDevice,
            wp.Config.GetValue<int>("Game:WindowWidth"),
            wp.Config.GetValue<int>("Game:WindowHeight"),
            false,
            SurfaceFormat.HalfVector4,
            DepthFormat.Depth24
        );

        lightTexture = new RenderTarget2D(
            wp.GraphicsDevice,
            wp.Config.GetValue<int>("Game:WindowWidth"),
            wp.Config.GetValue<int>("Game:WindowHeight"),
            false,
            SurfaceFormat.HalfVector4,
            DepthFormat.Depth24
        );
    }

    /// <summary>
    /// The fields are null until LoadContent runs, so Dispose is only valid afterwards.
    /// </summary>
    public void Dispose()
    {
        backBuffer.Dispose();
        shadowMapRenderTarget.Dispose();
        depthMap.Dispose();
        lightTexture.Dispose();
    }
}
