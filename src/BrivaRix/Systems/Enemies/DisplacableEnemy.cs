/*
 * Brain for enemies whose Smort is 0. It plugs an adjacency attack check and a health-based cost
 * grid into the shared path finding of its base class.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Enemies;

public class DisplacableEnemy : EnemyBrainBase
{
    public DisplacableEnemy(WorldProvider wp) : base(wp)
    {
    }

    /// <summary>
    /// Diagonals fail PossibleMovement, so only the own cell and four orthogonal neighbours are
    /// checked, in the order (-1,0), (0,-1), (0,0), (0,1), (1,0). It returns the first mapped
    /// structure without Dead, or Entity.Null.
    /// </summary>
    protected override Entity FindStructureToAttack(GridPosition pos)
    {
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                if (PossibleMovement(i, j))
                {
                    GridPosition n = new GridPosition()
                    {
                        X = pos.X + i,
                        Y = pos.Y + j
                    };
                    if (mapDimensions.Contains(n) && map[n.X, n.Y].HasValue)
                    {
                        Entity n2 = map[n.X, n.Y].Value;
                        if (!n2.Has<Dead>())
                        {
                            return map[n.X, n.Y].Value;
                        }
                    }
                }
            }
        }

        return Entity.Null;
    }

    protected override int Smort() => 0;

    /// <summary>
    /// Overwrites every cell: 1 when empty or without Health, otherwise 1 + 2 × current health. A
    /// structure with 5 health therefore costs 11, so cells holding sturdier structures weigh more
    /// in the distance calculation.
    /// </summary>
    protected override void DecideBadness(int[,] badness)
    {
        for (int i = 0; i < mapDimensions.Width; i++)
        {
            for (int j = 0; j < mapDimensions.Height; j++)
            {
                int k = 1;
                if (map[i, j].HasValue)
                {
                    Entity e = map[i, j].Value;
                    if (e.Has<Health>())
                        k = 1 + 2 * e.Get<Health>().Current;
                }

                badness[i, j] = k;
            }
        }
    }
}
