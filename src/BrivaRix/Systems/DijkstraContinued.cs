using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Turrets;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace BrivaRix.Systems;

//this thing will not directly manage tiles, what I want instead is a class that i can call to retrieve the best current action, including building a path. that means this thing will run in the background, constantly updating dijkstraState.
//So i cnat request to go to the players location, the core position. I can also request to come closeby and target a specific turret.

public class DijkstraContinued : Updateable
{
    /// <summary>
    /// Keyed by target tile. It is rebuilt from distanceList at the end of every Update.
    /// </summary>
    Dictionary<GridPosition, DistanceData> distanceMap = new();
    List<DistanceData> distanceList = new();

    /// <summary>
    /// The player and core entries are never removed, because Used always reports true for
    /// non-tower types.
    /// </summary>
    DistanceData playerDistance, coreDistance;

    Dictionary<TargetType, DijkstraConfig> dijkstraConfigs = new();

    /// <summary>
    /// CalculateDistances always drains the queue to empty, so one instance can be reused across
    /// calls.
    /// </summary>
    PriorityQueue<GridPosition, int> _pq = new PriorityQueue<GridPosition, int>();
    static GridPosition[] _deltas = new GridPosition[4]
    {
        new GridPosition(-1,0),
        new GridPosition(1,0),
        new GridPosition(0,-1),
        new GridPosition(0,1),
    };

    private int updateCursor;
    private int[,] Badness;
    private WorldProvider wp;

    public DijkstraContinued(WorldProvider worldProvider)
    {
        wp = worldProvider;
        distanceList.Add(playerDistance = new DistanceData() { Type = TargetType.FindPlayer });
        distanceList.Add(coreDistance = new DistanceData() { Type = TargetType.FindCore });
    }

    //make sure the provided grid has the correct size, otherwise create it
    void EnsureCorrectSize(ref int[,] map)
    {
        var dims = wp.StateManager.State.MapDimensions;
        if (map == null || (map.GetLength(0) != dims.Width || map.GetLength(1) != dims.Height))
        {
            map = new int[dims.Width, dims.Height];
        }
    }

    /// <summary>
    /// Only one distance map is recomputed per frame, in round-robin order. A new tower's map reads
    /// int.MaxValue everywhere until its turn comes.
    /// </summary>
    public void Update(GameTime gt)
    {
        foreach (var d in distanceList)
        {
            d.Used = false;
        }

        var query = new QueryDescription()
                .WithAll<Transform, TurretIntent>();

        wp.World.Query(query, (Entity e, ref Transform tf, ref TurretIntent a) =>
        {
            // Turrets standing on the same tile share one tower entry.
            var tile = new GridPosition(tf.Position);
            //its already there, no need to create a new one
            if (distanceMap.ContainsKey(tile))
            {
                distanceMap[tile].Used = true;
                return;
            }

            //we need to create a new one
            var distData = new DistanceData()
            {
                Type = TargetType.FindTower,
                Target = tile,
                Used = true,
            };

            // Filled with int.MaxValue so that an uncomputed tower map reads as unreachable rather
            // than as zero.
            EnsureCorrectSize(ref distData.Dist);
            for (int x = 0; x < distData.Dist.GetLength(0); x++)
                for (int y = 0; y < distData.Dist.GetLength(1); y++)
                    distData.Dist[x, y] = int.MaxValue;
            distanceList.Add(distData);
        });

        EnsureCorrectSize(ref Badness);
        UpdateBadness(Badness);

        // Drops tower entries whose tile no longer holds a turret.
        distanceList.RemoveAll(d => d.Used == false);
        distanceMap.Clear();

        UpdateDistanceData();

        foreach (var dd in distanceList)
        {
            // Player and core are keyed by their current target tile too. If two entries share a
            // tile, the later one in the list wins.
            distanceMap[dd.Target] = dd;
        }
    }

    void UpdateDistanceData()
    {
        //select next one, the update cursor should probably go as far as whatever value in distanceList is max.
        if (updateCursor >= distanceList.Count)
        {
            updateCursor = 0;
        }
        var data = distanceList[updateCursor++];

        if (data.Type == TargetType.FindPlayer)
        {
            // The player and core targets are refreshed only when their turn in the round robin
            // comes.
            data.Target = wp.Util.Positions.Player;
        }
        if (data.Type == TargetType.FindCore)
        {
            data.Target = wp.Util.Positions.Core;
        }

        //update the data here. the data must hold on to a distmap (which needs to be the correct size). Create one if there is none, or update the size
        EnsureCorrectSize(ref data.Dist);
        CalculateDistances(wp.StateManager.State.MapDimensions, data.Target, Badness, data.Dist);
    }

    public Vector3 GetBestLocation(Vector3 from, TargetType type = TargetType.FindPlayer)
    {
        // If FindTower finds no tower maps, this stays on the player map.
        DistanceData data = playerDistance;
        switch(type)
        {
            case TargetType.FindPlayer: data = playerDistance; break;
            case TargetType.FindCore: data = coreDistance; break;
            case TargetType.FindTower:
                {
                    int minDist = int.MaxValue;
                    foreach (var towerDistance in distanceMap.Values)
                    {
                        if (towerDistance.Type == TargetType.FindPlayer || towerDistance.Type == TargetType.FindCore) continue;
                        // Picks the tower whose map reports the smallest distance at the caller's
                        // tile.
                        int dist = towerDistance.GetDistance(new GridPosition(from));
                        if (dist < minDist)
                        {
                            minDist = dist;
                            data = towerDistance;
                        }
                    }
                    break;
                }
        }
            
        return GetBestLocation(from, data.Dist);
    }

    public Vector3 GetBestLocation(Vector3 from, GridPosition target, int radius = 1)
    {
        // For an unknown target, the caller is sent back its own position, so it stays put.
        if (!distanceMap.ContainsKey(target))
        {
            Console.WriteLine("no clue where this guy wants to go");
            return from;
        }
        return GetBestLocation(from, distanceMap[target].Dist, radius);
    }

    Vector3 GetBestLocation(Vector3 from, int[,] grid, int radius = 1)
    {
        var dims = wp.StateManager.State.MapDimensions;
        //if we are not inside the map, just walk to the closest point of the map
        if (from.X < 0 || from.Z < 0 || from.X >= dims.Width || from.Z >= dims.Height)
        {
            return new Vector3(MathHelper.Clamp(from.X, 0, dims.Width - 1), 0, MathHelper.Clamp(from.Z, 0, dims.Height - 1));
        }

        //find among the potential locations around the current tile the lowest number   

        int tileX = (int)Math.Round(from.X);
        int tileZ = (int)Math.Round(from.Z);

        int lowestNumber = int.MaxValue;
        int bestX = tileX;
        int bestZ = tileZ;

        if (grid == null)
        {
            Console.WriteLine("grid is null");
            return from;
        };

        //consider the grid around us
        for (int x = tileX - radius; x <= tileX + radius; x++)
        {
            for (int z = tileZ - radius; z <= tileZ + radius; z++)
            {
                if (x < 0 || z < 0 || x >= grid.GetLength(0) || z >= grid.GetLength(1)) continue;
                if (grid[x, z] < lowestNumber)
                {
                    lowestNumber = grid[x, z];
                    bestX = x;
                    bestZ = z;
                }
            }
        }

        return new Vector3(bestX, 0, bestZ);
    }

    //Implements the basic dijkstra algorithm. the result is stored in the outDists array.. the magnitude and direction of each tile is tared by the badness image.
    public void CalculateDistances(MapDimensions dims, GridPosition src, int[,] badness, int[,] outDists)
    {
        var pq = _pq;
        var deltas = _deltas;

        // With zero dimensions, outDists is left untouched.
        if (dims.Width == 0 || dims.Height == 0) return; //early exit for invalid dimensions

        //reset all values
        for (int x = 0; x < dims.Width; ++x)
            for (int y = 0; y < dims.Height; ++y)
                outDists[x, y] = int.MaxValue;

        // The source is clamped into the map so that the first dequeue indexes a valid tile.
        src.X = Math.Clamp(src.X, 0, dims.Width - 1);
        src.Y = Math.Clamp(src.Y, 0, dims.Height - 1);

        pq.Enqueue(src, 0);
        outDists[src.X, src.Y] = 0;

        while (pq.Count > 0)
        {
            var cur = pq.Dequeue();
            // Reads the stored best rather than the queued priority. An outdated queue entry then
            // re-expands with the current value and improves no neighbour.
            int curDist = outDists[cur.X, cur.Y];

            for (int i = 0; i < 4; ++i)
            {
                var delta = deltas[i];
                GridPosition n = new GridPosition(cur.X + delta.X, cur.Y + delta.Y);
                if (!dims.Contains(n))
                    continue;

                // Entering a tile costs that tile's weight, and the source tile costs nothing. For
                // example, two path steps of weight 1 give 2.
                int newDist = curDist + badness[n.X, n.Y];

                if (newDist < outDists[n.X, n.Y])
                {
                    outDists[n.X, n.Y] = newDist;
                    pq.Enqueue(n, newDist);
                }
            }
        }
    }

    //updates the defensibility of a location. This is done by summing up the action potential for each defensive structure and generating a potential map. 
    //The badness map itself is supposed to be considered when creating the dijkstra map. Also all walkable tiles on the map are weighted. 
    void UpdateBadness(int[,] gridWeights)
    {
        //reset all weights to the base value
        for (int x = 0; x < gridWeights.GetLength(0); x++)
            for (int y = 0; y < gridWeights.GetLength(1); y++)
                gridWeights[x, y] = 2;

        var structureQuery = new QueryDescription().WithAll<PlayerStructure, GridPosition, Components.Hitpoints.Health>();
        wp.World.Query(structureQuery, (Entity e, ref PlayerStructure ps, ref GridPosition pos, ref Components.Hitpoints.Health he) =>
        {
            if (wp.StateManager.State.MapDimensions.Contains(pos))
            {
                // Each structure adds twice its current hitpoints to its own tile.
                gridWeights[pos.X, pos.Y] += he.Current * 2;
            }
        });

        var stats = wp.StateManager.State.Stats.SimpleTurretStats();
        var turretQuery = new QueryDescription().WithAll<TurretIntent, GridPosition>().WithNone<Components.Hitpoints.Dead>();
        wp.World.Query(turretQuery, (Entity e, ref TurretIntent a, ref GridPosition pos) =>
        {
            int range = stats.AttackRange;
            for (int x = pos.X - range; x <= pos.X + range; ++x)
                for (int y = pos.Y - range; y <= pos.Y + range; ++y)
                {
                    if (!wp.StateManager.State.MapDimensions.Contains(new GridPosition(x, y))) continue;

                    // Limits the square to a disc. With range 3, offset (2,2) has 8 ≤ 9 and is
                    // counted; offset (3,1) has 10 and is skipped.
                    if (((pos.ToVector2() - new Vector2(x, y)).LengthSquared() > range * range)) continue;

                    gridWeights[x, y] += stats.AttackStrength;
                }
        });

        //encourages units to take paths
        foreach (var kvp in wp.FloorTiles)
        {
            int x = kvp.Key.X, y = kvp.Key.Y;
            var type = kvp.Value;
            if (type == FloorType.Path)
                gridWeights[x, y] = System.Math.Max(1, gridWeights[x, y] / 2);
        }

        //I also want to make sure non-walkable tiles get a high weight, makes it a lot easier for all downstream calculations.
        foreach (var kvp in wp.FloorTiles)
        {
            var type = kvp.Value;
            int x = kvp.Key.X, y = kvp.Key.Y;
            if (!FloorTypeHelper.IsWalkable(type, true))
                gridWeights[x, y] = 1000000;
        }
    }

    class DistanceData
    {
        public TargetType Type;
        public GridPosition Target;
        public int[,] Dist;

        bool _used;
        public bool Used { get => _used || Type != TargetType.FindTower; set => _used = value; }

        //perform a safe read to get a distance
        public int GetDistance(GridPosition pos)
        {
            // Reads outside the grid count as unreachable.
            if (pos.X < 0 || pos.X >= Dist.GetLength(0) || pos.Y < 0 || pos.Y >= Dist.GetLength(1))
            {
                return int.MaxValue;
            }

            return Dist[pos.X, pos.Y];
        }
    }
}
