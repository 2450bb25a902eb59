// Stand-in for the Arch ECS: which component types a query needs (all), wants one of (any) and excludes (none).
using Arch.Core.Utils;

namespace Arch.Core;

public struct QueryDescription
{
    internal int[] All, Any, None;

    private static int[] Join(int[] ids, params int[] more) => ids == null ? more : [.. ids, .. more];

    /// <summary>
    /// These With calls append their ids to the ones already held, so repeated calls of one kind
    /// add up. Arch's own WithAll, WithAny and WithNone replace that list instead.
    /// </summary>
    public QueryDescription WithAll<T0>() => this with { All = Join(All, ComponentType<T0>.Id) };
    public QueryDescription WithAll<T0, T1>() => this with { All = Join(All, ComponentType<T0>.Id, ComponentType<T1>.Id) };
    public QueryDescription WithAll<T0, T1, T2>() => this with { All = Join(All, ComponentType<T0>.Id, ComponentType<T1>.Id, ComponentType<T2>.Id) };
    public QueryDescription WithAll<T0, T1, T2, T3>() => this with { All = Join(All, ComponentType<T0>.Id, ComponentType<T1>.Id, ComponentType<T2>.Id, ComponentType<T3>.Id) };
    public QueryDescription WithAll<T0, T1, T2, T3, T4>() => this with { All = Join(All, ComponentType<T0>.Id, ComponentType<T1>.Id, ComponentType<T2>.Id, ComponentType<T3>.Id, ComponentType<T4>.Id) };
    public QueryDescription WithAll<T0, T1, T2, T3, T4, T5>() => this with { All = Join(All, ComponentType<T0>.Id, ComponentType<T1>.Id, ComponentType<T2>.Id, ComponentType<T3>.Id, ComponentType<T4>.Id, ComponentType<T5>.Id) };
    public QueryDescription WithAny<T0, T1>() => this with { Any = Join(Any, ComponentType<T0>.Id, ComponentType<T1>.Id) };
    public QueryDescription WithNone<T0>() => this with { None = Join(None, ComponentType<T0>.Id) };
    public QueryDescription WithNone<T0, T1>() => this with { None = Join(None, ComponentType<T0>.Id, ComponentType<T1>.Id) };
    public QueryDescription WithNone<T0, T1, T2>() => this with { None = Join(None, ComponentType<T0>.Id, ComponentType<T1>.Id, ComponentType<T2>.Id) };
}
