// Stand-in for the Arch ECS: raw access to a world's storage of one component type.
using Arch.Core.Utils;

namespace Arch.Core.Extensions.Dangerous;

internal static class DangerousWorldExtensions
{
    internal static Store<T> Store<T>(this World world)
    {
        int id = ComponentType<T>.Id;
        if (id >= world.Stores.Length) Array.Resize(ref world.Stores, Math.Max(id + 1, world.Stores.Length * 2));
        return (Store<T>)(world.Stores[id] ??= new Store<T>());
    }
}
