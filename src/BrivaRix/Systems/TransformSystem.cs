/*
 * Builds world matrices. Every Transform gets a ComputedTransform, and roots copy their local
 * matrix. Children combine their local matrix with their parent chain, resolved recursively. A
 * child whose chain reaches a dead entity, or one lacking these components, is destroyed through
 * the command buffer after the query.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Buffer;

using Microsoft.Xna.Framework;

using BrivaRix.Components;

namespace BrivaRix.Systems;

public class TransformSystem : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;
    public TransformSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    /// <summary>
    /// Walks up the parents recursively and, at a root, returns the ComputedTransform stored this
    /// frame, so roots must be updated before children, as Update does.
    /// </summary>
    private (bool valid, Matrix mat) ComputeTransform(Entity e)
    {
        // A false result here passes down to every descendant, which is then destroyed.
        if (!e.IsAlive() || !e.Has<ComputedTransform, Transform>())
        {
            return (false, Matrix.Identity);
        }

        if (e.Has<Parent>())
        {
            ref Parent p  = ref e.Get<Parent>();
            var d = ComputeTransform(p.ParentEntity);
            var valid = d.valid;
            var mat = d.mat;
            // Without inherited rotation, the parent's rotation is cancelled by putting its
            // inverse in front of the parent matrix.
            if (!p.InheritRotation)
            {
                if (p.ParentEntity == Entity.Null || !p.ParentEntity.IsAlive())
                {
                    return (false, Matrix.Identity);
                }
                mat = Matrix.CreateFromQuaternion(Quaternion.Inverse(p.ParentEntity.Get<Transform>().Rotation)) * mat;
            }
            // The local matrix comes first and the parent chain after it, in the row-vector order
            // of XNA-style matrices.
            return (valid, e.Get<Transform>().ToMatrix() * mat);
        }
        return (true, e.Get<ComputedTransform>().Matrix);
    }

    public void Update(GameTime gt)
    {
        var missingComputedTransformQuery = new QueryDescription().WithAll<Transform>().WithNone<ComputedTransform>();
        // Done first, so the root and child queries below also see entities created since the last
        // update.
        wp.World.Add(in missingComputedTransformQuery, new ComputedTransform());

        var noParentQuery = new QueryDescription().WithAll<Transform, ComputedTransform>().WithNone<Parent>();
        wp.World.Query(noParentQuery, (Entity e, ref Transform tf, ref ComputedTransform ctf) =>
        {
            ctf.Matrix = tf.ToMatrix();
        });

        var withParentQuery = new QueryDescription().WithAll<Transform, ComputedTransform, Parent>();
        wp.World.Query(withParentQuery, (Entity e, ref Transform tf, ref ComputedTransform ctf, ref Parent p) =>
        {
            var d = ComputeTransform(e);
            var valid = d.valid;
            var mat = d.mat;
            if (valid)
            {
                ctf.Matrix = mat;
            }
            else
            {
                cmd.Destroy(e);
            }
        });
        cmd.Playback(wp.World);
    }
}
