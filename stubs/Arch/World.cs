// Stand-in for the Arch ECS: the world holding entities and their components. Queries iterate over a snapshot of
// (id, version) pairs and re-check each entity, so creating, destroying, adding or removing during a query is sound.
using System.Buffers;
using Arch.Core.Extensions.Dangerous;
using Arch.Core.Utils;

namespace Arch.Core;

public delegate void ForEach(Entity e);
public delegate void ForEachWithEntity<T0>(Entity e, ref T0 c0);
public delegate void ForEachWithEntity<T0, T1>(Entity e, ref T0 c0, ref T1 c1);
public delegate void ForEachWithEntity<T0, T1, T2>(Entity e, ref T0 c0, ref T1 c1, ref T2 c2);
public delegate void ForEachWithEntity<T0, T1, T2, T3>(Entity e, ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3);
public delegate void ForEachWithEntity<T0, T1, T2, T3, T4>(Entity e, ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4);
public delegate void ForEachWithEntity<T0, T1, T2, T3, T4, T5>(Entity e, ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, ref T5 c5);

public class World
{
    private static readonly Store Empty = new();

    internal Store[] Stores = new Store[64];
    private readonly Store _alive = new();
    private readonly Queue<int> _free = new();
    private int[] _versions = new int[64];
    private int _next;

    private World()
    {
    }

    public static World Create() => new();

    private Entity NewEntity()
    {
        if (!_free.TryDequeue(out int id))
        {
            id = _next++;
            if (id == _versions.Length) Array.Resize(ref _versions, id * 2);
            _versions[id] = 1;
        }
        _alive.Add(id);
        return new Entity(id, _versions[id], this);
    }

    public Entity Create<T0>(in T0 c0)
    {
        var e = NewEntity();
        Put(e, c0);
        return e;
    }

    public Entity Create<T0, T1>(in T0 c0, in T1 c1)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1);
        return e;
    }

    public Entity Create<T0, T1, T2>(in T0 c0, in T1 c1, in T2 c2)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2);
        return e;
    }

    public Entity Create<T0, T1, T2, T3>(in T0 c0, in T1 c1, in T2 c2, in T3 c3)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4, T5>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4, in T5 c5)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4); Put(e, c5);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4, T5, T6>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4, in T5 c5, in T6 c6)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4); Put(e, c5); Put(e, c6);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4, T5, T6, T7>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4, in T5 c5, in T6 c6, in T7 c7)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4); Put(e, c5); Put(e, c6); Put(e, c7);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4, T5, T6, T7, T8>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4, in T5 c5, in T6 c6, in T7 c7, in T8 c8)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4); Put(e, c5); Put(e, c6); Put(e, c7); Put(e, c8);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4, in T5 c5, in T6 c6, in T7 c7, in T8 c8, in T9 c9)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4); Put(e, c5); Put(e, c6); Put(e, c7); Put(e, c8); Put(e, c9);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4, in T5 c5, in T6 c6, in T7 c7, in T8 c8, in T9 c9, in T10 c10)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4); Put(e, c5); Put(e, c6); Put(e, c7); Put(e, c8); Put(e, c9); Put(e, c10);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4, in T5 c5, in T6 c6, in T7 c7, in T8 c8, in T9 c9, in T10 c10, in T11 c11)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4); Put(e, c5); Put(e, c6); Put(e, c7); Put(e, c8); Put(e, c9); Put(e, c10); Put(e, c11);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4, in T5 c5, in T6 c6, in T7 c7, in T8 c8, in T9 c9, in T10 c10, in T11 c11, in T12 c12)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4); Put(e, c5); Put(e, c6); Put(e, c7); Put(e, c8); Put(e, c9); Put(e, c10); Put(e, c11); Put(e, c12);
        return e;
    }

    public Entity Create<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>(in T0 c0, in T1 c1, in T2 c2, in T3 c3, in T4 c4, in T5 c5, in T6 c6, in T7 c7, in T8 c8, in T9 c9, in T10 c10, in T11 c11, in T12 c12, in T13 c13)
    {
        var e = NewEntity();
        Put(e, c0); Put(e, c1); Put(e, c2); Put(e, c3); Put(e, c4); Put(e, c5); Put(e, c6); Put(e, c7); Put(e, c8); Put(e, c9); Put(e, c10); Put(e, c11); Put(e, c12); Put(e, c13);
        return e;
    }

    public bool IsAlive(Entity e) => e.World == this && _versions[e.Id] == e.Version;

    public bool Has<T>(Entity e) => IsAlive(e) && this.Store<T>().Has(e.Id);

    public ref T Get<T>(Entity e)
    {
        if (!Has<T>(e)) throw new InvalidOperationException($"{e} is dead or has no {typeof(T).Name}");
        return ref this.Store<T>().At(e.Id);
    }

    internal void Put<T>(Entity e, in T value)
    {
        if (!IsAlive(e)) throw new InvalidOperationException($"{e} is dead");
        var s = this.Store<T>();
        s.Add(e.Id);
        s.At(e.Id) = value;
    }

    public void Add<T>(Entity e, in T value) => Put(e, value);

    public void Add<T>(in QueryDescription q, in T value = default)
    {
        var es = Snapshot(q, out int n);
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out var e)) Put(e, value);
        ArrayPool<long>.Shared.Return(es);
    }

    public void Remove<T>(Entity e)
    {
        if (IsAlive(e)) this.Store<T>().Remove(e.Id);
    }

    public void Destroy(Entity e)
    {
        if (!IsAlive(e)) return;
        foreach (var s in Stores) s?.Remove(e.Id);
        _alive.Remove(e.Id);
        _versions[e.Id]++;
        _free.Enqueue(e.Id);
    }

    public void Destroy(in QueryDescription q)
    {
        var es = Snapshot(q, out int n);
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out var e)) Destroy(e);
        ArrayPool<long>.Shared.Return(es);
    }

    public int CountEntities(in QueryDescription q)
    {
        var es = Snapshot(q, out int n);
        int count = 0;
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out _)) count++;
        ArrayPool<long>.Shared.Return(es);
        return count;
    }

    internal object[] GetAllComponents(Entity e) =>
        IsAlive(e) ? Stores.Where(s => s != null && s.Has(e.Id)).Select(s => s.Box(e.Id)).ToArray() : [];

    /// <summary>
    /// In Arch itself, queries walk archetype chunks, and structural changes rearrange those
    /// chunks, so Arch wants such changes deferred through a CommandBuffer. This stub lets the
    /// callback change entities directly, and code that relies on that can misbehave under Arch.
    /// </summary>
    public void Query(in QueryDescription q, ForEach f)
    {
        var es = Snapshot(q, out int n);
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out var e)) f(e);
        ArrayPool<long>.Shared.Return(es);
    }

    public void Query<T0>(in QueryDescription q, ForEachWithEntity<T0> f)
    {
        var s0 = this.Store<T0>();
        var es = Snapshot(q, out int n);
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out var e) && s0.Has(e.Id)) f(e, ref s0.At(e.Id));
        ArrayPool<long>.Shared.Return(es);
    }

    public void Query<T0, T1>(in QueryDescription q, ForEachWithEntity<T0, T1> f)
    {
        var s0 = this.Store<T0>();
        var s1 = this.Store<T1>();
        var es = Snapshot(q, out int n);
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out var e) && s0.Has(e.Id) && s1.Has(e.Id)) f(e, ref s0.At(e.Id), ref s1.At(e.Id));
        ArrayPool<long>.Shared.Return(es);
    }

    public void Query<T0, T1, T2>(in QueryDescription q, ForEachWithEntity<T0, T1, T2> f)
    {
        var s0 = this.Store<T0>();
        var s1 = this.Store<T1>();
        var s2 = this.Store<T2>();
        var es = Snapshot(q, out int n);
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out var e) && s0.Has(e.Id) && s1.Has(e.Id) && s2.Has(e.Id)) f(e, ref s0.At(e.Id), ref s1.At(e.Id), ref s2.At(e.Id));
        ArrayPool<long>.Shared.Return(es);
    }

    public void Query<T0, T1, T2, T3>(in QueryDescription q, ForEachWithEntity<T0, T1, T2, T3> f)
    {
        var s0 = this.Store<T0>();
        var s1 = this.Store<T1>();
        var s2 = this.Store<T2>();
        var s3 = this.Store<T3>();
        var es = Snapshot(q, out int n);
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out var e) && s0.Has(e.Id) && s1.Has(e.Id) && s2.Has(e.Id) && s3.Has(e.Id)) f(e, ref s0.At(e.Id), ref s1.At(e.Id), ref s2.At(e.Id), ref s3.At(e.Id));
        ArrayPool<long>.Shared.Return(es);
    }

    public void Query<T0, T1, T2, T3, T4>(in QueryDescription q, ForEachWithEntity<T0, T1, T2, T3, T4> f)
    {
        var s0 = this.Store<T0>();
        var s1 = this.Store<T1>();
        var s2 = this.Store<T2>();
        var s3 = this.Store<T3>();
        var s4 = this.Store<T4>();
        var es = Snapshot(q, out int n);
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out var e) && s0.Has(e.Id) && s1.Has(e.Id) && s2.Has(e.Id) && s3.Has(e.Id) && s4.Has(e.Id)) f(e, ref s0.At(e.Id), ref s1.At(e.Id), ref s2.At(e.Id), ref s3.At(e.Id), ref s4.At(e.Id));
        ArrayPool<long>.Shared.Return(es);
    }

    public void Query<T0, T1, T2, T3, T4, T5>(in QueryDescription q, ForEachWithEntity<T0, T1, T2, T3, T4, T5> f)
    {
        var s0 = this.Store<T0>();
        var s1 = this.Store<T1>();
        var s2 = this.Store<T2>();
        var s3 = this.Store<T3>();
        var s4 = this.Store<T4>();
        var s5 = this.Store<T5>();
        var es = Snapshot(q, out int n);
        for (int i = 0; i < n; i++)
            if (Matches(es[i], q, out var e) && s0.Has(e.Id) && s1.Has(e.Id) && s2.Has(e.Id) && s3.Has(e.Id) && s4.Has(e.Id) && s5.Has(e.Id)) f(e, ref s0.At(e.Id), ref s1.At(e.Id), ref s2.At(e.Id), ref s3.At(e.Id), ref s4.At(e.Id), ref s5.At(e.Id));
        ArrayPool<long>.Shared.Return(es);
    }

    private bool Holds(int type, int id) => type < Stores.Length && Stores[type] is { } s && s.Has(id);

    private long[] Snapshot(in QueryDescription q, out int n)
    {
        var from = _alive;
        foreach (int t in q.All ?? [])
            if ((t < Stores.Length ? Stores[t] ?? Empty : Empty) is var s && s.Count < from.Count) from = s;
        var es = ArrayPool<long>.Shared.Rent(from.Count);
        n = from.Count;
        for (int i = 0; i < n; i++) es[i] = (long)from.Dense[i] << 32 | (uint)_versions[from.Dense[i]];
        return es;
    }

    private bool Matches(long snapshot, in QueryDescription q, out Entity e)
    {
        e = new Entity((int)(snapshot >> 32), (int)snapshot, this);
        if (_versions[e.Id] != e.Version) return false;
        foreach (int t in q.All ?? [])
            if (!Holds(t, e.Id)) return false;
        foreach (int t in q.None ?? [])
            if (Holds(t, e.Id)) return false;
        foreach (int t in q.Any ?? [])
            if (Holds(t, e.Id)) return true;
        return q.Any == null;
    }
}
