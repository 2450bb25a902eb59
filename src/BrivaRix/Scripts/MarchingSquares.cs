/*
 * Builds a static table of the 16 marching-squares cases, indexed by a 4-bit corner mask. Each
 * entry holds the mesh to draw, its quarter-turn rotation and the collision segments. Only cases
 * 0, 1, 3, 6, 7 and 15 are defined directly. The rest copy a root case's segments and rotate them.
 * Segment ends are edge midpoints of a unit cell centred on the origin.
 */
namespace BrivaRix.Scripts;

using Microsoft.Xna.Framework;

public static class MarchingSquares
{

    /// <summary>
    /// These are struct elements that the static constructor writes in place.
    /// </summary>
    static MarchingSquaresVariant[] variants = new MarchingSquaresVariant[16];
    
    /// <summary>
    /// An index outside 0 to 15 throws IndexOutOfRangeException.
    /// </summary>
    public static MarchingSquaresVariant Get(int i)
    {
        return variants[i];
    }
    
    /// <summary>
    /// Turns an edge letter into that edge's midpoint. Any value other than A–D throws.
    /// </summary>
    private static Vector2 LetterToVector(int l)
    {
        if (l == A)
        {
            return new Vector2(0.0f, -0.5f);
        }
        if (l == B)
        {
            return new Vector2(0.5f, 0.0f);
        }
        if (l == C)
        {
            return new Vector2(-0.5f, 0.0f);
        }
        if (l == D)
        {
            return new Vector2(0.0f, 0.5f);
        }
        throw new System.Exception();
    }

    private static Line2 Line(int from, int to)
    {
        return new Line2()
        {
            From = LetterToVector(from),
            To = LetterToVector(to)
        };
    }

    /// <summary>
    /// Registers a root case that uses its own mesh with no rotation.
    /// </summary>
    private static void Set(int idx, Line2[] colls)
    {
        variants[idx].MeshIndex = idx;
        variants[idx].Rotation = 0;
        variants[idx].Collisions = colls;
    }

    /// <summary>
    /// Derives case idx from root, so root must already be set. The cloned array holds Line2
    /// structs, which makes the rotated copies independent of the root's segments.
    /// </summary>
    private static void Set(int root, int idx, int turns)
    {
        variants[idx].MeshIndex = root;
        variants[idx].Rotation = turns;
        variants[idx].Collisions = (Line2[]) variants[root].Collisions.Clone();
        // Swaps 1 and 3, so segments turn the opposite way to the stored Rotation. For case 2
        // (root 1, turns 3), segments rotate one step, and C→A becomes A→B.
        switch (turns)
        {
            case 1:
                turns = 3;
                break;
            case 3:
                turns = 1;
                break;
        }
        for (int i = 0; i < variants[idx].Collisions.Length; i++)
        {
            variants[idx].Collisions[i] = variants[idx].Collisions[i].Rotate(turns);
        }
    }
    private const int A = 0;
    private const int B = 1;
    private const int C = 2;
    private const int D = 3;
    
    /// <summary>
    /// The order matters here: each root is set before any case derived from it.
    /// </summary>
    static MarchingSquares()
    {
        // 0000
        Set(0, Array.Empty<Line2>());
        // 0001 (Bottom left corner)
        Set(1, new[] {Line(C,A)});
        // 0010 (Bottom right corner)
        Set(1,2,3);
        // 0011 flat floor
        Set(3,new[] {Line(C,B)});
        // 0100 
        Set(1,4,1);
        // 0101 tile going up
        Set(3,5,1);
        // 0110
        Set(6,new[] { Line(D,B), Line(A,C)});
        // 0111 tile floor
        Set(7,new[] {Line(D,B)});
        // 1000
        Set(1, 8, 2);
        // 1001
        Set(6, 9, 1);
        // 1010
        Set(3, 10, 3);
        //1011
        Set(7, 11, 3);
        // 1100
        Set(3,12,2);
        // 1101
        Set(7,13,1);
        // 1110
        Set(7,14,2);
        // 1111
        Set(15, Array.Empty<Line2>());
    }
}
