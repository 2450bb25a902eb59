// Stand-in for the Arch ECS: component type ids and per-type storage (a sparse set of entity ids; values sit in
// fixed chunks indexed by entity id, so a ref stays valid while other entities gain or lose components).
namespace Arch.Core.Utils;

internal static class ComponentTypes
{
    internal static int Count;
}

internal static class ComponentType<T>
{
    internal static readonly int Id = Interlocked.Increment(ref ComponentTypes.Count) - 1;
}

internal class Store
{
    internal int[] Dense = new int[64];
    internal int Count;
    private int[] _sparse = new int[64];

    internal bool Has(int id) => (uint)id < (uint)_sparse.Length && _sparse[id] < Count && Dense[_sparse[id]] == id;

    internal void Add(int id)
    {
        if (Has(id)) return;
        if (id >= _sparse.Length) Array.Resize(ref _sparse, Math.Max(id + 1, _sparse.Length * 2));
        if (Count == Dense.Length) Array.Resize(ref Dense, Count * 2);
        _sparse[id] = Count;
        Dense[Count++] = id;
    }

    internal virtual bool Remove(int id)
    {
        if (!Has(id)) return false;
        int at = _sparse[id], last = Dense[--Count];
        Dense[at] = last;
        _sparse[last] = at;
        return true;
    }

    internal virtual object Box(int id) => null;
}

internal sealed class Store<T> : Store
{
    private const int Shift = 10;
    private T[][] _chunks = new T[16][];

    internal ref T At(int id)
    {
        int c = id >> Shift;
        if (c >= _chunks.Length) Array.Resize(ref _chunks, Math.Max(c + 1, _chunks.Length * 2));
        return ref (_chunks[c] ??= new T[1 << Shift])[id & ((1 << Shift) - 1)];
    }

    internal override bool Remove(int id)
    {
        if (!base.Remove(id)) return false;
        At(id) = default;
        return true;
    }

    internal override object Box(int id) => At(id);
}
