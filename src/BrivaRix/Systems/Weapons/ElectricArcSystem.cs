/*
 * Each Update first destroys every ElectricArcCube made the frame before. It then walks each
 * ElectricArc, gathering a chain of points from the source through its living hit entities. When
 * the damage interval has passed, it damages those entities and plays a zap. Each link of the
 * chain is split into jittered segments and collected in a shared list. Only after the query ends
 * does each segment become a new stretched cube entity, tagged with the arc's entity id, so the
 * arc is redrawn with fresh jitter every frame.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Scripts;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Weapons;

/// <summary>
/// Damages every entity an electric arc hit, once per damage interval, and draws the arc
/// as a jittering chain of glowing cubes from its source through each hit entity while it lives.
/// </summary>
public class ElectricArcSystem : Updateable
{
    /// <summary>
    /// Segments per link. Only the inner points of a link are jittered, so consecutive links still
    /// meet exactly at the entities.
    /// </summary>
    private const int JitterSteps = 3;
    private static readonly Color ArcColor = new Color(140, 200, 255);

    private WorldProvider wp;
    /// <summary>
    /// Holds the arc entity's id with each segment's start and end; it is reused and cleared every
    /// Update.
    /// </summary>
    private List<(int, Vector3, Vector3)> segments = new();

    public ElectricArcSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        wp.World.Destroy(new QueryDescription().WithAll<ElectricArcCube>());
        segments.Clear();

        var query = new QueryDescription().WithAll<ElectricArc>();
        wp.World.Query(in query, (Entity entity, ref ElectricArc arc) =>
        {
            var points = new List<Vector3>();
            // The source adds a point one unit above itself only while it is alive and has a
            // Transform. Otherwise the chain starts at the first hit.
            if (wp.World.IsAlive(arc.SourceEntity) && arc.SourceEntity.Has<Transform>())
                points.Add(arc.SourceEntity.Get<Transform>().Position + Vector3.Up);

            // With a 0.5 s interval and a last zap at 10.0 s, the next zap comes on the first
            // frame at or after 10.5 s.
            var zap = gt.TotalGameTime - arc.LastDamageTime >= TimeSpan.FromSeconds(arc.DamageIntervalSeconds);
            foreach (var hit in arc.HitEntities)
            {
                // A hit that is dead or has no Transform is neither drawn nor damaged. One without
                // Health is drawn but takes no damage.
                if (!wp.World.IsAlive(hit) || !hit.Has<Transform>())
                    continue;
                points.Add(hit.Get<Transform>().Position + Vector3.Up * 0.5f);
                if (zap && hit.Has<Health>())
                    hit.Get<Health>().DoDamage(arc.Damage);
            }

            // The timer resets only if some point was gathered, so an arc with nothing left keeps
            // its old LastDamageTime. The write lands in the component because arc is a ref. The
            // sound sits at the chain's last point.
            if (zap && points.Count > 0)
            {
                arc.LastDamageTime = gt.TotalGameTime;
                wp.World.Create(new Sound { SoundEffect = SoundEffectEnum.Zap, PlayEffect = true, Is3D = true, SourcePosition = points[^1] });
            }

            // Links join consecutive points, so a chain of a single point draws nothing.
            for (int p = 1; p < points.Count; p++)
            {
                var from = points[p - 1];
                for (int s = 1; s <= JitterSteps; s++)
                {
                    var to = Vector3.Lerp(points[p - 1], points[p], (float)s / JitterSteps);
                    if (s < JitterSteps)
                        to += new Vector3((float)wp.Random.NextDouble() - 0.5f, (float)wp.Random.NextDouble() - 0.5f, (float)wp.Random.NextDouble() - 0.5f) * 0.6f;
                    segments.Add((entity.Id, from, to));
                    from = to;
                }
            }
        });

        foreach (var (id, from, to) in segments)
        {
            // Each cube sits at its segment's midpoint, 0.06 thick, with its Z scale set to the
            // segment's length.
            var direction = to - from;
            wp.World.Create(
                new ElectricArcCube(id),
                NamedMesh.UntexturedCube,
                new MeshColor(ArcColor) { EmissiveColor = ArcColor, EmissiveIntensity = 2f },
                new Unlit(),
                new DoNotCastShadow(),
                new Transform
                {
                    Position = (from + to) / 2,
                    Rotation = Vector3.Forward.RotationTowards(direction),
                    Scale = new Vector3(0.06f, 0.06f, direction.Length())
                }
            );
        }
    }
}
