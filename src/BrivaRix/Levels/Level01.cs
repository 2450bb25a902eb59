/*
 * Builds this level's wave list with a small script made of calls. Wave() opens a wave using the
 * current buildTime, reward and seed. Spawn appends enemies to that wave's last batch, Sleep
 * closes the batch with a cooldown and opens the next one, and Unlock and Reward change the last
 * wave. GetWaveData scripts twelve fixed waves and then appends NUM_WAVES generated ones.
 */
namespace BrivaRix;

using Arch.Core;
using BrivaRix.Archetype;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Scripts;


public class Level01 : WaveLevel
{
    private WorldProvider wp;

    public Level01(WorldProvider wp) : base(wp) { this.wp = wp; }

    private List<Wave> waves;
    private int buildTime = 45;
    private int reward = 8;
    private int seed = 0;

    private int NUM_WAVES = 20;

    /// <summary>
    /// Returns the last wave, creating the list and a first wave if none exist.
    /// </summary>
    Wave EnsureWave()
    {
        if (waves == null)
        {
            waves = new List<Wave>();
        }
        if (waves.Count == 0)
        {
            waves.Add(new Wave());
        }
        return waves[waves.Count - 1];
    }

    Batch EnsureBatch()
    {
        var wave = EnsureWave();
        if (wave.Batches.Count == 0)
        {
            wave.Batches.Add(new Batch()
            {
                Enemies = new List<EnemyArchetypeType>()
            });
        }
        return wave.Batches[wave.Batches.Count - 1];
    }

    /// <summary>
    /// A count of zero or less adds nothing.
    /// </summary>
    void Spawn(EnemyArchetypeType enemy, int count = 1)
    {
        var batch = EnsureBatch();
        for (int i = 0; i < count; ++i)
        {
            batch.Enemies.Add(enemy);
        }
    }

    /// <summary>
    /// Example: Spawn(Crab), Sleep(5), Spawn(GiorgoLaBomba) leaves batch A holding the crab with
    /// cooldown 5, and batch B holding the bomb with cumulative time A's plus 5. A trailing Sleep,
    /// as at the end of the third wave, leaves an empty last batch.
    /// </summary>
    void Sleep(int seconds)
    {
        var wave = EnsureWave();
        var batch = EnsureBatch();
        batch.CooldownSeconds = seconds;
        if (wave.Batches.Count > 1)
        {
            var prev = wave.Batches[wave.Batches.Count - 2];
            // Recomputes this batch's start from the previous batch, so its cumulative time stays
            // in step with earlier cooldowns.
            batch.CumulativeCooldownSeconds = prev.CumulativeCooldownSeconds + prev.CooldownSeconds;
        }
        wave.Batches.Add(new Batch()
        {
            Enemies = new List<EnemyArchetypeType>(),
            CumulativeCooldownSeconds = batch.CumulativeCooldownSeconds + seconds
        });
    }

    void Unlock(string thing)
    {
        var wave = EnsureWave();
        wave.UnlockedInventoryActions.Add(thing);
    }

    void Reward(int reward)
    {
        var wave = EnsureWave();
        wave.Reward += reward;
    }

    /// <summary>
    /// Takes buildTime and reward as they stand now, so changing them after this call only affects
    /// later waves.
    /// </summary>
    void Wave()
    {
        if (waves == null)
        {
            waves = new List<Wave>();
        }
        waves.Add(new Wave()
        {
            BuildTimeInSeconds = buildTime,
            Reward = reward,
            Seed = seed++,
            Batches = new List<Batch>(),
        });
    }

    protected override List<Wave> GetWaveData()
    {
        // Resets the list so repeated calls don't append to old data; seed is left as is, so seeds
        // continue from any earlier call.
        waves = null;

        buildTime = 45;
        reward = 8;
        
        Wave();
        Spawn(EnemyArchetypeType.Crab);
        Sleep(5);
        Spawn(EnemyArchetypeType.GiorgoLaBomba);



        Wave();
        Spawn(EnemyArchetypeType.Crab);
        Spawn(EnemyArchetypeType.GiorgoLaBomba, 2);
        Sleep(5);
        Spawn(EnemyArchetypeType.GiorgoLaBomba, 2);

        // Unlock and Reward act on the last wave, so this unlock belongs to the second wave, and
        // the new reward of 15 starts with the third.
        Unlock("Grenade");
        reward = 15;

        Wave();
        Spawn(EnemyArchetypeType.Crab);
        Spawn(EnemyArchetypeType.GiorgoLaBomba, 2);
        Sleep(5);
        Spawn(EnemyArchetypeType.GiorgoLaBomba, 2);
        Sleep(5);
        Spawn(EnemyArchetypeType.GiorgoLaBomba, 2);
        Sleep(5);
        Spawn(EnemyArchetypeType.Crab, 2);
        Sleep(5);

        Wave();
        Spawn(EnemyArchetypeType.GiorgoLaBomba, 4);
        Sleep(5);
        Spawn(EnemyArchetypeType.Crab, 3);
        Sleep(5);
        Spawn(EnemyArchetypeType.Splitter);

        Unlock("Tower");
        reward = 45;

        Wave();
        for (int i = 0; i < 5; ++i)
        {
            Spawn(EnemyArchetypeType.GiorgoLaBomba, 4);
            Sleep(5);
        }
        Spawn(EnemyArchetypeType.Crab, 4);
        Spawn(EnemyArchetypeType.Splitter, 2);

        Unlock("Gustav");

        Wave();
        for (int i = 0; i < 4; ++i)
        {
            Spawn(EnemyArchetypeType.Seahorse, 2);
            Sleep(2);
        }
        Wave();
        for (int i = 0; i < 10; ++i)
        {
            Spawn(EnemyArchetypeType.Seahorse, 2);
            Sleep(2);
        }
        Wave();
        for (int i = 0; i < 10; ++i)
        {
            Spawn(EnemyArchetypeType.Seahorse, 3);
            Sleep(2);
        }
        Wave();
        for (int i = 0; i < 10; ++i)
        {
            Spawn(EnemyArchetypeType.Seahorse, 3);
            Spawn(EnemyArchetypeType.GiorgoLaBomba, 1);
            Sleep(2);
        }
        Wave();
        for (int i = 0; i < 10; ++i)
        {
            Spawn(EnemyArchetypeType.Seahorse, 4);
            Sleep(2);
        }
        Wave();
        for (int i = 0; i < 10; ++i)
        {
            Spawn(EnemyArchetypeType.Seahorse, 5);
            Sleep(2);
        }
        Wave();
        for (int i = 0; i < 10; ++i)
        {
            Spawn(EnemyArchetypeType.Seahorse, 8);
            Sleep(2);
        }

        // Generated waves use difficulty 10, 12, and so on up to 48 for the 20 waves.
        int difficulty = 10;
        for (int i = 0; i < NUM_WAVES; ++i)
        {
            WaveForDifficulty(difficulty);
            difficulty += 2;
        }

        return waves;
    }

    protected void WaveForDifficulty(int difficulty)
    {
        // This Random is unseeded and separate from the wave's Seed, so generated waves differ on
        // each call.
        var random = new Random();
        Wave();
        // Next(10) is 0..9, so the budget is (difficulty - 5) to (difficulty + 4) times 10; for
        // difficulty 10 that is 50 to 140 enemies.
        int total = (difficulty + random.Next(10) - 5) * 10;
        int spent = 0;
        while (spent < total)
        {
            // Each round spreads 0 to 9 enemies over the first three enemy type values. A round of
            // 0 adds nothing, and the loop simply repeats.
            int amount = random.Next(10);
            int[] counts = new int[4];
            for (int i = 0; i < amount; ++i)
            {
                counts[random.Next(3)]++;
            }
            for (int i = 0; i < 3; ++i)
            {
                if (counts[i] > 0)
                {
                    Spawn((EnemyArchetypeType)i, counts[i]);
                }
            }
            spent += amount;
            // Next(2) gives a pause of 0 or 1 second between rounds.
            Sleep(random.Next(2));
        }
    }

    protected override void LoadModels()
    {
        // Loads level data 1, then adds the scenery.
        new LevelLoader(wp).LoadLevel(1);
        Scenery.CreateScenery(wp);
    }

    public override int InitialCurrency => 30;
}
