/*
 * Brain for enemies whose Smort is 1, which weigh both structure health and turret coverage. Its
 * cost grid adds twice each player structure's current health to the base cost of 1. It then adds
 * the simple turret's attack strength to every cell within attack range of each turret that is not
 * dead, so overlapping turrets stack. Attack selection uses the same adjacency scan as the Smort-0
 * brains.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Turrets;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Enemies;

public class EnemyBrain1 : EnemyBrainBase
{
    private WorldProvider wp;

    public EnemyBrain1(WorldProvider wp) : base(wp)
    {
        this.wp = wp;
    }

    protected override void DecideBadness(int[,] badness)
    {
        wp.World.Query(
            new QueryDescription().WithAll<PlayerStructure, GridPosition, Health>(),
            (Entity entity, ref PlayerStructure structure, ref GridPosition position, ref Health health) =>
            {
                // Structures outside the map bounds are skipped so the array index stays valid.
                if (!mapDimensions.Contains(position))
                    return;
                badness[position.X, position.Y] += 2 * health.Current;
            });

        // Range and strength are read once per call and apply to every turret alike.
        int r = wp.StateManager.State.Stats.SimpleTurretStats().AttackRange;
        int strength = wp.StateManager.State.Stats.SimpleTurretStats().AttackStrength;

        wp.World.Query(
            new QueryDescription().WithAll<TurretIntent, GridPosition>().WithNone<Dead>(),
            (Entity entity, ref TurretIntent a, ref GridPosition pos) =>
            {
                // Square scan of side 2r+1 trimmed to a disc: with r = 3, offset (2,2) at 8 ≤ 9 is
                // covered while (3,1) at 10 is not.
                for (int x = pos.X - r; x <= pos.X + r; x++)
                {
                    for (int y = pos.Y - r; y <= pos.Y + r; y++)
                    {
                        if (!mapDimensions.Contains(new GridPosition(x, y)))
                            continue;

                        if ((pos.ToVector2() - new Vector2(x, y)).LengthSquared() > r * r)
                            continue;

                        badness[x, y] += strength;
                    }
                }
            });
    }

    /// <summary>
    /// Checks the own cell and its four orthogonal neighbours, returning the first structure
    /// without Dead, or Entity.Null.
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

    protected override int Smort() => 1;
}
