/*
 * Applies corrections to the world state on each update. Enemies that cannot dig are kept at or
 * above ground, and players and enemies with inertia are clamped inside the map. The base core's
 * maximum health is reset from the stats configuration, and palm trees are kept at or below a
 * fixed height.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Buffer;

using Microsoft.Xna.Framework;

using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.FSM.Capabilities;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Hitpoints;

namespace BrivaRix.Systems;

public class StupidDuckTapeBugFixSystem : Updateable
{
    private readonly WorldProvider wp;
    private CommandBuffer cmd;

    public StupidDuckTapeBugFixSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    /// <summary>
    /// Keeps coord in 0 to size-1 and zeroes the speed only when it points further out, so motion
    /// back into the map is kept; e.g. coord -0.3 with speed -2 becomes 0 and 0, but with speed +2
    /// the speed stays.
    /// </summary>
    private void Clamp(ref float coord, ref float speed, float size)
    {
        if (coord < 0)
        {
            coord = 0;
            if (speed < 0)
            {
                speed = 0;
            }
        }
        if (coord > size-1)
        {
            coord = size-1;
            if (speed > 0)
            {
                speed = 0;
            }
        }
    }

    public void Update(GameTime gameTime)
    {
        QueryDescription enemyQuery = new QueryDescription().WithAll<Enemy, Transform>().WithNone<DigCapability>();
        wp.World.Query(in enemyQuery, (Arch.Core.Entity e, ref Enemy en, ref Transform tf) =>
        {
            // The vertical velocity is zeroed along with Y, so the enemy does not sink again on
            // the next step.
            if (tf.Position.Y < 0)
            {
                tf.Position.Y = 0;
                if (e.Has<Inertia>())
                {
                    e.Get<Inertia>().Velocity.Y = 0;
                }
            }
        });
        QueryDescription inertiaQuery = new QueryDescription().WithAll<Transform, Inertia>();
        wp.World.Query(in inertiaQuery, (Entity e, ref Transform tf, ref Inertia i) =>
        {
            // Only players and enemies are clamped; other inertial bodies, such as explosion
            // cubes, may leave the map.
            if (!(e.Has<Player>() || e.Has<Enemy>()))
            {
                return;
            }
            // X is bounded by the map width and Z by the map height.
            Clamp(ref tf.Position.X, ref i.Velocity.X, wp.StateManager.State.MapDimensions.Width);
            Clamp(ref tf.Position.Z, ref i.Velocity.Z, wp.StateManager.State.MapDimensions.Height);
        });

        QueryDescription baseCoreHealthQuery = new QueryDescription().WithAll<BaseCore, Health>();
        wp.World.Query(baseCoreHealthQuery, (Entity e, ref BaseCore a, ref Health h) => {
            // Runs every frame, so a change to the configured health reaches Max on the next
            // update; Current is not touched.
            h.Max = wp.StateManager.State.Stats.BaseCoreConfiguration.Health;
        });

        QueryDescription palmTreeQuery = new QueryDescription().WithAll<Transform, NamedMesh>();
        wp.World.Query(palmTreeQuery, (Entity e, ref Transform tf, ref NamedMesh nm) =>
        {
            if (nm != NamedMesh.Palmtree)
                return;

            // Trees already at or below -0.5 are left alone, and higher ones are pushed down to
            // -0.5.
            if (tf.Position.Y <= -0.5f)
                return;

            tf.Position.Y = -0.5f;

        });
    }
}
