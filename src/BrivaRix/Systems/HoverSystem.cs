/*
 * Each frame finds the player structure nearest the mouse on the ground plane, within 8 units,
 * that is a turret or a base core, and shows its range. Every DisplayObject entity is destroyed
 * each frame and, when building ranges are visible, recreated as a line from the mouse to that
 * structure plus a translucent circle scaled by its range.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Core.Utils;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems;

public partial class HoverSystem : Updateable
{
    private readonly WorldProvider wp;

    private const float NEAR_DIST = 8f;
    /// <summary>
    /// Distances are compared squared to avoid a square root; 8 units becomes 64.
    /// </summary>
    private const float NEAR_DIST_SQ = NEAR_DIST * NEAR_DIST;

    public HoverSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gameTime)
    {
        // mouse location to measure distances from
        var display = false;
        var circleLoc = Vector2.Zero;
        var mouseLoc = wp.Camera.GetMouseWorldPosition();
        var radius = 1.0f;
        var color = Color.Red;
        // Starting at the cutoff means only structures strictly nearer than 8 units can win, and
        // each winner lowers the bar.
        var closest = NEAR_DIST_SQ;
        wp.World.Query(
            new QueryDescription().WithAll<PlayerStructure, Transform>(),
            (Entity e, ref PlayerStructure a, ref Transform tf) =>
            {
                // Y is dropped, so height does not count toward distance.
                var loc = new Vector2(tf.Position.X, tf.Position.Z);
                var dSq = Vector2.DistanceSquared(mouseLoc, loc);
                if (dSq >= closest)
                {
                    return;
                }

                Color circleColor = Color.Red;

                // All four turret kinds share the simple turret's attack range.
                if (e.Has<Components.Turrets.TurretIntent>() ||
                    e.Has<Components.Turrets.FireTurret>() ||
                    e.Has<Components.Turrets.TeneTurretState>() ||
                    e.Has<Components.Turrets.ElectricTurretState>())
                {
                    radius = wp.StateManager.State.Stats.SimpleTurretStats().AttackRange;
                }
                else if (e.Has<BaseCore>())
                {
                    radius = wp.StateManager.State.Stats.BaseCoreConfiguration.SpawnProtectionRadius;
                    circleColor = Color.Blue;
                }
                else
                {
                    // Other structures return before closest is updated, so they never hide a
                    // turret or core behind them.
                    return;
                }

                display = true;
                closest = dSq;
                circleLoc = loc;
                color = circleColor;
            }
        );

        display = display && wp.ShowBuildInventory && wp.Level.ShowBuildingRanges;

        // Remove the old one
        wp.World.Destroy(new QueryDescription().WithAll<DisplayObject>());

        if (display)
        {
            // Late model it to display the closest within the range.
            wp.World.Create(
                new DisplayObject { },
                new Line()
                {
                    Start = mouseLoc,
                    End = circleLoc,
                    Thickness = 3f
                },
                new MeshColor(color)
            );

            // Alpha 40 makes only the circle translucent; the line keeps the full color.
            color.A = 40;
            wp.World.Create(
                new DisplayObject { },
                NamedMesh.UntexturedCircle,
                new Transparent { },
                new MeshColor(color),
                new Unlit(),
                new DoNotCastShadow(),
                new Transform()
                {
                    Position = new Vector3(circleLoc.X, 0.14f, circleLoc.Y),
                    Scale = new Vector3(radius, 1, radius),
                }
            );
        }
    }
}
