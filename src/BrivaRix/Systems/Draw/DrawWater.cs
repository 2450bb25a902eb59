/*
 * Draws a water surface as a fixed triangle grid that is built at construction, uploaded in
 * LoadContent and drawn each frame with the "Water" technique. Each vertex carries all three
 * corners of its triangle, with its own corner first, and the shader also receives an accumulated
 * time, the time-of-day lighting, the camera matrices and the depth map. Draw also sets the
 * back-buffer render target and clears it, so it has to run first among the passes that render
 * into that target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Draw;

public class DrawWater : Drawable, Loadable {
    private readonly WorldProvider wp;
    private Effect shader;
    private float time;
    private VertexBuffer vertexBuffer;

    private readonly VertexInput[] plane;

    public DrawWater(WorldProvider wp) {
        this.wp = wp;

        var map = wp.StateManager.State.MapDimensions;

        // With 400 × 100 cells of two triangles each, the grid holds 80,000 triangles, or 240,000
        // vertices.
        plane = GenerateTriangularPlane(400, 100, 2.2f);
        time = 0;
    }

    public void LoadContent(ContentManager cm) {
        //Load content
        shader = wp.Content.Load<Effect>("FX/DepthWater");
        // A dynamic buffer is filled once with the whole grid and never rewritten.
        vertexBuffer = new DynamicVertexBuffer(wp.GraphicsDevice,
            typeof(VertexInput), plane.Length * 4, BufferUsage.WriteOnly);
        vertexBuffer.SetData(plane);
    }

    static VertexInput[] GenerateTriangularPlane(int gridWidth, int gridHeight, float triangleSize) {
        var vertices = new List<VertexInput>();

        // The height of an equilateral triangle: for a side of 2.2 it is about 1.905, so startY is
        // about -47.6 and startX is -440.
        float h = (float)(Math.Sqrt(3) / 2 * triangleSize);
        float startY = -h * gridHeight / 4;
        float startX = -gridWidth * triangleSize / 2;

        // Emits one vertex per corner, each holding the corners rotated so its own comes first:
        // (a, b, c), then (b, c, a), then (c, a, b). All three share the grid's start offset.
        void tri((float, float)[] verts) {
            for (int i = 0; i < 3; i++) {
                vertices.Add(new VertexInput(new Vector4(startX, 0, startY, 0),
                    verts[(i) % 3], verts[(i + 1) % 3], verts[(i + 2) % 3]));
            }
        }

        for (int y = 0; y < gridHeight; y++) {
            for (int x = 0; x < gridWidth; x++) {
                // Odd rows shift by half a side so the triangles tile as a staggered lattice.
                float xOffset = y % 2 == 0 ? 0 : triangleSize / 2;
                float v0x = x * triangleSize + xOffset;
                float v0y = y * h;

                float v1x = v0x + triangleSize / 2;
                float v1y = v0y + h;

                float v2x = v0x + triangleSize;
                float v2y = v0y;

                float v3x = v0x + triangleSize / 2;
                float v3y = v0y - h;

                // The upward triangle lies above the row line through v1, and the downward one
                // below it through v3.
                tri(new (float, float)[] {
                    (v0x,v0y),
                    (v2x,v2y),
                    (v1x,v1y)
                });
                tri(new (float, float)[] {
                    (v0x,v0y),
                    (v3x,v3y),
                    (v2x,v2y)
                });
            }
        }

        return vertices.ToArray();
    }

    /// <summary>
    /// Three positions per vertex use the Position usages 0 to 2, matching Pos0, Pos1 and Pos2 in
    /// order.
    /// </summary>
    struct VertexInput : IVertexType {
        public Vector4 Pos0;
        public Vector4 Pos1;
        public Vector4 Pos2;

        VertexDeclaration IVertexType.VertexDeclaration => VertexDeclaration;
        public static readonly VertexDeclaration VertexDeclaration = new(
        new VertexElement(sizeof(float) * 0, VertexElementFormat.Vector4, VertexElementUsage.Position, 0),
        new VertexElement(sizeof(float) * 4, VertexElementFormat.Vector4, VertexElementUsage.Position, 1),
        new VertexElement(sizeof(float) * 8, VertexElementFormat.Vector4, VertexElementUsage.Position, 2)
        );

        public VertexInput(Vector4 offset, (float, float) a, (float, float) b, (float, float) c) {
            // Each 2D point maps to X and Z at height 0. The offset's W is 0, so the sum has W =
            // 1.
            Pos0 = offset + new Vector4(a.Item1, 0, a.Item2, 1);
            Pos1 = offset + new Vector4(b.Item1, 0, b.Item2, 1);
            Pos2 = offset + new Vector4(c.Item1, 0, c.Item2, 1);
        }
    }

    public void Draw(GameTime gt) {
        // Water draws into the shared back-buffer target, which is cleared to a fixed colour
        // first.
        wp.GraphicsDevice.SetRenderTarget(wp.RenderTargetStorage.backBuffer);
        //clear the back buffer for darkness
        wp.GraphicsDevice.Clear(ClearOptions.Target, new Color(21, 80, 172), 1, 0);

        wp.GraphicsDevice.BlendState = BlendState.Opaque;
        wp.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

        // Time keeps growing for the life of the system and drives the shader's animation.
        time += gt.GetDeltaTime();

        float t = wp.Level.GetTimeOfDay();

        var lighting = wp.StateManager.State.GetLighting(t);

        shader.Parameters["LightDirection"]?.SetValue(lighting.LightDirection);
        shader.Parameters["Time"]?.SetValue(time);
        shader.Parameters["CViewProj"]?.SetValue(wp.Camera.ViewMatrix * wp.Camera.ProjectionMatrix);
        shader.Parameters["Color"]?.SetValue(new Color(0, 133, 242).ToVector4());
        shader.Parameters["CameraPosition"]?.SetValue(wp.Camera.Position);
        // Passed with the depth map so the shader can turn depth samples back into world
        // positions.
        shader.Parameters["InvCViewProj"]?.SetValue(Matrix.Invert(wp.Camera.ViewMatrix * wp.Camera.ProjectionMatrix));
        shader.Parameters["DepthTexture"]?.SetValue(wp.RenderTargetStorage.depthMap);
        shader.Parameters["LightColor"]?.SetValue(lighting.LightColor.ToVector4());
        shader.Parameters["AmbientColor"]?.SetValue(lighting.AmbientColor.ToVector4());

        shader.CurrentTechnique = shader.Techniques["Water"];

        var d = wp.GraphicsDevice;
        d.BlendState = BlendState.Opaque;

        //
        //You need to explicitly tell the graphics card what buffers to send
        //
        d.SetVertexBuffers(new VertexBufferBinding(vertexBuffer));

        foreach (var pass in shader.CurrentTechnique.Passes) {
            //Apply will apply the current set params (like the LightDirection, time,etc)
            //to the passed technique pass 
            pass.Apply();

            //
            //You can try changing the primitive type to the other line-based types if you want
            //
            d.DrawPrimitives(PrimitiveType.TriangleList, 0, plane.Length / 3);
        }
    }
}
