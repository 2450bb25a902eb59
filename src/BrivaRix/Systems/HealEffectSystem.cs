/*
 * Spins every heal marker mesh about its vertical axis from its TimeAlive age, so the angle
 * depends only on how long the marker has existed.
 */
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Components.Physics;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems;

public class HealEffectSystem : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;

    public HealEffectSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }



    public void Update(GameTime gameTime)
    {
        var world = wp.World;
        world.Query(new QueryDescription().WithAll<NamedMesh, Transform, TimeAlive>(),
            (Entity entity, ref NamedMesh mesh, ref Transform t, ref TimeAlive ta) =>
            {
                // Yaw is set absolutely at 5 radians per second of age, so 2000 ms gives 10
                // radians; other meshes leave the callback here.
                if (mesh != NamedMesh.Heal)
                {
                    return;
                }
                // rotates the healed texture
                t.Rotation = Quaternion.CreateFromYawPitchRoll(ta.Millis / 1000f * 5, 0, 0);
            });
    }
}
