/*
 * Moves every shark fin mesh along negative X by a fixed step each frame. Once a fin passes the
 * start bound, it is wrapped back to the far end, so fins swim across the scene in a loop.
 */
using Arch.Core;

using Microsoft.Xna.Framework;

using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using System.Numerics;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace BrivaRix.Systems;

public class SharkFinSystem : Updateable
{
    private WorldProvider wp;
    public SharkFinSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        var query = new QueryDescription().WithAll<Transform, NamedMesh>();        
        wp.World.Query(query, (Entity entity, ref Transform tf, ref NamedMesh nm) =>
        {
            if (nm != NamedMesh.SharkFin)
                return;

            // The step is per update, not per elapsed time: at 0.1 units a step, a fin going from
            // 100 to below -20 takes about 1200 updates.
            float speed = 0.1f;
            float start = -20f;
            float end = 100f;
            tf.Position = new Vector3(tf.Position.X - speed, tf.Position.Y, tf.Position.Z);

            // With dive at zero, this and the wrap below leave Z unchanged.
            float dive = 0f;
            tf.Position = new Vector3(tf.Position.X, tf.Position.Y, tf.Position.Z + dive);

            if (tf.Position.X < start)
            {
                tf.Position = new Vector3(end, tf.Position.Y, tf.Position.Z + dive);
            }
        });
    }
}
