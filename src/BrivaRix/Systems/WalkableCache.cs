/*
 * Rebuilds each frame a grid of walkable cells. All cells start walkable, then every cell holding
 * a living player structure is blocked. Lookups outside the grid return false, so the empty
 * starting grid reports nothing walkable until the first update.
 */
using Arch.Core;
using Microsoft.Xna.Framework;
using BrivaRix.Components;

namespace BrivaRix.Systems;

public class Walkable : Updateable
{
    private WorldProvider wp;
    private bool[,] walkable;
    public Walkable(WorldProvider wp)
    {
        this.wp = wp;
        walkable = new bool[0, 0];
    }

    public bool this[int x, int y] {
        get
        {
            if (x < 0 || x >= walkable.GetLength(0) || y < 0 || y >= walkable.GetLength(1))
            {
                return false;
            }
            return walkable[x, y];
        }
    }

    public bool this[GridPosition pos] {
        get => this[pos.X, pos.Y];
    }

    public void Update(GameTime gt)
    {
        MapDimensions md = wp.StateManager.State.MapDimensions;
        // The array is reallocated only when the map dimensions change; otherwise it is reused and
        // reset below.
        if (walkable == null || walkable.GetLength(0) != md.Width || walkable.GetLength(1) != md.Height)
        {
            walkable = new bool[md.Width, md.Height];
        }
        for (int i = 0; i < walkable.GetLength(0); i++)
        {
            for (int j = 0;  j < walkable.GetLength(1); j++)
            {
                walkable[i, j] = true;
            }
        }

        var playerStructureQuery = new QueryDescription().WithAll<GridPosition, PlayerStructure>().WithNone<Components.Hitpoints.Dead>();
        wp.World.Query(playerStructureQuery, (Entity e, ref GridPosition gp, ref PlayerStructure pl) => {
            // Grid positions are used directly as indices, so each structure must lie inside the
            // map.
            walkable[gp.X, gp.Y] = false;
        });
    }

}
