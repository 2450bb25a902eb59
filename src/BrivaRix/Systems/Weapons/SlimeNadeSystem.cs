/*
 * Creates a command buffer sized by Core.BufferSize and, on each update, queries entities that
 * have both Splatter and Transform. The query callback body is empty, so no component is read or
 * changed.
 */
using BrivaRix.Components;
using BrivaRix.Components.Time;
using Arch.Core;
using Arch.Buffer;

using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using BrivaRix.Components.Hitpoints;
using Arch.Core.Extensions;

namespace BrivaRix.Systems.Weapons;

public class SlimeNadeSystem : Updateable
{
    private Arch.Buffer.CommandBuffer cmd;
    private WorldProvider wp;

    public SlimeNadeSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new Arch.Buffer.CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gt)
    {
        var query = new QueryDescription().WithAll<Splatter,
                                                           Transform>();
        wp.World.Query(ref query,
                             (Entity entity,
                              ref Splatter slime,
                              ref Transform tf) =>
                             {
                             });
    }
}
