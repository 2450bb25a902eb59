/*
 * Removes from a dictionary every entry whose value matches a predicate.
 */
namespace BrivaRix.Scripts;

public static class StdlibExtension
{
    public static void RemoveWhere<K, V>(this IDictionary<K, V> dict, Func<V, bool> predicate)
    {
        // The matching keys are first copied to a list, because removing entries while enumerating
        // a Dictionary throws InvalidOperationException.
        foreach (var key in dict.Where(kvp => predicate(kvp.Value)).Select(kvp => kvp.Key).ToList())
        {
            dict.Remove(key);
        }
    }
}
