// Stand-in for the Arch ECS: the entity handle (slot id, version, owning world).
namespace Arch.Core;

public readonly record struct Entity
{
    public static readonly Entity Null = new(-1, 0, null);

    public readonly int Id;
    internal readonly int Version;
    internal readonly World World;

    internal Entity(int id, int version, World world)
    {
        Id = id;
        Version = version;
        World = world;
    }
}
