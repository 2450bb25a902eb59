/*
 * Makes entities with Blink and MeshColor pulse between two colours by mapping each entity's own
 * elapsed time onto a triangle wave.
 */
namespace BrivaRix.Systems;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components;

public class BlinkSystem : Updateable
{
    private WorldProvider wp;

    public BlinkSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(Microsoft.Xna.Framework.GameTime gt)
    {
        var dt = gt.GetDeltaTime();
        var qd = new Arch.Core.QueryDescription().WithAll<MeshColor, Blink>();
        wp.World.Query(qd, (Arch.Core.Entity entity, ref MeshColor c, ref Blink b) =>
        {
            b.Elapsed += dt;
            // t runs from 0 to 2 per cycle, so p goes 1→0→1: Color1 at cycle start and Color0
            // halfway. For example, Cycle 2 and Elapsed 0.5 give t 0.5 and p 0.5.
            var t = b.Elapsed / b.Cycle % 1.0f * 2.0f;
            var p = System.MathF.Abs(1.0f - t);
            c.Color = Color.Lerp(b.Color0, b.Color1, p);
        });
    }
}
