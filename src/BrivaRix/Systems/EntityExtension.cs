/*
 * Adds small Arch helpers for conditional component insertion and two-component queries.
 */
using Arch.Core;

namespace BrivaRix.Systems;

public static class EntityExtension
{
    /// <summary>
    /// Adds the component only when the entity lacks type T and returns whether it was added. An
    /// existing component is left unchanged.
    /// </summary>
    public static bool TryAdd<T>(this Entity e, T component)
    {
        if (!e.Has<T>())
        {
            e.Add(component);
            return true;
        }
        return false;
    }

    public static void Query<T0, T1>(this QueryDescription q, World world, ForEachWithEntity<T0, T1> f)
    {
        world.Query(in q, f);
    }
}
