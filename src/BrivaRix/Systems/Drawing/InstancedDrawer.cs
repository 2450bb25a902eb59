/*
 * Batches per-instance data by model index and issues hardware-instanced draws. Each model gets an
 * InstanceBuffer of 16384 slots. AddInstance appends to it and draws and resets it once it is
 * full. FlushInstanceBuffers draws and resets whatever remains for every model. The buffers array,
 * the white fallback texture and the GPU instance buffer are static. They are therefore shared by
 * all drawers with the same T, and constructing another drawer replaces the buffers array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Systems.Drawing;

public class InstancedDrawer<T> where T : struct, IVertexType
{
    GraphicsDevice device;

    /// <summary>
    /// Static per closed generic type, so this is one array per T.
    /// </summary>
    private static InstanceBuffer[] buffers;

    private static Texture2D whiteTexture;

    private static VertexBuffer instanceBuffer;

    Model[] models;

    public InstancedDrawer(GraphicsDevice device, Model[] models)
    {
        this.device = device;
        if (whiteTexture == null)
        {
            whiteTexture = new Texture2D(device, 1, 1);
            whiteTexture.SetData(new[] {Color.White});
        }

        this.models = models;
        buffers = new InstanceBuffer[models.Length];

        for (int i = 0; i < buffers.Length; i++)
        {
            buffers[i] = new InstanceBuffer();
        }
    }

    private static void DrawInstances(GraphicsDevice device, Model model, Effect shader, InstanceBuffer buf)
    {
        if (buf.count == 0)
        {
            return;
        }

        //resize instance buffer
        if (instanceBuffer == null || instanceBuffer.VertexCount < buf.count)
        {
            if (instanceBuffer != null)
            {
                instanceBuffer.Dispose();
            }

            instanceBuffer =
                new DynamicVertexBuffer(device, typeof(T), buf.data.Length, BufferUsage.WriteOnly);
        }

        //set instance buffer data
        instanceBuffer.SetData(buf.data, 0, buf.count);

        //do the draw call
        foreach (var mesh in model.Meshes)
        {
            foreach (var meshPart in mesh.MeshParts)
            {
                // Stream 0 carries mesh vertices at frequency 0. Stream 1 advances one
                // InstanceData element per instance.
                device.SetVertexBuffers(new VertexBufferBinding(meshPart.VertexBuffer, meshPart.VertexOffset, 0),
                    new VertexBufferBinding(instanceBuffer, 0, 1));
                device.Indices = meshPart.IndexBuffer;

                // A white texture is used when the part's effect is not a BasicEffect or has no
                // texture.
                var albedo = (meshPart.Effect as BasicEffect)?.Texture;

                if (albedo == null)
                {
                    albedo = whiteTexture;
                }

                // The null-conditional skips shaders that have no Albedo parameter.
                shader.Parameters["Albedo"]?.SetValue(albedo);

                foreach (var pass in shader.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    device.DrawInstancedPrimitives
                    (
                        PrimitiveType.TriangleList, 0,
                        meshPart.StartIndex, meshPart.PrimitiveCount, buf.count
                    );
                }
            }
        }
    }

    /// <summary>
    /// id indexes both buffers and models, so it must be below models.Length.
    /// </summary>
    public void AddInstance(Effect shader, int id, T data)
    {
        if (buffers[id].Add(data))
        {
            DrawInstances(device, models[id], shader, buffers[id]);
            buffers[id].Reset();
        }
    }

    public void FlushInstanceBuffers(Effect shader)
    {
        for (int i = 0; i < buffers.Length; i++)
        {
            DrawInstances(device, models[i], shader, buffers[i]);
            buffers[i].Reset();
        }
    }

    private class InstanceBuffer
    {
        public T[] data;
        public int count { get; private set; }

        public InstanceBuffer(int capacity = 16384)
        {
            data = new T[capacity];
            count = 0;
        }

        public bool Add(T instance)
        {
            // Returns true once the array is full, and Reset must follow before the next Add or
            // the index overruns. AddInstance does this.
            data[count++] = instance;

            return count == data.Length;
        }

        public void Reset()
        {
            count = 0;
        }
    }
}
