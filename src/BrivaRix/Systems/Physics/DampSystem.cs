/*
 * Slows the velocity of every entity carrying Damp and Inertia in a frame-rate-independent way.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components.Physics;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Physics;

public class DampSystem : Updateable
{
    private WorldProvider wp;

    public DampSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        var dt = gt.GetDeltaTime();

        var query = new QueryDescription().WithAll<Damp, Inertia>();
        wp.World.Query(in query,
                       (Entity entity,
                        ref Damp d,
                        ref Inertia i) =>
                       {
                           // Scales by (1 - Factor) per unit of dt. With Factor 0.5, two steps of
                           // dt 0.5 multiply by 0.707 each, giving 0.5 in total, the same as one
                           // step of dt 1.
                           i.Velocity *= MathF.Pow(1 - d.Factor, dt);
                       });
    }
}
