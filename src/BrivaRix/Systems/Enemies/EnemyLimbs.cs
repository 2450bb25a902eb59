/*
 * Each update rebuilds a grid of which player structure sits in each cell, then ticks the attack
 * and movement cooldowns of every enemy without Dead by the elapsed seconds and carries out its
 * grid-level intents. A move is applied only when the movement cooldown resets and the target cell
 * is on the map and at most one taxicab step away. An attack damages the structure found in the
 * grid at the target cell.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;
using GameTime = Microsoft.Xna.Framework.GameTime;

namespace BrivaRix.Systems.Enemies;

/// <summary>
/// Processes the limbs of the enemy and acts upon their intermediate level intents (lowest level of enemy intents).
/// </summary>
public class EnemyLimbs : Updateable
{
    private WorldProvider wp;

    // basing a map here because it might be useful access to WorldState's map
    private MapDimensions mapDimensions;
    private Entity?[,] map;

    public EnemyLimbs(WorldProvider wp)
    {
        this.wp = wp;
        InitArrays(wp.StateManager.State.MapDimensions);
    }

    private void InitArrays(MapDimensions dimensions)
    {
        // Reallocates only when the dimensions differ from the stored ones, so an unchanged map
        // keeps reusing one array.
        if (mapDimensions == dimensions)
        {
            return;
        }

        mapDimensions = dimensions;
        map = new Entity?[mapDimensions.Width, mapDimensions.Height];
    }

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

    private bool OnMap(GridPosition p) => p.X >= 0 && p.X < mapDimensions.Width && p.Y >= 0 && p.Y < mapDimensions.Height;

    public void Update(GameTime gt)
    {
        var dt = (float)gt.ElapsedGameTime.TotalSeconds;
        InitArrays(wp.StateManager.State.MapDimensions);
        // Clearing first removes structures that were destroyed or moved since the previous
        // update; otherwise their old cells would still look occupied.
        ClearMap();
        var queryDescription = new QueryDescription().WithAll<PlayerStructure, GridPosition>();
        wp.World.Query(in queryDescription, (Entity entity, ref PlayerStructure structure, ref GridPosition position) =>
        {
            map[position.X, position.Y] = entity;
        });

        queryDescription = new QueryDescription().WithAll<Enemy, EnemyIntent, GridPosition>().WithNone<Dead>();
        wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy, ref EnemyIntent intent, ref GridPosition pos) =>
        {
            enemy.AttackCooldown.Reduce(dt);
            enemy.MovementCooldown.Reduce(dt);

            // Movement intent
            if (enemy.MovementCooldown.TryReset())
            {
                // A taxicab distance of 0 keeps the enemy in place and 1 is a single orthogonal
                // step; from (3,4) to (4,5) the distance is 2, so the move is rejected even though
                // the cooldown was already consumed.
                if (pos.TaxiDistance(intent.Move) <= 1 && OnMap(intent.Move))
                {
                    pos = intent.Move;
                }
                else
                {
                    Console.WriteLine($"Brain {enemy.Smort} tried to walk to an invalid location: from {pos} to {intent.Move}!");
                }
            }

            // Attack intent
            if (OnMap(intent.Attack))
            {
                var attackee = map[intent.Attack.X, intent.Attack.Y];
                // TryReset is evaluated last, so the attack cooldown is spent only when the cell
                // holds an entity with Health, and an out-of-reach target still spends it.
                if (attackee is { } attackeeEntity && attackeeEntity.Has<Health>() && enemy.AttackCooldown.TryReset())
                {
                    if (pos.TaxiDistance(intent.Attack) <= 1)
                    {
                        attackeeEntity.Get<Health>().DoDamage(enemy.AttackStrength);
                    }
                    else
                    {
                        Console.WriteLine($"Brain {enemy.Smort} tried an invalid attack (from {pos} to {intent.Attack}");
                    }
                }
            }
        });
    }
}
