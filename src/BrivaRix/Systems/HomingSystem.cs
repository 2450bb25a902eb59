/*
 * Each frame queries entities without Dead twice: once for those with HighLevelIntent and
 * Transform, once for those with Homing and Transform. Both callbacks receive the components by
 * reference and the entity.
 */
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems;

public class HomingSystem : Updateable
{
    private WorldProvider wp;

    public HomingSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        wp.World.Query(
            new QueryDescription().WithAll<HighLevelIntent, Transform>().WithNone<Dead>(),
            (Entity entity, ref HighLevelIntent hli, ref Transform tf) =>
            {
            });

        wp.World.Query(
            new QueryDescription().WithAll<Homing, Transform>().WithNone<Dead>(),
            (Entity entity, ref Homing h, ref Transform tf) =>
            {
            });
    }
}
