/*
 * Builds a level from its map image and content. Every pixel of the PNG becomes a floor-tile
 * entity whose type comes from the pixel's RGB, and the resulting position-to-type lookup is
 * stored on the world provider. LoadLevel then places the level's mesh pieces around the map
 * centre, spawns the core and the player on the one tile of each matching floor type, and adds a
 * cursor. For level 1 it also scatters looping 3D ambient sound emitters. The world provider holds
 * the shared state: LoadTiles writes MapDimensions and FloorTiles, and LoadLevel reads both
 * afterwards, so the tiles must load first.
 */
using System;
using System.Linq;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Hitpoints;

using Microsoft.Extensions.Configuration;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Formats;
using BrivaRix;

namespace BrivaRix.Systems;

public class LevelLoader
{

    /// <summary>
    /// Gives both methods the world, configuration, state manager, mesh manager and archetype
    /// factories.
    /// </summary>
    private WorldProvider wp;

    public LevelLoader(WorldProvider wp)
    {
        this.wp = wp;
    }
    /// <summary>
    /// Reads one image and creates one entity per pixel. Alpha is ignored: only red, green and blue
    /// reach FloorTile and the debug colour.
    /// </summary>
    private void LoadTiles(string path)
    {
        // When Debug:DrawFloorTiles is set, each tile also gets a visible coloured plane;
        // otherwise the tiles exist only as data.
        bool draw = wp.Config.GetValue<bool>("Debug:DrawFloorTiles");

        using (Image<Rgba32> image = Image.Load<Rgba32>(path))
        {

            int width = image.Width;
            int height = image.Height;

            // The map size is the image size in pixels, with one grid cell per pixel, so a 100×70
            // image gives a 100×70 map.
            wp.StateManager.State.MapDimensions = new MapDimensions(width, height);
            Console.WriteLine($"New {wp.StateManager.State.MapDimensions}");

            // Keyed by grid position so later code can look up a cell's floor type directly; each
            // pixel adds exactly one entry.
            Dictionary<GridPosition, FloorType> quickLookup = new();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Rgba32 pixel = image[x, y];
                    FloorTile floorTile = new FloorTile(pixel.R, pixel.G, pixel.B);
                    quickLookup[new GridPosition(x, y)] = floorTile.Type;

                    // Image column x maps to world X and image row y maps to world Z, raised 0.1
                    // on Y, so pixel (3, 5) becomes position (3, 0.1, 5).
                    var tilePosition = new Transform(new Vector3(x, 0.1f, y))
                    {
                        Scale = Vector3.One * 0.5f
                    };

                    var floorColor = new Microsoft.Xna.Framework.Color((int)pixel.R, (int)pixel.G, (int)pixel.B);

                    var tileEntity = wp.World.Create(
                        tilePosition,
                        floorTile
                    );
                    if (draw)
                    {
                        tileEntity.Add(
                            NamedMesh.UntexturedPlane,
                            new MeshColor { Color = floorColor }
                        );
                    }
                }
            }

            // Assigned only after every pixel is processed, and it replaces any earlier lookup.
            wp.FloorTiles = quickLookup;
        }
    }
    /// <summary>
    /// Throws if the map image is missing, if NamedMesh has no member named "Level" plus the
    /// number, or if the map does not have exactly one core tile and one player-spawn tile.
    /// </summary>
    public void LoadLevel(int level)

    {
        Console.WriteLine($"Loading Level {level}");
        LoadTiles($"Content/Levels/{level}/map.png");
        // The level number picks the enum member by name, so level 2 needs a NamedMesh.Level2.
        NamedMesh levelMesh = Enum.Parse<NamedMesh>($"Level{level}");
        int meshCount = wp.MeshManager.NamedMeshCount(levelMesh);

        // Turns the level model a quarter turn about the X axis, in the negative direction.
        Quaternion flip = Quaternion.CreateFromAxisAngle(Vector3.Right, MathF.PI / -2.0f);
        // The Z centre uses this fixed length instead of the image height, so a 100-pixel-wide map
        // centres at (50, 0, 35) whatever its height.
        int mapLength = 70;
        Vector3 centerMap = new Vector3(wp.StateManager.State.MapDimensions.Width / 2.0f, 0.0f, mapLength /2.0f);

        // Creates one entity per sub-mesh of the level model, and all of them share the same
        // transform.
        for (int i = 0; i < meshCount; i++)
        {
            wp.World.Create(
                new Transform( centerMap, flip , Vector3.One),
                wp.MeshManager.NamedMeshToId(levelMesh, i)
            );
        }


        // Single throws unless exactly one tile has this type, so each map image must mark one
        // core and one player spawn.
        wp.Archetype.BaseCore.Create(
            wp.FloorTiles.Where(i => i.Value == FloorType.Core).Single().Key,
            default
        );
        wp.Archetype.Player.Create(
            wp.FloorTiles.Where(i => i.Value == FloorType.PlayerSpawn).Single().Key,
            default
        );
        // The cursor starts at the grid origin.
        wp.Archetype.Cursor.Create(GridPosition.Zero);

        // Only level 1 gets ambient sound; other levels load with no emitters.
        if (level == 1)
        {
            // Make ocean waves
            for (var y = 0; y < 17; y++)
            {
                Vector3 pos;
                // Emitters run along X from -40 to 168 in steps of 13. Most sit at Z 80; y 5, 10
                // and 12 sit at Z 75, and y 11 (X 103) sits at Z 65.
                switch (y)
                {
                    case 5:
                        pos = new Vector3(-40 + 13 * y, 0.0f, 75.0f);
                        break;
                    case 10:
                        pos = new Vector3(-40 + 13 * y, 0.0f, 75.0f);
                        break;
                    case 11:
                        pos = new Vector3(-40 + 13 * y, 0.0f, 65.0f);
                        break;
                    case 12:
                        pos = new Vector3(-40 + 13 * y, 0.0f, 75.0f);
                        break;
                    default:
                        pos = new Vector3(-40 + 13 * y, 0.0f, 80.0f);
                        break;
                }
                wp.World.Create(new Sound
                {
                    SoundEffect = SoundEffectEnum.AmbientWavesCrashing,
                    PlayEffect = true,
                    Is3D = true,
                    SourcePosition = pos,
                    Looping = true,
                });
            }
            // Make firther back ocean waves
            for (var b = 0; b < 17; b++)
            {
                // Makes two columns of 17 emitters each, at X -45 and X 150, with Z running from 0
                // to 208 in steps of 13.
                wp.World.Create(new Sound
                {
                    SoundEffect = SoundEffectEnum.AmbientWavesCrashing,
                    PlayEffect = true,
                    Is3D = true,
                    SourcePosition = new Vector3(-45.0f, 0.0f, 13 * b),
                    Looping = true,
                });
                wp.World.Create(new Sound
                {
                    SoundEffect = SoundEffectEnum.AmbientWavesCrashing,
                    PlayEffect = true,
                    Is3D = true,
                    SourcePosition = new Vector3(150.0f, 0.0f, 13 * b),
                    Looping = true,
                });
            }


            // Make crickets
            for (int i = 0; i < 5; i++)
            {
                // Places five emitters at X -7, with Z at 0, 25, 50, 75 and 100.
                var pos = new Vector3(-7.0f, 0.0f, 25 * i);
                wp.World.Create(new Sound
                {
                    SoundEffect = SoundEffectEnum.AmbientCrickets,
                    PlayEffect = true,
                    Is3D = true,
                    SourcePosition = pos,
                    Looping = true,
                });
            }

            // Make more crickets for the beach
            wp.World.Create(new Sound
            {
                SoundEffect = SoundEffectEnum.AmbientCrickets,
                PlayEffect = true,
                Is3D = true,
                SourcePosition = new Vector3(90.0f, 0.0f, 8.0f),
                Looping = true,
            });

            // Make land river water flow
            for (var b = 0; b < 5; b++)
            {
                Vector3 pos;
                // Z runs from 0 to 60 in steps of 15. X is 19 for the first emitter, 32 for the
                // last and 29 for those in between.
                switch (b)
                {
                    case 0:
                        pos = new Vector3(19.0f, 0.0f, 15 * b);
                        break;
                    case 4:
                        pos = new Vector3(32.0f, 0.0f, 15 * b);
                        break;
                    default:
                        pos = new Vector3(29.0f, 0.0f, 15 * b);
                        break;
                }
                wp.World.Create(new Sound
                {
                    SoundEffect = SoundEffectEnum.AmbientRiverFlow,
                    PlayEffect = true,
                    Is3D = true,
                    SourcePosition = pos,
                    Looping = true,
                });
            }

            // Make big river water flow
            wp.World.Create(new Sound
            {
                SoundEffect = SoundEffectEnum.AmbientRiverFlow,
                PlayEffect = true,
                Is3D = true,
                SourcePosition = new Vector3(45.0f, 0.0f, 28.0f),
                Looping = true,
            });
            wp.World.Create(new Sound
            {
                SoundEffect = SoundEffectEnum.AmbientRiverFlow,
                PlayEffect = true,
                Is3D = true,
                SourcePosition = new Vector3(60.0f, 0.0f, 26.0f),
                Looping = true,
            });
            wp.World.Create(new Sound
            {
                SoundEffect = SoundEffectEnum.AmbientRiverFlow,
                PlayEffect = true,
                Is3D = true,
                SourcePosition = new Vector3(69.0f, 0.0f, 24.0f),
                Looping = true,
            });
            wp.World.Create(new Sound
            {
                SoundEffect = SoundEffectEnum.AmbientRiverFlow,
                PlayEffect = true,
                Is3D = true,
                SourcePosition = new Vector3(76.0f, 0.0f, 17.0f),
                Looping = true,
            });
            wp.World.Create(new Sound
            {
                SoundEffect = SoundEffectEnum.AmbientRiverFlow,
                PlayEffect = true,
                Is3D = true,
                SourcePosition = new Vector3(71.0f, 0.0f, 3.0f),
                Looping = true,
            });


            // Make waterfalls
            wp.World.Create(new Sound
            {
                SoundEffect = SoundEffectEnum.AmbientWaterfall,
                PlayEffect = true,
                Is3D = true,
                SourcePosition = new Vector3(21.0f, 0.0f, 0.0f),
                Looping = true,
            });
            wp.World.Create(new Sound
            {
                SoundEffect = SoundEffectEnum.AmbientWaterfall,
                PlayEffect = true,
                Is3D = true,
                SourcePosition = new Vector3(71.0f, 0.0f, -3.0f),
                Looping = true,
            });

        }

        Console.WriteLine($"Finished loading level {level}");

    }
}
