/*
 * Creates a wall entity at the grid cell of each pure black pixel in an image, meaning red, green
 * and blue are all 0 and alpha is ignored. Other pixels are skipped, and the map size is left
 * unchanged.
 */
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

public class LoadImageToWalls
{

    private WorldProvider wp;

    public LoadImageToWalls(WorldProvider wp)
    {
        this.wp = wp;
    }


    public void LoadFile(string fileName)
    {



        using (Image<Rgba32> image = Image.Load<Rgba32>(fileName))
        {


            int width = image.Width;
            int height = image.Height;


            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Image column x and row y become the grid position directly.
                    Rgba32 pixel = image[x, y];

                    var tilecolour = (r: pixel.R, g: pixel.G, b: pixel.B);

                    // Only an exact match counts, so a pixel of (1, 0, 0) is not a wall.
                    if (tilecolour is (0, 0, 0))
                    {
                        wp.Archetype.Wall.Create(
                            new GridPosition(x, y)
                                 );

                    }

                }
            }


        }
    }
}
