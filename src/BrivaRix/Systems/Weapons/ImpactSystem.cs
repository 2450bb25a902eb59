/*
 * Each Update queries the entities that carry Impact, GameEffect, Transform, TimeAlive and
 * TimeOfDeath, and skips those still above ground. For the rest it removes Impact through a
 * CommandBuffer played back after the query. Only then does it create one ground splatter for each
 * slime impact gathered in a list during the query.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Weapons;

/// <summary>
/// Applies the GameEffect of an impacting projectile once it has landed.
/// A slime effect leaves a splatter on the ground for the rest of the projectile's life.
/// </summary>
public class ImpactSystem : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;
    private List<(Vector3, Color, int)> splats = new();

    public ImpactSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gt)
    {
        splats.Clear();
        var query = new QueryDescription().WithAll<Impact, GameEffect, Transform, TimeAlive, TimeOfDeath>();
        wp.World.Query(in query, (Entity entity, ref Impact im, ref GameEffect ge, ref Transform tf, ref TimeAlive ta, ref TimeOfDeath tod) =>
        {
            // A height of 0 or below counts as landed. A projectile still in the air keeps Impact
            // and is checked again next frame.
            if (tf.Position.Y > 0)
                return;

            if (ge.Type == EffectType.Slime)
                splats.Add((tf.Position, ge.Color == default ? entity.Get<MeshColor>().Color : ge.Color, tod.DeadAt - ta.Millis));
            // Removing Impact makes each projectile apply its effect only once.
            cmd.Remove<Impact>(entity);
        });
        cmd.Playback(wp.World);

        foreach (var (position, color, lifetime) in splats)
        {
            wp.World.Create(
                NamedMesh.UntexturedCircle,
                new Splatter { color = color },
                new MeshColor(color),
                new DoNotCastShadow(),
                new Transform { Position = new Vector3(position.X, 0.05f, position.Z), Scale = new Vector3(2f, 1, 2f) },
                new TimeOfDeath(lifetime)
            );
        }
    }
}
