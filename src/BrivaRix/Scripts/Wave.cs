/*
 * Describes a wave as seeded batches of enemy types, with build time, reward and inventory actions
 * unlocked. EnemyCount totals the enemies across all batches.
 */
using BrivaRix.Archetype;
namespace BrivaRix.Scripts;
public class Wave
{
    public int Seed;
    public List<Batch> Batches;
    public int BuildTimeInSeconds;
    public int Reward;
    public List<string> UnlockedInventoryActions = new List<string>();

    /// <summary>
    /// Recomputed on each access by summing each batch's Enemies count.
    /// </summary>
    public int EnemyCount
    {
        get {
            var count = 0;
            foreach (var batch in Batches)
            {
                count += batch.Enemies.Count;
            }
            return count;
        }
    }
    
}
/// <summary>
/// A group of enemy archetypes with cooldown values. CooldownSeconds defaults to 1.
/// </summary>
public class Batch
{
    public List<EnemyArchetypeType> Enemies;
    public int CumulativeCooldownSeconds;
    public int CooldownSeconds = 1;
}
