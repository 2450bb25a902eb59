/*
 * GetVoxels reads the whole file as text and uses regular expressions to pull out each Vertices
 * and PolygonVertexIndex number list. It rebuilds the polygons from the index lists and fans each
 * one into triangles. VoxelizeTriangle samples a grid of points across each triangle and marks the
 * cell under every sample. Every voxel gets one colour, taken from the first DiffuseColor property
 * found.
 */
namespace BrivaRix.Scripts;

using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using SixLabors.ImageSharp.PixelFormats;

/// <summary>
/// Voxelizes the triangle surfaces of an ASCII FBX file on a grid of VoxelSize world units,
/// coloured with the diffuse colour of its material.
/// </summary>
public class TriangleVoxelizer
{
    public const float VoxelSize = 0.1f;

    public Dictionary<Vector3Int, Rgba32>? GetVoxels(string fbxPath)
    {
        // A missing file, or a file with no Vertices array, gives null. A file with vertices but
        // no index arrays gives an empty dictionary.
        if (!File.Exists(fbxPath))
            return null;

        var fbx = File.ReadAllText(fbxPath);
        // Each match captures the comma-separated list between "a:" and the closing brace. The
        // element count after the asterisk is matched but not used.
        var vertexArrays = Regex.Matches(fbx, @"Vertices:\s*\*\d+\s*\{\s*a:([^}]*)\}");
        var indexArrays = Regex.Matches(fbx, @"PolygonVertexIndex:\s*\*\d+\s*\{\s*a:([^}]*)\}");
        if (vertexArrays.Count == 0)
            return null;

        var diffuse = Regex.Match(fbx, @"P:\s*""DiffuseColor"",\s*""Color"",\s*""[^""]*"",\s*""A"",([^\r\n]*)");
        var color = new Rgba32(255, 255, 255);
        if (diffuse.Success)
        {
            // The first three numbers after "A" become red, green and blue through Rgba32's float
            // constructor, which expects 0 to 1 per channel.
            var rgb = Numbers(diffuse.Groups[1].Value);
            color = new Rgba32(rgb[0], rgb[1], rgb[2]);
        }

        var voxels = new Dictionary<Vector3Int, Rgba32>();
        // Vertex and index arrays are paired by their order in the file, and any surplus arrays of
        // either kind are ignored.
        for (int g = 0; g < vertexArrays.Count && g < indexArrays.Count; g++)
        {
            var v = Numbers(vertexArrays[g].Groups[1].Value);
            var polygon = new List<Vector3>();
            foreach (var index in Numbers(indexArrays[g].Groups[1].Value))
            {
                // A negative index closes a polygon and stores the real index as its bitwise
                // complement: -3 means vertex 2, because ~(-3) is 2.
                var i = (int)index;
                var last = i < 0;
                if (last)
                    i = ~i;
                // Vertex i's coordinates are the floats at 3i, 3i+1 and 3i+2 of the flat list.
                polygon.Add(new Vector3(v[3 * i], v[3 * i + 1], v[3 * i + 2]));
                if (!last)
                    continue;
                // The polygon is fanned from its first vertex, so a quad p0..p3 gives (p0,p1,p2)
                // and (p0,p2,p3). Fewer than three vertices give no triangle.
                for (int t = 2; t < polygon.Count; t++)
                    VoxelizeTriangle(polygon[0], polygon[t - 1], polygon[t], color, voxels);
                // Without this, the next polygon would be fanned together with this one's
                // vertices.
                polygon.Clear();
            }
        }
        return voxels;
    }

    /// <summary>
    /// The parse uses the invariant culture, so "0.5" reads the same under any locale. Anything
    /// that is not a number throws FormatException.
    /// </summary>
    private static float[] Numbers(string list)
    {
        return list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
    }

    private static void VoxelizeTriangle(Vector3 a, Vector3 b, Vector3 c, Rgba32 color, Dictionary<Vector3Int, Rgba32> voxels)
    {
        var longest = MathF.Max(Vector3.Distance(a, b), MathF.Max(Vector3.Distance(b, c), Vector3.Distance(c, a)));
        // Steps is the longest edge over half a voxel, rounded up and at least 1; an edge of 0.32
        // gives 7 steps. Samples along any edge therefore lie at most half a cell apart.
        var steps = Math.Max(1, (int)MathF.Ceiling(longest / (VoxelSize / 2)));
        for (int i = 0; i <= steps; i++)
        {
            for (int j = 0; j <= steps - i; j++)
            {
                // i walks toward b and j toward c, and keeping i+j within steps keeps samples
                // inside the triangle: 2 steps give 6 samples. Dividing by VoxelSize turns world
                // units into cell units.
                var p = (a + (b - a) * i / steps + (c - a) * j / steps) / VoxelSize;
                // Floor rather than truncation puts -0.3 in cell -1, not 0. A cell sampled twice
                // just keeps the same colour.
                voxels[new Vector3Int { X = (int)MathF.Floor(p.X), Y = (int)MathF.Floor(p.Y), Z = (int)MathF.Floor(p.Z) }] = color;
            }
        }
    }
}
