// Stand-in for the Arch ECS: component access on an entity through the world it belongs to.
namespace Arch.Core.Extensions;

public static class EntityExtensions
{
    public static bool IsAlive(this Entity e) => e.World?.IsAlive(e) == true;
    public static bool Has<T>(this Entity e) => e.World?.Has<T>(e) == true;
    public static bool Has<T0, T1>(this Entity e) => e.Has<T0>() && e.Has<T1>();
    public static ref T Get<T>(this Entity e) => ref e.World.Get<T>(e);
    /// <summary>
    /// In this stub, Set also adds a component the entity lacks, whereas Arch's Set expects the
    /// entity to have it already.
    /// </summary>
    public static void Set<T>(this Entity e, in T value) => e.World.Put(e, value);
    public static void Add<T>(this Entity e, in T value = default) => e.World.Put(e, value);

    public static void Add<T0, T1>(this Entity e, in T0 c0, in T1 c1)
    {
        e.World.Put(e, c0);
        e.World.Put(e, c1);
    }

    public static void Remove<T>(this Entity e) => e.World.Remove<T>(e);

    public static bool TryGet<T>(this Entity e, out T value)
    {
        bool has = e.Has<T>();
        value = has ? e.Get<T>() : default;
        return has;
    }

    public static object[] GetAllComponents(this Entity e) => e.World.GetAllComponents(e);
}
