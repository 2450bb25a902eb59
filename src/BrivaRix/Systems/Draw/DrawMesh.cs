/*
 * Renders all mesh entities in instanced batches with the "Shaded" technique, lit by the
 * time-of-day lighting and shadowed through a light camera centred on the player. Each frame fits
 * an orthographic light projection to the ground area under the screen corners and binds the
 * shadow map, the matrices and the light colours. It then queues opaque instances and flushes
 * them, switches to non-premultiplied blending, and queues and flushes transparent ones.
 * InstanceData is the per-instance vertex stream, and LoadContent must run before Draw to create
 * the shader and drawer.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Draw;

public class DrawMesh : Drawable, Loadable
{
    private readonly WorldProvider wp;
    private InstancedDrawer<InstanceData> drawer;
    private Effect shader;

    /// <summary>
    /// Its field order must match the declaration offsets: 16 floats of matrix, then colour at 16,
    /// emissive at 20 and unlit at 24, 25 floats in all.
    /// </summary>
    private struct InstanceData : IVertexType
    {
        public Matrix Transform;
        public Vector4 Color;
        public Vector4 EmissiveColor;
        public float Unlit;

        public InstanceData(Matrix instanceTransform,
                            Vector4 color,
                            Vector4 emissiveColor,
                            float unlit = 0.0f)
        {
            Transform = instanceTransform;
            Color = color;
            EmissiveColor = emissiveColor;
            Unlit = unlit;
        }

        VertexDeclaration IVertexType.VertexDeclaration => instanceVertexDeclaration;

        /// <summary>
        /// The matrix goes in as four Vector4 BlendWeight elements 0 to 3, and the two colours and
        /// the unlit factor as Color usages 0 to 2.
        /// </summary>
        static VertexDeclaration instanceVertexDeclaration = new(
            // Instance vertex stream
            //
            // This is kind of sad. I have to manually lay out a mat4 and a
            // vec4 as vertex element formats because `sizeof(Matrix)` and
            // `sizeof(Vector4)` are run-time computed instead of static
            // constants.
            //
            new VertexElement(sizeof(float) * 0, VertexElementFormat.Vector4,
                VertexElementUsage.BlendWeight, 0), // Matrix Column 1
            new VertexElement(sizeof(float) * 4, VertexElementFormat.Vector4,
                VertexElementUsage.BlendWeight, 1), // Matrix Column 2
            new VertexElement(sizeof(float) * 8, VertexElementFormat.Vector4,
                VertexElementUsage.BlendWeight, 2), // Matrix Column 3
            new VertexElement(sizeof(float) * 12, VertexElementFormat.Vector4,
                VertexElementUsage.BlendWeight, 3), // Matrix Column 4
            new VertexElement(sizeof(float) * 16, VertexElementFormat.Vector4,
                VertexElementUsage.Color, 0), // mesh color
            new VertexElement(sizeof(float) * 20, VertexElementFormat.Vector4,
                VertexElementUsage.Color, 1), // emissive color
            new VertexElement(sizeof(float) * 24, VertexElementFormat.Single,
                VertexElementUsage.Color, 2)); // unlit
    }

    public DrawMesh(WorldProvider wp) { this.wp = wp; }

    public void LoadContent(ContentManager cm) {
        shader = wp.Content.Load<Effect>("FX/TheShader");
        drawer = new(wp.GraphicsDevice, wp.MeshLoader.Models);
    }

    public void Draw(GameTime gt) {
        var t = wp.Level.GetTimeOfDay();

        LightingSettings lighting = wp.StateManager.State.GetLighting(t);

        var f = lighting.LightDirection;

        // The player's 2D X and Y become world X and Z on the ground plane.
        var position = new Vector3((float)wp.Util.Positions.Player.X, 0, (float)wp.Util.Positions.Player.Y);

        Vector3 forward = f;
        // Starting at 1 keeps the fitted projection at least one unit wide and high.
        float left = 1.0f;
        float right = 1.0f;


        float dist = 200f * 2f;
        // The light camera sits 200 units back along the light direction, looking at the player.
        Matrix lightView = Matrix.CreateLookAt(position - dist / 2f * forward, position, Vector3.Up);
        //an orthographic projection is useful for shadow mapping. you want to capture all objects in your view matrix
        Matrix lightProjection = Matrix.CreateOrthographic(1, 1, .1f, dist);
        //if you have a large scene, it's likely you need a bigger near plane and far plane

        var screenCornersX = new List<float>() { 0, wp.GraphicsDevice.Viewport.Width };
        var screenCornersY = new List<float>() { 0, wp.GraphicsDevice.Viewport.Height };

        // Each screen corner is projected onto the ground and into the light's 1×1 clip space,
        // where X is twice the light-view X. A corner at light-view X = 3 gives |6|, and a width
        // of 6 spans ±3, which covers it.
        foreach (var cornerX in screenCornersX) {
            foreach (var cornerY in screenCornersY) {
                var point = wp.Camera.ScreenToWorld(new Vector2(cornerX, cornerY));
                var pointV3 = new Vector3(point.X, 0, point.Y);

                var worldViewProj = lightView * lightProjection;
                var shadowMapCoordinates = Vector3.Transform(pointV3, worldViewProj);

                left = MathF.Max(left, MathF.Abs(shadowMapCoordinates.X));
                right = MathF.Max(right, MathF.Abs(shadowMapCoordinates.Y));
            }
        }

        // Rebuilt from the largest extents so the shadow frustum covers everything the camera sees
        // on the ground.
        lightProjection = Matrix.CreateOrthographic(left, right, .1f, dist);

        shader.CurrentTechnique = shader.Techniques["Shaded"];
        shader.Parameters["ShadowMap"].SetValue(wp.RenderTargetStorage.shadowMapRenderTarget);

        shader.Parameters["CViewProj"].SetValue(wp.Camera.ViewMatrix * wp.Camera.ProjectionMatrix);
        shader.Parameters["LightDirection"].SetValue(lighting.LightDirection);
        // These four parameters are set only if the effect declares them, while the three above
        // are set without a null check.
        shader.Parameters["LViewProj"]?.SetValue(lightView * lightProjection);

        shader.Parameters["LightColor"]?.SetValue(lighting.LightColor.ToVector4());
        shader.Parameters["AmbientColor"]?.SetValue(lighting.AmbientColor.ToVector4());

        shader.Parameters["LightTexture"]?.SetValue(wp.RenderTargetStorage.lightTexture);

        // Opaque pass: Transparent entities are excluded and drawn afterwards.
        wp.World.Query(new QueryDescription().WithAll<MeshId, ComputedTransform>().WithNone<Transparent>(),
            (Entity en, ref MeshId mi, ref ComputedTransform tf) =>
            {
                Vector4 color = Vector4.One;
                Vector4 emissive = Vector4.Zero;
                // Without a MeshColor an instance is white and not emissive; emission is the
                // colour scaled by its intensity.
                if (en.TryGet<MeshColor>(out var mc))
                {
                    emissive = mc.EmissiveColor.ToVector4() * mc.EmissiveIntensity;
                    color = mc.Color.ToVector4();
                }

                float unlit = 0.0f;
                if (en.TryGet<Unlit>(out var ul))
                {
                    unlit = ul.Factor;
                }

                // Only the opaque pass forces alpha to 1; the transparent pass keeps the colour's
                // alpha.
                color.W = 1.0f; // force alpha to 1.0

                var data = new InstanceData(tf.Matrix, color, emissive, unlit);
                drawer.AddInstance(shader, mi.Id, data);
            });

        // Opaque instances are flushed before the blend state changes, so they draw with the
        // earlier state.
        drawer.FlushInstanceBuffers(shader);

        // Non-premultiplied blending lets the transparent pass use straight colour alpha with
        // normal depth testing.
        wp.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
        wp.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

        wp.World.Query(new QueryDescription().WithAll<MeshId, ComputedTransform, Transparent>(),
            (Entity en, ref MeshId mi, ref ComputedTransform tf, ref Transparent a) =>
            {
                Vector4 color = Vector4.One;
                Vector4 emissive = Vector4.Zero;
                if (en.TryGet<MeshColor>(out var mc))
                {
                    emissive = mc.EmissiveColor.ToVector4() * mc.EmissiveIntensity;
                    color = mc.Color.ToVector4();
                }

                float unlit = 0.0f;
                if (en.TryGet<Unlit>(out var ul))
                {
                    unlit = ul.Factor;
                }

                var data = new InstanceData(tf.Matrix, color, emissive, unlit);
                drawer.AddInstance(shader, mi.Id, data);
            });

        drawer.FlushInstanceBuffers(shader);
    }
}
