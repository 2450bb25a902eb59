/*
 * Rebuilds each frame a grid of current wall health and tracks the highest maximum health among
 * walls. Cells without a living wall read -1, as does any lookup outside the grid. It also
 * computes 4-bit marching-squares indices over a 2x2 block of cells: one from wall health against
 * a threshold, one from floor walkability.
 */
using System;
using System.Collections.Generic;
using Arch.Core;
using Microsoft.Xna.Framework;
using BrivaRix.Components;

namespace BrivaRix.Systems;

public class WallHealth : Updateable
{
    private WorldProvider wp;
    private int[,] health;
    public WallHealth(WorldProvider wp)
    {
        this.wp = wp;
        health = new int[0, 0];
    }

    public int this[int x, int y] {
        get
        {
            if (x < 0 || x >= health.GetLength(0) || y < 0 || y >= health.GetLength(1))
            {
                return -1;
            }
            return health[x, y];
        }
    }

    public int this[GridPosition pos] {
        get => this[pos.X, pos.Y];
    }

    public int MaxHealth {
        get;
        private set;
    }

    /// <summary>
    /// Bit 0 is pos, bit 1 the cell at +X, bit 2 at +Y and bit 3 the diagonal; a bit is set when
    /// that cell's health exceeds the threshold, e.g. walls only at pos and +X give 3. Cells are
    /// read through wp.Util.WallHealth.
    /// </summary>
    public int WallCollisionMSIndex(GridPosition pos, int threshold)
    {
        var t = threshold;
        var ms_i = 0;
        if (wp.Util.WallHealth[pos] > t) {
            ms_i += 1;
        }
        if (wp.Util.WallHealth[pos + new GridPosition(1, 0)] > t) {
            ms_i += 2;
        }
        if (wp.Util.WallHealth[pos + new GridPosition(0, 1)] > t) {
            ms_i += 4;
        }
        if (wp.Util.WallHealth[pos + new GridPosition(1, 1)] > t) {
            ms_i += 8;
        }
        return ms_i;
    }

    private int FloorTileIndex(GridPosition pos, bool isEnemy)
    {
        // Cells missing from the floor map count as water.
        FloorType floorType = wp.FloorTiles.GetValueOrDefault(pos, FloorType.Water);
        // Walkable cells give 0 and blocked ones 1, so set bits mark obstacles.
        return FloorTypeHelper.IsWalkable(floorType, isEnemy) ? 0 : 1;
    }

    public int TerrainCollisionMSIndex(GridPosition pos, bool isEnemy)
    {
        int marching_squares_index = 0;
        // Same bit layout as the wall index; e.g. only the diagonal cell blocked gives 8.
        marching_squares_index |= FloorTileIndex(pos + new GridPosition(0, 0), isEnemy) << 0;
        marching_squares_index |= FloorTileIndex(pos + new GridPosition(1, 0), isEnemy) << 1;
        marching_squares_index |= FloorTileIndex(pos + new GridPosition(0, 1), isEnemy) << 2;
        marching_squares_index |= FloorTileIndex(pos + new GridPosition(1, 1), isEnemy) << 3;

        return marching_squares_index;
    }

    public void Update(GameTime gt)
    {
        MapDimensions md = wp.StateManager.State.MapDimensions;
        // The array is regrown only when it is smaller than the map; a larger one is kept and
        // fully reset.
        if (health == null || health.GetLength(0) < md.Width || health.GetLength(1) < md.Height)
        {
            health = new int[md.Width, md.Height];
        }
        for (int i = 0; i < health.GetLength(0); i++)
        {
            for (int j = 0;  j < health.GetLength(1); j++)
            {
                health[i, j] = -1;
            }
        }

        // Reset every frame so that removing the strongest wall lowers it; it stays 0 when there
        // are no walls.
        MaxHealth = 0;

        var wallQuery = new QueryDescription().WithAll<GridPosition, Wall, Components.Hitpoints.Health>().WithNone<Components.Hitpoints.Dead>();
        wp.World.Query(wallQuery, (Entity e, ref GridPosition gp, ref Wall w, ref Components.Hitpoints.Health h) => {
            health[gp.X, gp.Y] = h.Current;
            MaxHealth = Math.Max(MaxHealth, h.Max);
        });

    }
}
