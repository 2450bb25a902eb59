/*
 * Renders scene depth into the depth map render target, using the "Depth" technique of
 * FX/TheShader and an instanced drawer. LoadContent must run before Draw, because it creates both
 * the shader and the drawer. Every entity with a MeshId and a ComputedTransform is queued as one
 * instance, unless it is marked DoNotCastShadow or Transparent. Draw leaves the depth map bound as
 * the render target.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Drawing;

public class DrawDepth : Drawable, Loadable
{
    private WorldProvider wp;
    private InstancedDrawer<InstanceData> drawer;
    Effect shader;
    public DrawDepth(WorldProvider worldProvider)
    {
        this.wp = worldProvider;
    }

    public void LoadContent(ContentManager cm)
    {
        shader = cm.Load<Effect>("FX/TheShader");
        drawer = new InstancedDrawer<InstanceData>(wp.GraphicsDevice, wp.MeshLoader.Models);
    }

    public void Draw(GameTime gameTime)
    {
        // Opaque blending with default depth testing and writing keeps only the nearest surface at
        // each pixel.
        wp.GraphicsDevice.BlendState = BlendState.Opaque;

        wp.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

        wp.GraphicsDevice.SetRenderTarget(wp.RenderTargetStorage.depthMap);

        // The color is cleared to transparent and the depth to 1.0, the far plane, so any drawn
        // surface passes the depth test.
        wp.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1.0f, 0);

        shader.CurrentTechnique = shader.Techniques["Depth"];

        // View times projection, the row-vector order MonoGame matrices use.
        shader.Parameters["CViewProj"].SetValue(wp.Camera.ViewMatrix * wp.Camera.ProjectionMatrix);
        
        var queryDescription = new QueryDescription()
            .WithAll<MeshId, ComputedTransform>()
            .WithNone<DoNotCastShadow, Transparent>();

        wp.World.Query(in queryDescription, (Entity en, ref MeshId mi, ref ComputedTransform tf) =>
        {
            InstanceData data = new InstanceData(tf.Matrix,
                Vector4.One, Vector4.Zero);
            drawer.AddInstance(shader, mi.Id, data);
        });
        
        // Submits everything queued by the query, so it must come after it.
        drawer.FlushInstanceBuffers(shader);
    }

    /// <summary>
    /// Per-instance vertex data: the 4x4 matrix is sent as four Vector4 rows in BlendWeight 0–3 at
    /// offsets 0, 16, 32 and 48. The two colors follow at 64 and 80 and the unlit flag at 96, for
    /// 100 bytes, so the offsets must follow the field order and sizes.
    /// </summary>
    struct InstanceData : IVertexType
    {
        public Matrix Transform;

        public Vector4 Color;

        public Vector4 EmissiveColor;

        public float Unlit;

        public InstanceData(Matrix instanceTransform, Vector4 color, Vector4 emissiveColor, float unlit = 0)
        {
            this.Transform = instanceTransform;
            this.Color = color;
            this.EmissiveColor = emissiveColor;
            this.Unlit = unlit;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return instanceVertexDeclaration; }
        }

        private static VertexDeclaration instanceVertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
            new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
            new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
            new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3),
            new VertexElement(64, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
            new VertexElement(80, VertexElementFormat.Vector4, VertexElementUsage.Color, 1),
            new VertexElement(96, VertexElementFormat.Single, VertexElementUsage.Color, 2)
        );
    }
}
