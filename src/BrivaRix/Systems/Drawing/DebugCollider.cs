/*
 * Each update, places one light-blue, unlit, shadowless circle marker on every entity that has a
 * Transform and a Collider, sized to the collider's radius. Collider positions and radii are first
 * gathered into a queue. Existing marker entities are then reused by overwriting their transforms.
 * Markers left over are destroyed through a command buffer, and colliders still in the queue get
 * newly created markers.
 */
using System.Collections.Generic;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Drawing;

public partial class DebugCollider : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;
    /// <summary>
    /// Pairs of position and radius, filled and drained within each Update call.
    /// </summary>
    private Queue<(Vector3, float)> instances = new();

    public DebugCollider(WorldProvider wp)
    {
        this.wp = wp;
        this.cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gt)
    {
        instances.Clear();
        var queryDescription = new QueryDescription()
            .WithAll<Transform, Collider>();

        wp.World.Query(in queryDescription, (Entity e, ref Transform tf, ref Collider c) =>
        {
            // The scale is the radius, not the diameter: a diameter of 3 gives a uniform scale of
            // 1.5.
            instances.Enqueue((tf.Position, 0.5f * c.Diameter));
        });

        var queryDescription2 = new QueryDescription().WithAll<Transform, DebugColliderMarker>();

        wp.World.Query(in queryDescription2, (Entity e, ref Transform tf, ref DebugColliderMarker a) =>
        {
            if (instances.Count > 0)
            {
                (var pos, var size) = instances.Dequeue();
                tf.Position = pos;
                tf.Scale = Vector3.One * size;
            }
            else
                cmd.Destroy(ref e);
        });

        cmd.Playback(wp.World);

        // Whatever is still queued means there are more colliders than markers, so each remaining
        // pair gets a new marker entity.
        while (instances.Count > 0)
        {
            (var pos, var size) = instances.Dequeue();

            wp.World.Create(new Transform(pos)
                    { Scale = Vector3.One * size },
                new DebugColliderMarker(),
                NamedMesh.UntexturedCircle,
                new MeshColor(Color.LightBlue),
                new Unlit(),
                new DoNotCastShadow());
        }
    }
}
