/*
 * A marching-squares variant has a mesh index, a rotation and collision lines. Vector3Int is the
 * integer cell key used for voxels.
 */
namespace BrivaRix.Scripts;

public struct MarchingSquaresVariant
{
    public int MeshIndex;
    public int Rotation;
    public Line2[] Collisions;
}

public record struct Vector3Int(int X, int Y, int Z);
