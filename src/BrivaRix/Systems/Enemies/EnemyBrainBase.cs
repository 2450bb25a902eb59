/*
 * Per-frame decision logic shared by the enemy brains during an active battle. Update rebuilds an
 * occupancy map of player structures and takes the base core's cell as the target. It then lets
 * the subclass fill a cost grid and has the Dijkstra helper write distances from the target into
 * dist. Each living enemy whose Smort matches the subclass then gets a one-cell move toward lower
 * distance and, if a structure sits on or next to it, an attack cell. map, dist and target are
 * shared across these methods, so they are only meaningful after the map fill and path finding of
 * the same Update.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Enemies;

public abstract class EnemyBrainBase : Updateable
{
    WorldProvider wp;

    protected MapDimensions mapDimensions { get; private set; }
    protected Entity?[,] map { get; private set; }
    /// <summary>
    /// Keeps its previous value when no base core is found in a frame.
    /// </summary>
    private GridPosition target;

    /// <summary>
    /// Tie-break orders for the four neighbour directions, shared by all brains.
    /// </summary>
    private static Permutations Perm = new Permutations(4);
    /// <summary>
    /// Distance of each cell to target as written by CalculateDistances; always the same size as
    /// map.
    /// </summary>
    private int[,] dist;

    /// <summary>
    /// Only enemies whose Enemy.Smort equals this value are driven by the brain; it also suffixes
    /// the path finding debug config key.
    /// </summary>
    protected abstract int Smort();
    
    /// <summary>
    /// Receives a grid prefilled with 1 per cell; subclasses may add to it or overwrite it before
    /// distances are computed.
    /// </summary>
    protected abstract void DecideBadness(int[,] badness);

    public EnemyBrainBase(WorldProvider wp)
    {
        this.wp = wp;
        InitArrays(wp.StateManager.State.MapDimensions);
    }

    /// <summary>
    /// Reallocates map and dist only when the dimensions differ, so both keep matching
    /// mapDimensions for every loop that indexes them.
    /// </summary>
    private void InitArrays(MapDimensions dimensions)
    {
        if(mapDimensions == dimensions)
            return;

        mapDimensions = dimensions;
        map = new Entity?[mapDimensions.Width, mapDimensions.Height];
        dist = new int[mapDimensions.Width, mapDimensions.Height];
    }

    /// <summary>
    /// The map is rebuilt from scratch each frame, so a removed structure leaves no stale entry.
    /// </summary>
    private void ClearMap()
    {
        for (int x = 0; x < mapDimensions.Width; x++)
        {
            for (int y = 0; y < mapDimensions.Height; y++)
            {
                map[x, y] = null;
            }
        }
    }

    protected abstract Entity FindStructureToAttack(GridPosition pos);

    /// <summary>
    /// True for no move and for the four orthogonal steps; diagonals sum to 2 and are rejected.
    /// </summary>
    protected bool PossibleMovement(int dx, int dy)
    {
        return Math.Abs(dx) + Math.Abs(dy) <= 1;
    }

    private void PathFinding()
    {
        int[,] badness = new int[mapDimensions.Width, mapDimensions.Height];
        for (int x = 0; x < mapDimensions.Width; x++)
        {
            for (int y = 0; y < mapDimensions.Height; y++)
            {
                badness[x, y] = 1;
            }
        }

        DecideBadness(badness);
        wp.DijkstraContinued.CalculateDistances(mapDimensions, target, badness, dist);
    }

    /// <summary>
    /// Picks the in-map orthogonal neighbour with the smallest distance. Cells held by a structure
    /// whose Health is alive are skipped, while empty cells, structures without Health and dead
    /// ones stay eligible. Only a strictly smaller value replaces the best, so ties go to the
    /// direction listed first in the permutation row chosen from the position's hash. Tie-breaks
    /// thus differ between cells but stay the same for one cell. If nothing qualifies or every
    /// distance is at least 1 &lt;&lt; 30, pos is returned.
    /// </summary>
    private GridPosition NextPosition(GridPosition pos)
    {
        int min = 1 << 30;
        GridPosition best = pos;

        GridPosition[] deltas = new GridPosition[]
        {
            new GridPosition(-1, 0),
            new GridPosition(1, 0),
            new GridPosition(0, -1),
            new GridPosition(0, 1),
        };

        int permutation = Perm.PermutationIndexFromHash(pos.GetHashCode());

        for (int i = 0; i < 4; i++)
        {
            GridPosition delta = deltas[Perm.Table[permutation, i]];

            GridPosition n = new GridPosition()
            {
                X = pos.X + delta.X,
                Y = pos.Y + delta.Y
            };
            if (mapDimensions.Contains(n))
            {
                if (map[n.X, n.Y].HasValue)
                {
                    Entity n2 = map[n.X, n.Y].Value;
                    if (n2.Has<Health>() && n2.Get<Health>().Alive())
                        continue;
                }

                int i2 = dist[n.X, n.Y];
                if (i2 < min)
                {
                    min = i2;
                    best = n;
                }
            }
        }

        return best;
    }

    /// <summary>
    /// When the config flag for this Smort is set, spawns one green line per cell, running from the
    /// cell 40% of the way toward its next step, each with TimeAlive and TimeOfDeath(50). This
    /// repeats every Update while the flag is on.
    /// </summary>
    private void DebugPathFinding()
    {
        
        if (wp.Config.GetValue<bool>($"Debug:PathFinding{Smort()}"))
        {
            for (int x = 0; x < wp.StateManager.State.MapDimensions.Width; x++)
            {
                for (int y = 0; y < wp.StateManager.State.MapDimensions.Height; y++)
                {
                    GridPosition pos = new GridPosition(x, y);
                    wp.World.Create(new Transform(),
                        new Line(pos.ToVector2(), Vector2.Lerp(pos.ToVector2(), NextPosition(pos).ToVector2(), 0.4f),
                            1f), new MeshColor(Color.Green),
                        new TimeAlive(),
                        new TimeOfDeath(50));
                }
            }
        }
    }

    /// <summary>
    /// Debug route that ignores costs. Cells within five of the border step one cell inward. Cells
    /// on the ring at five circle it: the Y = 5 edge goes +X, the X = width-5 edge +Y, the Y =
    /// height-5 edge -X and the X = 5 edge -Y. Other inner cells step +X. With width 20, (3,10)
    /// goes to (4,10) and (15,5) to (15,6).
    /// </summary>
    private GridPosition TestMovement(GridPosition pos)
    {
        GridPosition next = pos;
        int cross = 5;

        if (pos.X < cross || pos.Y < cross || pos.X > mapDimensions.Width - cross || pos.Y > mapDimensions.Height - cross)
        {
            if (pos.X < cross)
                pos.X += 1;
            else if (pos.Y < cross)
                pos.Y += 1;
            else if (pos.X > mapDimensions.Width - cross)
                pos.X -= 1;
            else if (pos.Y > mapDimensions.Height - cross)
                pos.Y -= 1;

            return pos;
        }
        else if (pos.X == cross && pos.Y == cross)
        {
            next = new GridPosition() {X = cross + 1, Y = cross};
        }
        else if (pos.X > cross && pos.X < mapDimensions.Width - cross && pos.Y == cross)
        {
            next = new GridPosition() {X = pos.X + 1, Y = pos.Y};
        }
        else if (pos.X == mapDimensions.Width - cross && pos.Y == cross)
        {
            next = new GridPosition() {X = pos.X, Y = pos.Y + 1};
        }
        else if (pos.X == mapDimensions.Width - cross && pos.Y > cross && pos.Y < mapDimensions.Height - cross)
        {
            next = new GridPosition() {X = pos.X, Y = pos.Y + 1};
        }
        else if (pos.X == mapDimensions.Width - cross && pos.Y == mapDimensions.Height - cross)
        {
            next = new GridPosition() {X = pos.X - 1, Y = pos.Y};
        }
        else if (pos.X > cross && pos.X < mapDimensions.Width - cross && pos.Y == mapDimensions.Height - cross)
        {
            next = new GridPosition() {X = pos.X - 1, Y = pos.Y};
        }
        else if (pos.X == cross && pos.Y == mapDimensions.Height - cross)
        {
            next = new GridPosition() {X = pos.X, Y = pos.Y - 1};
        }
        else if (pos.X == cross && pos.Y > cross && pos.Y < mapDimensions.Height - cross)
        {
            next = new GridPosition() {X = pos.X, Y = pos.Y - 1};
        }
        else
        {
            next = new GridPosition() {X = pos.X + 1, Y = pos.Y};
        }

        return next;
    }

    public void Update(GameTime gt)
    {
        if (!wp.ActiveBattle)
            return;

        int smort = Smort();

        // Dimensions can change between battles, so the arrays are checked every frame before the
        // map is refilled.
        InitArrays(wp.StateManager.State.MapDimensions);
        ClearMap();


        // Must run before PathFinding, which needs both the map and the target; with several base
        // cores, the one the query visits last becomes the target.
        wp.World.Query(new QueryDescription().WithAll<PlayerStructure, GridPosition>(),
            (Entity entity, ref PlayerStructure structure, ref GridPosition position) =>
            {
                map[position.X, position.Y] = entity;
                if (entity.Has<BaseCore>())
                {
                    target = position;
                }
            });

        PathFinding();
        DebugPathFinding();

        // Enemy Logic
        wp.World.Query(
            new QueryDescription().WithAll<Enemy, GridPosition, EnemyIntent>().WithNone<Dead>(),
            (Entity entity, ref Enemy enemy, ref GridPosition pos, ref EnemyIntent intent) =>
            {
                // Enemies belonging to another brain are left to that brain's Update.
                if (enemy.Smort != smort)
                {
                    return;
                }

                if (wp.Config.GetValue<bool>("Debug:TestMovement"))
                {
                    intent.Move = TestMovement(pos);
                }
                else
                {
                    intent.Move = NextPosition(pos);
                }


                Entity e;
                GridPosition pos2 = new GridPosition();
                pos2.X = wp.Random.Next(0, mapDimensions.Width);
                pos2.Y = wp.Random.Next(0, mapDimensions.Height);

                // Attack is written only when an adjacent structure without Dead and with a
                // GridPosition exists; otherwise intent.Attack keeps what it held.
                if ((e = FindStructureToAttack(pos)) != Entity.Null && e.Has<GridPosition>())
                {
                    intent.Attack = e.Get<GridPosition>();
                }
            }
        );
    }
}
