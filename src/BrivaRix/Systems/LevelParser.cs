/*
 * Turns a text map into entities. Each character names a tile, and each non-empty tile becomes a
 * wall, turret, core or crab enemy at its column and row, while the map size is widened to cover
 * the text. LoadFile first clears player structures and enemies and resets the map size to 1×1,
 * then parses the file.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using System;
using BrivaRix.Components.Hitpoints;
using Microsoft.Xna.Framework;
using System.ComponentModel.DataAnnotations;

namespace BrivaRix.Systems;

public class LevelParser
{
	private enum Tile
	{
		Empty,
		Wall,
		Tower,
		Core,
		Enemy
	}
	/// <summary>
	/// Upper and lower case map the same way. Any other character, tabs included, throws
	/// NotImplementedException.
	/// </summary>
	private static Tile CharToTile(char c)
	{
		return c switch {
			' ' => Tile.Empty,
			'.' => Tile.Empty,
			'w' => Tile.Wall,
			'W' => Tile.Wall,
			'T' => Tile.Tower,
			't' => Tile.Tower,
			'c' => Tile.Core,
			'C' => Tile.Core,
			'e' => Tile.Enemy,
			'E' => Tile.Enemy,
			_ => throw new System.NotImplementedException()
		};
	}
	private struct PlacedTile
	{
		public Tile Tile;
		public GridPosition Pos;
	}



	private static void Spawn(PlacedTile pt, int enemySmartness, WorldProvider wp)
	{
		switch (pt.Tile)
		{
			case Tile.Wall:
				wp.Archetype.Wall.Create(pt.Pos);
				break;
			case Tile.Tower:
				wp.Archetype.Tower.CreateTurret(pt.Pos, 0);
				break;
			case Tile.Core:
				wp.Archetype.BaseCore.Create(pt.Pos, new Health(20));
				break;
			case Tile.Enemy:
				// Grid row Y becomes world Z.
				wp.Archetype.Enemy.CreateCrabEnemy(new Microsoft.Xna.Framework.Vector3(pt.Pos.X, 0.0f, pt.Pos.Y));
				break;
			case Tile.Empty:
				break;
			default:
				throw new NotImplementedException();
		}
	}
	public static void ClearWorld(WorldProvider wp)
	{
		// Destroys are recorded in a command buffer and played back after both queries, so the
		// world is not changed while it is being iterated.
		var cmd = new Arch.Buffer.CommandBuffer(Core.BufferSize);

		QueryDescription queryStructures = new QueryDescription().WithAll<PlayerStructure>();
		wp.World.Query(
			queryStructures,
			(Entity ent, ref PlayerStructure p) =>
			{
				cmd.Destroy(ref ent);
			}
		);

		QueryDescription queryEnemies = new QueryDescription().WithAll<Enemy>();
		wp.World.Query(
			queryEnemies,
			(Entity ent, ref Enemy e) =>
			{
				cmd.Destroy(ref ent);
			}
		);

		cmd.Playback(wp.World, true);
		wp.StateManager.State.MapDimensions = new MapDimensions
		{
			Width = 1,
			Height = 1
		};



	}

	/// <summary>
	/// Every line is parsed before anything spawns, so a bad character throws before any entity is
	/// created. For "ww\nw" the width is 2 (the longest line), the height is 2, and tiles sit at
	/// (0,0), (1,0) and (0,1). A trailing newline adds an empty line and raises the height by one.
	/// </summary>
	public static void ParseAndSpawnIntoWorld(string map, int enemySmartness, WorldProvider wp)
	{
		var parsed = new List<PlacedTile>();

		int mapWidth = 0, mapHeight = 0, y = 0;

		foreach (var line in map.ReplaceLineEndings("\n").Split('\n'))
		{
			int x = 0;
			foreach (char c in line)
			{
				Tile t = CharToTile(c);
				if (t != Tile.Empty)
				{
					parsed.Add(new PlacedTile{ Tile=t, Pos=new GridPosition(x, y)});
				}
				x += 1;
				mapWidth = Math.Max(mapWidth, x);
			}
			y += 1;
			mapHeight = Math.Max(mapHeight, y);

		}

		// Find current map dimensions
		var mapDimensions = wp.StateManager.State.MapDimensions;

		// Union with the new map size, do not overwrite the old map size
		mapDimensions.Unionize(new MapDimensions {
			Width = mapWidth + 1,
			Height = mapHeight + 1
		});

		// Set new dimensions
		wp.StateManager.State.MapDimensions = mapDimensions;

		foreach (var pt in parsed)
		{
			Spawn(pt, enemySmartness, wp);
		}
	}
	public static void LoadFile(string fileName, WorldProvider wp, int enemySmartness=0)
	{
		ClearWorld(wp);
		ParseAndSpawnIntoWorld(System.IO.File.ReadAllText(fileName), enemySmartness, wp);
	}

}
