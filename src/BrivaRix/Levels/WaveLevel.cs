/*
 * Drives a wave-based level as a state machine over Build, GettingReady, Fight, AfterFightTime,
 * UnlockScreen and GameOver, using wave data supplied by a subclass. Each Update adds frame time
 * to the mode and song timers and lets SwitchState move on after timeouts, cleared waves or the
 * death of the player or core. It then fades in the music and spawns enemy batches during Fight.
 * SwitchTo is the single place that resets the mode timer and changes the song, and the public
 * Start methods let callers outside the class change state. Time of day and the inventory flags
 * are derived from the current state and its elapsed time.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Persistence;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using Hitpoints = BrivaRix.Components.Hitpoints;
using BrivaRix.Scripts;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivaRix
{
    public abstract class WaveLevel : ILevel, Updateable
    {
        /// <summary>
        /// GettingReady and AfterFightTime last this many seconds; the length of Build comes from
        /// each wave's BuildTimeInSeconds.
        /// </summary>
        public int GettingReadyTimeInSeconds { get; private set; } = 3;
        public int AfterFightTimeInSeconds { get; private set; } = 3;

        /// <summary>
        /// waveIndex selects the current wave and nextBatchIndex the next batch of it to spawn.
        /// nextBatchIndex returns to 0 whenever a wave ends or is skipped, and waveIndex reaching
        /// waves.Count means Done.
        /// </summary>
        private int waveIndex;
        private int nextBatchIndex;
        private List<Scripts.Wave> waves;
        private WorldProvider wp;

        public LevelState State { get; private set; }
        /// <summary>
        /// Time since the last SwitchTo. State timeouts, batch cooldowns and time of day are all
        /// measured against it.
        /// </summary>
        public TimeSpan ElapsedSinceModeStart { get; private set; }

        public virtual int InitialCurrency => 30;

        public WaveLevel(WorldProvider _wp)
        {
            wp = _wp;
            elapsedSinceSongChange = TimeSpan.Zero;
        }

        private void ResetState()
        {
            waves = GetWaveData();
            waveIndex = 0;
            nextBatchIndex = 0;
            // This switch is not forced, so music may not start if the previous and new state map
            // to the same song; Load forces it afterwards.
            SwitchTo(LevelState.Build, false);
        }

        public virtual string Name => "Level TODO" ;

        public bool Done => waveIndex >= waves.Count;
        public Scripts.Wave CurrentWave => waves[waveIndex];
        public int CurrentWaveNumber => waveIndex + 1;

        public void Load()
        {
            buildSong = wp.Content.Load<Song>("SFX/song_build");
            fightSong = wp.Content.Load<Song>("SFX/song_fight");

            // Models load before ResetState, which asks the subclass for its wave data.
            LoadModels();

            ResetState();
            SwitchTo(LevelState.Build, true);
            wp.StateManager.State.BuildResources = InitialCurrency;
        }

        public void Unload()
        {
            // Don't destroy entities since they are already removed in the world reset.
            // If we would remove them again, it will throw an exception since we remove
            // an entity that is already removed.
        }

        protected abstract void LoadModels();

        TimeSpan elapsedSinceSongChange;
        Song buildSong;
        Song fightSong;

        /// <summary>
        /// Volume ramps linearly for FADE_IN_SECONDS and then holds. The peak is 0.35 × 2.0 × 0.04
        /// = 0.028, and one second after a change it is 0.014.
        /// </summary>
        const float FADE_IN_SPEED = 0.04f;
        const float FADE_IN_SECONDS = 2.0f;

        private void AdjustVolume()
        {
            float elapsedSeconds = MathF.Min((float)elapsedSinceSongChange.TotalSeconds, FADE_IN_SECONDS);
            MediaPlayer.Volume = 0.35f * elapsedSeconds * FADE_IN_SPEED;
        }

        /// <summary>
        /// Each timed state interpolates between two values by the fraction of its duration
        /// elapsed. For example, a 30 s build at 15 s gives t = 0.5 and 0.4 + 0.55 × 0.5 = 0.675.
        /// </summary>
        public float GetTimeOfDay()
        {
            if (State == LevelState.Build)
            {
                float t = (float)ElapsedSinceModeStart.TotalSeconds / CurrentWave.BuildTimeInSeconds;
                return 0.4f + (0.95f - 0.4f) * t;
            }
            if (State == LevelState.GettingReady)
            {
                float t = (float)ElapsedSinceModeStart.TotalSeconds / GettingReadyTimeInSeconds;
                return 0.95f + (1.0f - 0.95f) * t;
            }
            if (State == LevelState.AfterFightTime)
            {
                float t = (float)ElapsedSinceModeStart.TotalSeconds / AfterFightTimeInSeconds;
                return 0.3f + (0.4f - 0.3f) * t;
            }
            if (State == LevelState.Fight)
            {
                return 0.15f; // During fight it will remain dark.
            }
            return 0.25f;
                        
        }

        /// <summary>
        /// GettingReady keeps the build song and AfterFightTime keeps the fight song, so the song
        /// changes only when crossing between groups. Examples are GettingReady to Fight, or
        /// UnlockScreen (default, fight song) to Build.
        /// </summary>
        Song StateToSong(LevelState state)
        {
            return state switch
            {
                LevelState.Build => buildSong,
                LevelState.GettingReady => buildSong,
                LevelState.Fight => fightSong,
                LevelState.AfterFightTime => fightSong, // After fight should not switch song. 
                _ => fightSong
            };
        }

        private void SwitchTo(LevelState state, bool forceSongStart = false)
        {
            Console.WriteLine($"Game switching to {state}");
            ElapsedSinceModeStart = TimeSpan.Zero;

            // The songs of the old and new state are taken before and after State is assigned, so
            // they can be compared.
            Song old_song = StateToSong(State);
            State = state;
            Song new_song = StateToSong(State);

            // Only change song if it has changed, otherwise we have seamless final fight song.

            if(old_song != new_song || forceSongStart) 
            {
                elapsedSinceSongChange = TimeSpan.Zero;

                // With Debug:DisableDistractions set, the fade timer still resets but nothing is
                // played.
                if(!wp.Config.GetValue<bool>("Debug:DisableDistractions"))
                    MediaPlayer.Play(new_song);
            }
        }

        /// <summary>
        /// StartFight enters the countdown state, not Fight directly.
        /// </summary>
        public void StartFight() => SwitchTo(LevelState.GettingReady);
        public void StartBuild() => SwitchTo(LevelState.Build);

        public void StartUnlockScreen() => SwitchTo(LevelState.UnlockScreen);

        private void SwitchState()
        {
            // The debug skip needs Debug:AllowWaveSkip in config and the right Shift key pressed.
            // Each state then treats it as a forced advance.
            bool fightWithRemaining = wp.Config.GetValue<bool>("Debug:AllowWaveSkip") && Keyboard.GetState().GetKeyPressed(Keys.RightShift);

            // Entities tagged Dead still exist but count as gone here.
            bool isAnyEnemyAlive = 0 < wp.World.CountEntities(new QueryDescription().WithAll<Enemy>().WithNone<Hitpoints.Dead>());
            bool isAnyPlayerAlive = 0 < wp.World.CountEntities(new QueryDescription().WithAll<Player>().WithNone<Hitpoints.Dead>());
            bool isCenterCoreAlive = 0 < wp.World.CountEntities(new QueryDescription().WithAll<BaseCore>().WithNone<Hitpoints.Dead>());

            // Check for game over
            if (!isAnyPlayerAlive || !isCenterCoreAlive)
            {
                // Game over is checked before any state logic and wins over every other
                // transition. Once in GameOver the level stays there, since that case does
                // nothing.
                if(State != LevelState.GameOver)
                    SwitchTo(LevelState.GameOver);
                return;
            }

            // Handle generic switch
            switch (State)
            {
                case LevelState.Build:
                {
                    // After a jump to Fight, SwitchTo has zeroed the timer, so the timeout below
                    // fires only if the build time is zero.
                    if (fightWithRemaining) // Jump to the next state.
                        SwitchTo(LevelState.Fight);

                    if (ElapsedSinceModeStart >= TimeSpan.FromSeconds(CurrentWave.BuildTimeInSeconds))
                        SwitchTo(LevelState.GettingReady);
                }
                break;
                case LevelState.GettingReady:
                {
                    if (fightWithRemaining || ElapsedSinceModeStart >= TimeSpan.FromSeconds(GettingReadyTimeInSeconds))
                        SwitchTo(LevelState.Fight);
                }
                break;
                case LevelState.Fight:
                {
                    if (fightWithRemaining)
                    {
                        // Skip wave
                        waveIndex++;
                        // Skipping a wave moves on without the reward and goes straight back to
                        // Build.
                        nextBatchIndex = 0;
                        SwitchTo(LevelState.Build);
                        break;
                    }

                    // Swith to after fight time when all enemies killed.
                    if (!isAnyEnemyAlive && nextBatchIndex >= CurrentWave.Batches.Count)
                    {
                        // Give reward
                        wp.StateManager.State.BuildResources += waves[waveIndex].Reward;

                        // The fight ends only when every batch has spawned and no live enemy
                        // remains, so killing all enemies between batches doesn't end it. The
                        // reward is read from the finished wave before waveIndex advances.
                        waveIndex++; // Only now switch to next wave
                        nextBatchIndex = 0;

                        SwitchTo(LevelState.AfterFightTime);
                    }
                }
                break;
                case LevelState.AfterFightTime:
                {
                    if (fightWithRemaining || ElapsedSinceModeStart >= TimeSpan.FromSeconds(AfterFightTimeInSeconds))
                        SwitchTo(LevelState.UnlockScreen);
                }
                break;
                case LevelState.UnlockScreen:
                {
                    // UnlockScreen is left only through the debug skip here; otherwise StartBuild
                    // must be called.
                    if (fightWithRemaining)
                        SwitchTo(LevelState.Build);
                }
                break;
                // Any state not listed throws.
                default:
                    throw new NotImplementedException();

                case LevelState.GameOver:
                    break;
            }
        }

        public void Update(GameTime gameTime)
        {
            if (Done)
                return;

            // Both timers advance before SwitchState, so transitions see this frame's time.
            ElapsedSinceModeStart += gameTime.ElapsedGameTime;
            elapsedSinceSongChange += gameTime.ElapsedGameTime;

            SwitchState();
            AdjustVolume();

            // SpawnBatch runs after SwitchState. After the last wave ends, State is
            // AfterFightTime, so it returns before indexing past the wave list.
            SpawnBatch();
        }

        private void SpawnBatch()
        {
            if (State != LevelState.Fight || nextBatchIndex >= waves[waveIndex].Batches.Count)
                return;

            Scripts.Batch batch = waves[waveIndex].Batches[nextBatchIndex];

            // CumulativeCooldownSeconds is measured from the start of Fight, and at most one batch
            // spawns per frame.
            if (ElapsedSinceModeStart.TotalSeconds < batch.CumulativeCooldownSeconds)
                return;

            float difficulty = Difficulty();
            Console.WriteLine($"elapsed since fight: {(int)ElapsedSinceModeStart.TotalSeconds}, batch wait: {batch.CumulativeCooldownSeconds}, spawning...");
            nextBatchIndex++;

            // Compute maximum x to prevent enemies to spawn somewhere weird.
            // This is important to ensure spawn protection around the player's
            // core even when the player's structures are strewn across the map.
            float maxX = 0.0f;
            new QueryDescription().WithAll<Transform, PlayerStructure>().WithNone<Hitpoints.Dead>().Query(wp.World,
                (Entity e, ref Transform tf, ref PlayerStructure _) => {
                    maxX = MathF.Max(maxX, tf.Position.X);
                });

            // Candidate positions lie in a ring around the core, between the spawn protection
            // radius and 20 units beyond it.
            float spawn_radius = wp.StateManager.State.Stats.BaseCoreConfiguration.SpawnProtectionRadius;
            float max_spawn_radius = spawn_radius + 20.0f;

            // Seeded with the wave seed plus the already incremented batch index, so a given wave
            // and batch always draw the same positions. For example, seed 100 for the first batch
            // uses 101.
            Random random = new Random(waves[waveIndex].Seed + nextBatchIndex);
            foreach (EnemyArchetypeType enemy in batch.Enemies)
            {
                GridPosition target = GridPosition.Zero;

                // Can fail to find valid target position
                for (int i = 0; i < 20; i++)
                {
                    float signed_distance
                         = (float)(spawn_radius
                         + (max_spawn_radius - spawn_radius) * random.NextDouble());
                    float phi = (float)random.NextDouble() * MathF.PI * 2.0f;

                    float x = wp.Util.Positions.Core.X + MathF.Cos(phi) * signed_distance;
                    float y = wp.Util.Positions.Core.Y + MathF.Sin(phi) * signed_distance;

                    GridPosition pos = new GridPosition(new Vector3(x, 0.0f, y));

                    // Tiles missing from FloorTiles count as Water, and a position is used only if
                    // its tile is walkable.
                    if (wp.FloorTiles.GetValueOrDefault(pos, FloorType.Water).IsWalkable(true))
                    {
                        target = pos;
                        break;
                    }
                }

                // GridPosition.Zero marks that no walkable spot was found in 20 tries, and this
                // enemy is then not spawned.
                if (target != GridPosition.Zero)
                {
                    var e = wp.Archetype.Enemy.Create(target, enemy);
                    if (e.Has<Hitpoints.Health>())
                    {
                        ref var health = ref e.Get<Hitpoints.Health>();
                        // Health scales with difficulty and never drops below 1. For example,
                        // difficulty 1.5 with max 40 gives 60, while difficulty 0.01 gives
                        // (int)0.4 = 0, raised to 1. The enemy starts at full scaled health.
                        health.Current = health.Max = Math.Max(1, (int)(difficulty * health.Max));
                    }
                }

            }
        }

        public float Difficulty()
        {
           // Read from configuration each time a batch spawns.
           return wp.Config.GetValue<float>("Game:Difficulty");
        }

        public List<GeonBit.UI.Entities.Entity> SpecificUI()
        {
            return [
                new UI.RoundButtons(wp, this),
                new UI.WaveInfo(wp, this),
                new UI.WaveStartCountdown(wp, this),
                new UI.AfterWaveInfo(wp, this),
                new UI.GameOverMenu(wp, this),
            ];
        }

        /// <summary>
        /// Sums the enemies in the current wave's batches from nextBatchIndex to the end, i.e.
        /// those not yet spawned.
        /// </summary>
        public int EnemiesNotYetSpawned()
        {
            int sum = 0;
            for (int i = nextBatchIndex; i < CurrentWave.Batches.Count; i++)
                sum += CurrentWave.Batches[i].Enemies.Count;
            return sum;
        }

        /// <summary>
        /// The fight inventory is visible during the countdown but enabled only in Fight.
        /// </summary>
        public bool ShowFightInventory 
            => State == LevelState.GettingReady || State == LevelState.Fight;
        public bool ShowBuildInventory 
            => State == LevelState.Build;
        public bool BuildInventoryEnabled
            => State == LevelState.Build;
        public bool FightInventoryEnabled
            => State == LevelState.Fight;
        public bool ActiveBattle 
            => State == LevelState.Fight;
        public bool ShowBuildingRanges 
            => State == LevelState.Build;

        /// <summary>
        /// Subclasses supply the waves; ResetState calls this each time the level loads.
        /// </summary>
        protected abstract List<Scripts.Wave> GetWaveData();
    }
}
