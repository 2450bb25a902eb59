/*
 * Fills the light texture with point-light contributions. The texture is always cleared to black,
 * and by day Draw returns at once, so it stays black. At night each PointLight entity not marked
 * Dead is drawn as a sphere at the light's position and sized to its diameter. Overlapping lights
 * are summed additively, and the shader reads the depth map that DrawDepth renders, so in a frame
 * the depth pass must run first for the depth to be current. LoadContent must run before Draw,
 * because it creates the shader, the drawer and the sphere mesh id.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Drawing;

public class DrawPointlight : Drawable, Loadable
{
    Effect shader;
    private WorldProvider wp;
    private InstancedDrawer<InstanceData> drawer;
    private MeshId meshId;

    public DrawPointlight(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void LoadContent(ContentManager cm)
    {
        shader = cm.Load<Effect>("FX/PointLight");
        drawer = new InstancedDrawer<InstanceData>(wp.GraphicsDevice, wp.MeshLoader.Models);
        // The sphere mesh id is looked up once here and reused for every light.
        meshId = wp.MeshManager.NamedMeshToId(NamedMesh.UntexturedSphere);
    }

    public void Draw(GameTime gameTime)
    {
        wp.GraphicsDevice.SetRenderTarget(wp.RenderTargetStorage.lightTexture);

        // Clearing before the day check means daytime leaves no stale light from an earlier frame.
        wp.GraphicsDevice.Clear(Color.Black);

        var time = wp.Level.GetTimeOfDay();
        // Returning here comes before any device state is changed, so nothing has to be restored
        // on this path.
        if (wp.StateManager.State.IsDay(time))
            return;

        // Additive blending sums overlapping lights, and DepthRead tests depth without writing it,
        // so the light spheres do not hide one another.
        wp.GraphicsDevice.BlendState = BlendState.Additive;
        wp.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
        // Culling clockwise faces draws the sphere's back faces, so a light still renders when the
        // camera is inside its volume.
        wp.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;

        // Indexing a parameter the effect does not declare returns null, so each parameter is set
        // only if it exists.
        if (shader.Parameters["InvCViewProj"] != null)
        {
            var invCViewProj = Matrix.Invert(wp.Camera.ViewMatrix * wp.Camera.ProjectionMatrix);
            shader.Parameters["InvCViewProj"].SetValue(invCViewProj);
        }


        if (shader.Parameters["CViewProj"] != null)
            shader.Parameters["CViewProj"].SetValue(wp.Camera.ViewMatrix * wp.Camera.ProjectionMatrix);
        if (shader.Parameters["DepthTexture"] != null)
            shader.Parameters["DepthTexture"].SetValue(wp.RenderTargetStorage.depthMap);

        var queryDescription = new QueryDescription().WithAll<ComputedTransform, PointLight>().WithNone<Dead>();

        wp.World.Query(in queryDescription, (Entity en, ref ComputedTransform tf, ref PointLight pl) =>
        {
            // Only the scale and the translation from row 4 of the computed matrix are kept, so
            // the entity's rotation and scale are ignored. For example, radius 3 at (1, 2, 5)
            // gives a uniform scale of 6 at (1, 2, 5).
            var transform = Matrix.Identity;
            transform.M11 = 2 * pl.LightRadius;
            transform.M22 = 2 * pl.LightRadius;
            transform.M33 = 2 * pl.LightRadius;
            transform.M41 = tf.Matrix.M41;
            transform.M42 = tf.Matrix.M42;
            transform.M43 = tf.Matrix.M43;
            transform.M44 = 1;
            InstanceData data = new InstanceData(transform,
                pl.LightColor, pl.LightIntensity, pl.LightRadius);
            drawer.AddInstance(shader, meshId.Id, data);
        });

        drawer.FlushInstanceBuffers(shader);
        // Puts back MonoGame's default culling for the draws that follow.
        wp.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
    }

    /// <summary>
    /// Per-instance data: the matrix rows go at 0–48, the color (as a 0–1 Vector4) at 64, the
    /// intensity at 80 and the radius at 84, for 88 bytes in field order.
    /// </summary>
    struct InstanceData : IVertexType
    {
        public Matrix Transform;
        public Vector4 lightColor;
        public float lightIntensity;
        public float lightRadius;
        public InstanceData(Matrix instanceTransform,
            Color lightColor, float lightIntensity, float lightDistance)
        {
            this.Transform = instanceTransform;
            this.lightColor = lightColor.ToVector4();
            this.lightIntensity = lightIntensity;
            this.lightRadius = lightDistance;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return instanceVertexDeclaration; }
        }

        private static VertexDeclaration instanceVertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
            // 4 floats
            new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
            // 4 floats
            new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
            // 4 floats
            new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3),
            // 4 floats
            new VertexElement(64, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
            // 4 floats
            new VertexElement(80, VertexElementFormat.Single, VertexElementUsage.Color, 1),
            // 1 float
            new VertexElement(84, VertexElementFormat.Single, VertexElementUsage.Color, 2)
            // 1 float
        );
    }
}
