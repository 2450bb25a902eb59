// Stand-in for Bloom_Sample.BloomFilter, the renderer's bloom post-effect: it adds no glow. Draw returns a render
// target cleared to transparent black, so the game's additive pass leaves the image as it is.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Bloom_Sample;

public class BloomFilter : IDisposable
{
    GraphicsDevice _device;
    RenderTarget2D _target;

    /// <summary>The content and the trailing argument (null at the only call) are not needed without a glow pass.</summary>
    public void Load(GraphicsDevice graphicsDevice, ContentManager content, int width, int height, SurfaceFormat format, object settings)
    {
        _device = graphicsDevice;
        _target = new RenderTarget2D(graphicsDevice, width, height, false, format, DepthFormat.None);
    }

    public Texture2D Draw(Texture2D inputTexture, int width, int height)
    {
        _device.SetRenderTarget(_target);
        _device.Clear(Color.Transparent);
        return _target;
    }

    public void Dispose() => _target?.Dispose();
}
