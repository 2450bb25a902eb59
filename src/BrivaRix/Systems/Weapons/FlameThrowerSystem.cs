/*
 * Turns the firing windows set on flame throwers into visuals and damage. Each frame it rebuilds a
 * per-cell burning grid from every active flame's line, gives a Burning component to each
 * non-player entity standing on a burning cell, and then counts the firing windows down. The grid
 * is cleared at the start of each frame. It carries one extra last slot that takes coordinates
 * outside the map.
 */
using Arch.Core;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Weapons;
using BrivaRix.Components;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems;

public class FlameThrowerSystem: Updateable
{
    private WorldProvider wp;
    /// <summary>
    /// Row-major flags, one per map cell, plus a final sink slot for out-of-map coordinates.
    /// </summary>
    private bool[] burning;
    
    public FlameThrowerSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    private void InitArray()
    {
        var area = wp.StateManager.State.MapDimensions.Area()+1;
        // The array is reallocated only when the map area grows. Otherwise it is reused and
        // cleared.
        if (burning == null || burning.Length < area)
        {
            burning = new bool[area];
        }
        Array.Fill(burning, false);
    }
    
    /// <summary>
    /// Returns the row-major index, for example width 10 and (3, 2) give 23. Any coordinate outside
    /// the map maps to the sink slot.
    /// </summary>
    private int Idx(int x, int y)
    {
        var dim = wp.StateManager.State.MapDimensions;
        if (x < 0 || x >= dim.Width)
            return burning.Length-1;
        if (y < 0 || y >= dim.Height)
            return burning.Length-1;
        return wp.StateManager.State.MapDimensions.Width*y+x;
    }
    
    public void Update(GameTime gt)
    {
        InitArray();
        
        var world = wp.World;
        var ftEffectQuery = new QueryDescription()
            .WithAll<Transform, FlameThrower>();
        
        // mark all grid cells where flames are
        // loop 1
        world.Query(in ftEffectQuery, (Entity entity, ref Transform tf, ref FlameThrower ft) =>
        {
            if (ft.RemainingFiringMillis <= 0)
                return;
            // flame thrower visuals (flames)
            var start = tf.Position;
            // The flame is drawn at a fixed height of 1.4. The end is lifted to match, and the
            // start is moved 0.5 toward the target.
            start.Y = 1.4f; 
            var end = ft.Target;
            end.Y = start.Y;
            start += (end - start).Normalized() * 0.5f; // offset start
            wp.Archetype.Flame.Create(start, end - start, 0.2f, 0.5f, 20, 1000, false);
        });
        world.Query(in ftEffectQuery, (Entity entity, ref Transform tf, ref FlameThrower ft) =>
        {
            if (ft.RemainingFiringMillis <= 0)
                return;
            
            // add flame effects to buffer
            var start = new Vector2(tf.Position.X, tf.Position.Z);
            var end = new Vector2(ft.Target.X, ft.Target.Z );
            var dir = end - start;
            var dirLength = dir.Length();
            dir /= dirLength;
            var parts = dir * (1 / 3f);
            var s = start;
            // Samples the line every third of a unit, ceil(length × 3) times. A length of 2 gives
            // 6 samples, from 0 to 5/3. A zero-length line marks nothing.
            for (int t = 0; t < dirLength*3; t++)
            {
                var idx = new GridPosition(s);
                burning[Idx(idx.X, idx.Y)] = true;
                s += parts;
            }
        });
        
        // Clears the sink slot, so marks that fell outside the map never set anything on fire.
        burning[burning.Length-1] = false;
        // The set ensures each entity is processed once.
        var burners = new HashSet<Entity>();
        
        // mark entities that are on a burning cell
        //  lool 2
        var enemyQuery = new QueryDescription()
            .WithAll<Transform, Health>()
            .WithNone<Dead, Player, PlayerStructure>();
        world.Query(in enemyQuery, (Entity entity, ref Transform tf, ref Health he) =>
        {
            var pos = new Vector2(tf.Position.X, tf.Position.Z);

            var gp = new GridPosition(pos);
            if (burning[Idx(gp.X, gp.Y)])
            {
                burners.Add(entity);
            }
        });

        // entities that are on a burning cell burn for at least n seconds
        //  loop 3
        const float minSecondsBurning = 10f;
        foreach (var burner in burners)
        {
            var b = burner;
            if (b.Has<Burning>())
            {
                // update burning time
                ref var burning = ref b.Get<Burning>();
                // Standing in flames raises the remaining burn to at least 10 s. A longer burn
                // already in place is kept.
                burning.SecondsRemaining = MathF.Max(burning.SecondsRemaining, minSecondsBurning);
            }
            else
            {
                var burning = new Burning(minSecondsBurning);
                b.Add(in burning);
            }
        }

        //  loop 4
        var deduct = gt.ElapsedGameTime.Milliseconds;
        
        // fire down fire time for flame throwers
        var ftShoot = new QueryDescription()
            .WithAll<FlameThrower>();

        world.Query(in ftShoot, (Entity entity, ref FlameThrower ft) =>
        {
            // The count is clamped at zero, so it never goes negative.
            ft.RemainingFiringMillis = Math.Max(0, ft.RemainingFiringMillis - deduct);
        });
    }
}
