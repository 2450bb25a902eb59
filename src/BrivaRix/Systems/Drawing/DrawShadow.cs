/*
 * Renders the shadow depth pass into the shared shadow-map render target, which stays bound when
 * Draw returns. The light direction comes from the lighting state for the level's time of day. The
 * light view looks at the player's ground position. An orthographic projection is sized to cover
 * the four screen corners projected onto the ground plane. Every entity with MeshId and
 * ComputedTransform and without DoNotCastShadow is queued into the instanced drawer with the
 * "Shadow" technique and then flushed. LoadContent must run first to create the drawer and load
 * the shader.
 */
using System.Collections.Generic;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Drawing;

public class DrawShadow : Drawable, Loadable
{
    private WorldProvider wp;
    private Effect shader;


    private InstancedDrawer<InstanceData> drawer;


    public DrawShadow(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void LoadContent(ContentManager cm)
    {
        drawer = new InstancedDrawer<InstanceData>(wp.GraphicsDevice, wp.MeshLoader.Models);
        shader = cm.Load<Effect>("FX/TheShader");
    }

    public void Draw(GameTime gameTime)
    {
        wp.GraphicsDevice.BlendState = BlendState.Opaque;
        wp.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

        var timeOfDay = wp.Level.GetTimeOfDay();
        var lighting = wp.StateManager.State.GetLighting(timeOfDay);

        // Global Light things
        var lightDir = lighting.LightDirection;

        Vector3 target = new Vector3((float) wp.Util.Positions.Player.X, 0f, (float) wp.Util.Positions.Player.Y);

        float width = 1f;
        float height = 1f;

        const float LARGE_FAR = 400f;
        // The eye sits 200 units back along the light direction, so with a far plane of 400 the
        // player lies mid-range in depth.
        var lightView = Matrix.CreateLookAt(target - LARGE_FAR * .5f * lightDir, target, Vector3.Up);


        // ortho projection for now
        var lightProjection = Matrix.CreateOrthographic(1f, 1f, 0.1f, LARGE_FAR);

        //try to fit all points as close as we can
        var screenEdges = new List<float> {0, wp.GraphicsDevice.Viewport.Width};
        var screenHorizontals = new List<float> {0, wp.GraphicsDevice.Viewport.Height};

        foreach (var x in screenEdges)
        {
            foreach (var y in screenHorizontals)
            {
                var pos = wp.Camera.ScreenToWorld(new Vector2(x, y));


                // ScreenToWorld gives ground-plane coordinates, and its Y becomes world Z at
                // height 0.
                Vector3 wsPos = new Vector3(pos.X, 0, pos.Y);
                var camTransform = lightView * lightProjection;

                // A 1×1 orthographic projection doubles light-space coordinates, so |transform.X|
                // is exactly the full width needed to reach that corner. For example, a corner 30
                // units right of the target gives 60. The starting values of 1 set a minimum size.
                var transform = Vector3.Transform(wsPos, camTransform);

                width  = MathF.Max(width, MathF.Abs(transform.X));
                height = MathF.Max(height, MathF.Abs(transform.Y));
            }
        }

        var lightProj = Matrix.CreateOrthographic(width, height, 0.1f, LARGE_FAR);

        shader.CurrentTechnique = shader.Techniques["Shadow"];
        shader.Parameters["LightDirection"].SetValue(lightDir);
        shader.Parameters["LViewProj"].SetValue(lightView * lightProj);
        // Both matrices are set to the light's view-projection, so this pass renders from the
        // light's point of view.
        shader.Parameters["CViewProj"].SetValue(lightView * lightProj);

        wp.GraphicsDevice.SetRenderTarget(wp.RenderTargetStorage.shadowMapRenderTarget);
        // Depth is cleared to 1 so that any drawn fragment passes the default depth test.
        wp.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1, 0);

        QueryDescription qd = new QueryDescription()
            .WithAll<MeshId, ComputedTransform>()
            .WithNone<DoNotCastShadow>();

        wp.World.Query(in qd, (Entity en, ref MeshId mi, ref ComputedTransform tf) =>
        {
            var instance = new InstanceData(tf.Matrix, Vector4.One, Vector4.Zero);
            drawer.AddInstance(shader, mi.Id, instance);
        });

        // AddInstance draws only when a model's buffer fills, so this call draws everything still
        // queued.
        drawer.FlushInstanceBuffers(shader);
    }

    /// <summary>
    /// Per-instance vertex layout: the matrix is split into four Vector4 rows under BlendWeight
    /// 0–3, followed by two colours and a float at offsets 64, 80 and 96. That makes 100 bytes,
    /// matching the field order, and the shader has to read these semantics.
    /// </summary>
    private struct InstanceData : IVertexType
    {
        public Matrix Transform;
        public Vector4 Color;
        public Vector4 EmissiveColor;
        public float Unlit;

        public InstanceData(Matrix instanceTransform, Vector4 color, Vector4 emissiveColor, float unlit = 0f)
        {
            Transform = instanceTransform;
            Color = color;
            EmissiveColor = emissiveColor;
            Unlit = unlit;
        }

        VertexDeclaration IVertexType.VertexDeclaration => instanceVertexDeclaration;

        private static VertexDeclaration instanceVertexDeclaration = new VertexDeclaration
        (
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
