/*
 * Plays sound effects requested through Sound components and ties each sound's lifetime to the
 * entity that owns it. LoadContent loads one SoundEffect per enum value and checks that each value
 * also has a volume. Each Update places the listener at the player and marks every owner still
 * present as alive. It creates or updates one SoundEffectInstance per key of owner id and sound
 * Guid, applying pitch, volume and 3D position, then stops and disposes the sounds of owners left
 * unmarked. Removal of finished Sound components is recorded in a command buffer and applied after
 * the queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using SixLabors.ImageSharp;

namespace BrivaRix.Systems;

public class SoundSystem : Loadable, Updateable, Drawable
{
    private WorldProvider wp;
    private CommandBuffer cmd;
    private AudioListener listener;
    public SoundSystem(WorldProvider wp)
    {
        this.wp = wp;
        this.cmd = new CommandBuffer(Core.BufferSize);
        this.listener = new AudioListener();
    }
    
    /*
     * SFX and Volume predefinitions
     */
    private readonly Dictionary<SoundEffectEnum, string> _soundEffects = new Dictionary<SoundEffectEnum, string>()
    {
        // UI SFX
        { SoundEffectEnum.ButtonEnter, "SFX/UI/imagebutton/button_enter" },
        { SoundEffectEnum.ButtonPressed, "SFX/UI/imagebutton/button_pressed" },
        { SoundEffectEnum.ButtonReleased, "SFX/UI/imagebutton/button_released" },
        { SoundEffectEnum.PlayButtonReleased, "SFX/UI/imagebutton/play_released" },
        /* COMBAT */
        // SFX: player
        { SoundEffectEnum.Brick, "SFX/brick" },
        { SoundEffectEnum.Laser, "SFX/laser" },
        { SoundEffectEnum.RevolverShot, "SFX/revolver/revolver_shot" },
        { SoundEffectEnum.RevolverReload, "SFX/revolver/revolver_reload" },
        { SoundEffectEnum.RifleShot, "SFX/rifle/rifle_shot" },
        { SoundEffectEnum.RifleShotReverse, "SFX/structures/teneturret/rifle_shot_reverse" },
        { SoundEffectEnum.RifleReload, "SFX/rifle/rifle_reload" },
        { SoundEffectEnum.ShotgunShot, "SFX/shotgun/shotgun_shot" },
        { SoundEffectEnum.ShotgunReload, "SFX/shotgun/shotgun_reload" },
        { SoundEffectEnum.GustavShot, "SFX/gustav/gustav_shot" },
        { SoundEffectEnum.MissileSummon, "SFX/missile/missile_summon" },
        { SoundEffectEnum.MissileFlying, "SFX/missile/missile_flying" },
        // SFX: enemies
        { SoundEffectEnum.GiorgioBeeping, "SFX/enemies/giorgio/beep" },
        // SFX: structures
        { SoundEffectEnum.Zap, "SFX/structures/zapturret/zap" },
        /* AMBIENT */
        // SFX: nature
        { SoundEffectEnum.AmbientWavesCrashing, "SFX/ambient/ocean-waves" },
        { SoundEffectEnum.AmbientCrickets, "SFX/ambient/crickets-orchestra" },
        { SoundEffectEnum.AmbientRiverFlow, "SFX/ambient/river-flow" },
        { SoundEffectEnum.AmbientWaterfall, "SFX/ambient/waterfall" },
        { SoundEffectEnum.AmbientSeagull, "SFX/ambient/seagull" },
        /*
         * NADES
         */
        { SoundEffectEnum.AnanadeThrow, "SFX/grenade/grenade_throw" },
        { SoundEffectEnum.SlimenadeThrow, "SFX/slimenade/slimenade_throw" },
        { SoundEffectEnum.PomegrenadeThrow, "SFX/pomegrenade/pomegrenade_throw" },
        { SoundEffectEnum.NadeExplosion, "SFX/grenade/grenade_explosion" },
        /*
         * UI
         */
        { SoundEffectEnum.InventorySelect, "SFX/UI/Inventory/item_select" },
        /*
         * ENEMIES
         */
        { SoundEffectEnum.EnemyHit, "SFX/enemies/enemy_hit" },
        { SoundEffectEnum.EnemyDead, "SFX/enemies/enemy_dead" },
        /*
         * PLAYER
         */
        { SoundEffectEnum.Jump, "SFX/jump" },
    };

    // Volumes for range 0-1
    private readonly Dictionary<SoundEffectEnum, float> _soundVolumes = new Dictionary<SoundEffectEnum, float>()
    {
        /*
         * NADES (EXPLOSION)
         */
        { SoundEffectEnum.NadeExplosion, 0.04f },
        // UI SFX
        { SoundEffectEnum.ButtonEnter, 0.1f },
        { SoundEffectEnum.ButtonPressed, 0.1f },
        { SoundEffectEnum.ButtonReleased, 0.1f },
        { SoundEffectEnum.PlayButtonReleased, 0.1f },
        /* COMBAT */
        // SFX: player
        { SoundEffectEnum.Brick, 1f },
        { SoundEffectEnum.Laser, 1f },
        { SoundEffectEnum.RevolverShot, 1f },
        { SoundEffectEnum.RevolverReload, 1f },
        { SoundEffectEnum.ShotgunShot, 1f },
        { SoundEffectEnum.ShotgunReload, 1f },
        { SoundEffectEnum.RifleShot, 1f },
        { SoundEffectEnum.RifleShotReverse, 1f },
        { SoundEffectEnum.RifleReload, 1f },
        /* AMBIENT */
        // SFX: nature
        { SoundEffectEnum.AmbientWavesCrashing, 0.1f },
        { SoundEffectEnum.AmbientCrickets, 0.2f },
        { SoundEffectEnum.AmbientRiverFlow, 0.1f },
        { SoundEffectEnum.AmbientWaterfall, 1f },
        { SoundEffectEnum.AmbientSeagull, 1f },
        // SFX: enemies
        { SoundEffectEnum.GiorgioBeeping, 1f },
        // SFX: structures
        { SoundEffectEnum.Zap, 1f },
        /*
         * NADES
         */
        { SoundEffectEnum.AnanadeThrow, 1f },
        { SoundEffectEnum.SlimenadeThrow, 1f },
        { SoundEffectEnum.MissileSummon, 1f },
        { SoundEffectEnum.MissileFlying, 1f },
        { SoundEffectEnum.PomegrenadeThrow, 1f },
        { SoundEffectEnum.GustavShot, 1f },
        /*
         * UI
         */
        { SoundEffectEnum.InventorySelect, 1f },
        /*
        * ENEMIES
        */
        { SoundEffectEnum.EnemyHit, 1f },
        { SoundEffectEnum.EnemyDead, 1f },
        /*
         * PLAYER
         */
        { SoundEffectEnum.Jump, 1f },
    };

    /*
     * Sound system internal management
     */
    private Dictionary<SoundEffectEnum, SoundEffect> _loadedSoundEffects = new Dictionary<SoundEffectEnum, SoundEffect>();
    /// <summary>
    /// An entry stays true only if marked during the current Update; entries still false after both
    /// queries have their owner's sounds torn down.
    /// </summary>
    private Dictionary<int, bool> _entityAlive = new Dictionary<int, bool>(); // entity trees (parent + children) are alive
    /// <summary>
    /// Key is the owner id (the parent if given, else the Sound entity itself) plus the Sound's
    /// Guid, so one owner can hold several sounds at once.
    /// </summary>
    private Dictionary<Tuple<int, Guid>, SoundEffectInstance> _soundToInstance = new Dictionary<Tuple<int, Guid>, SoundEffectInstance>();
    /// <summary>
    /// Filled lazily, only for 3D sounds, under the same key as the instance.
    /// </summary>
    private Dictionary<Tuple<int, Guid>, AudioEmitter> _soundToEmitter = new Dictionary<Tuple<int, Guid>, AudioEmitter>();
    /// <summary>
    /// Latest Transform position of each SoundSystemTrack entity, used for child sounds that have
    /// neither a SourcePosition nor their own Transform.
    /// </summary>
    private Dictionary<int, Vector3> _externallyTrackedParentPositions = new Dictionary<int, Vector3>();

    public void LoadContent(ContentManager Content)
    {
        // These are global settings for all SoundEffect instances; DistanceScale scales the
        // emitter-to-listener distance used by 3D attenuation.
        SoundEffect.DistanceScale = 0.25f;
        SoundEffect.MasterVolume = 1.0f;

        // Load all the sound effects
        foreach (SoundEffectEnum sfx in Enum.GetValues<SoundEffectEnum>())
        {
            // The indexer throws KeyNotFoundException for an enum value with no path, so a new
            // enum member without a table entry fails here at load time.
            string path = _soundEffects[sfx];
            SoundEffect _effect = Content.Load<SoundEffect>(path);
            
            _loadedSoundEffects.Add(sfx, _effect);
        }

        // Check if all sound effects have a corresponding volume
        foreach (SoundEffectEnum sfx in Enum.GetValues<SoundEffectEnum>())
        {
            // The discarded lookup throws at load for an enum member missing from the volume
            // table, instead of mid-frame when Update reads its volume.
            _ = _soundVolumes[sfx];
        }
        
        Console.WriteLine($"[{this.GetType().Name}] Sound effects loaded.");
        foreach (var effect in _soundEffects.Keys)
        {
            Console.WriteLine($"[{this.GetType().Name}] Sound effect: {effect.ToString()}");
        }
    }

    /// <summary>
    /// Stops and removes all sounds when this entity is not tracked anymore.
    /// </summary>
    /// <param name="entityID"></param>
    private void StopAndRemoveSoundsByEntity(int entityID)
    {
        // its sound emitter
        List<Tuple<int, Guid>> STEtoRemove = new List<Tuple<int, Guid>>();
        // Matching keys are collected into a list and removed afterward, so neither dictionary is
        // changed while its keys are being enumerated.
        foreach (Tuple<int, Guid> key in _soundToEmitter.Keys) {
            if (key.Item1 == entityID)
            {
                STEtoRemove.Add(key);
            }
        }

        foreach (var k in STEtoRemove)
        {
            _soundToEmitter.Remove(k);
        }
        
        // its sound track
        List<Tuple<int, Guid>> STItoRemove = new List<Tuple<int, Guid>>();
        foreach (Tuple<int, Guid> key in _soundToInstance.Keys) {
            if (key.Item1 == entityID)
            {
                STItoRemove.Add(key);
                // Each instance is stopped and disposed before its key is dropped, since this map
                // holds the only reference this class keeps.
                _soundToInstance[key].Stop();
                _soundToInstance[key].Dispose();
            }
        }
        
        foreach (var k in STItoRemove)
        {
            _soundToInstance.Remove(k);
        }
        
        // its alive state
        _entityAlive.Remove(entityID);
    }

    /// <summary>
    /// Dictionary.Remove on a missing key just returns false, so this has no effect for a key with
    /// no emitter or instance.
    /// </summary>
    private void StopAndRemoveSoundsByEntityAndGUID(Tuple<int, Guid> soundKey)
    {
        // its sound emitter
        _soundToEmitter.Remove(soundKey);
        
        // its sound track
        if (_soundToInstance.ContainsKey(soundKey))
        {
            _soundToInstance[soundKey].IsLooped = false;
            _soundToInstance[soundKey].Stop();
            _soundToInstance[soundKey].Dispose();
        }
        _soundToInstance.Remove(soundKey);
    }

    /// <summary>
    /// Called from both queries in Update; a mark only keeps an owner's sounds if made between the
    /// reset and the final sweep.
    /// </summary>
    public void MarkAlive(int entityId)
    {
        _entityAlive[entityId] = true;
    }
    
    public void Update(GameTime gt)
    {
        var world = wp.World;
        
        // player: update sound listener
        {
            // The lambda ignores tf and reads the player position from wp.Util, mapping its X and
            // Y to world X and Z; listener height is 30 percent of the camera height.
            var description = new QueryDescription();
            description = description.WithAll<Transform, Player>();
            wp.World.Query(in description,
                (Entity me, ref Transform tf, ref Player p) =>
                {
                    listener.Position = new Vector3(
                        (float)wp.Util.Positions.Player.X,
                        wp.Camera.Position.Y*0.3f, 
                        (float)wp.Util.Positions.Player.Y);
                });
            // Fixed orientation, so panning follows the world axes rather than the camera.
            listener.Forward = Vector3.Forward;
            listener.Up = Vector3.Up;
        }
        
        // reset the alive state of all entities
        foreach (var key in _entityAlive.Keys)
        {
            // Every known owner starts the frame as dead; only owners marked again by the queries
            // below keep their sounds.
            _entityAlive[key] = false;
        }       
        
        {
            // Query all the parent emitters
            var description = new QueryDescription();
            // Parents are queried before Sound entities so their alive flag and cached position
            // are current when children check them.
            description = description.WithAll<SoundSystemTrack>();
            world.Query(in description,
                (Entity entity, ref SoundSystemTrack s) =>
                {
                    MarkAlive(entity.Id);
                    if (entity.Has<Transform>())
                    {
                        _externallyTrackedParentPositions[entity.Id] = entity.Get<Transform>().Position;
                    }
                });
        }
        {
            // Query all the child emitters
            var description = new QueryDescription();
            description = description.WithAll<Sound>();
            world.Query(in description,
                (Entity entity, ref Sound s) =>
                {
                    // The Guid is written back through the ref, so the sound keeps the same key on
                    // later frames.
                    s.UniqueSoundId ??= Guid.NewGuid();
                    
                    // assign parent entity for sound identification
                    int parent;
                    if (s.ParentEntityId != null)
                    {
                        parent = s.ParentEntityId.Value;
                    }
                    else
                    {
                        // for sounds with no parent entity, the sound runs until over
                        parent = entity.Id;
                        // A parentless sound is its own owner, so it lasts while the entity keeps
                        // its Sound component and ends when playback stops.
                        MarkAlive(parent);
                    }
        
                    // store in maps: create a new sound instance for the entity if it doesn't exist
                    var key = new Tuple<int, Guid>(parent, s.UniqueSoundId.Value);
                    // A new instance starts Stopped, so the stopped check sits in an else branch;
                    // otherwise a sound would be removed before its first Play.
                    if (!_soundToInstance.ContainsKey(key))
                    {
                        _soundToInstance[key] = _loadedSoundEffects[s.SoundEffect].CreateInstance();
                        _soundToInstance[key].IsLooped = s.Looping;
                    } else if (_soundToInstance[key].State == SoundState.Stopped)
                    {
                        // remove sound component, but effect isnt over (moeb still alive)
                        cmd.Remove<Sound>(entity);
                        // A finished non-looping sound reaches here on the next frame after it
                        // ends; only the Sound component is removed, not the entity.
                        StopAndRemoveSoundsByEntityAndGUID(key);
                        
                        return;
                    } else if (s.ParentEntityId != null)
                    {
                        // A parented sound is cut off as soon as its parent goes unmarked for a
                        // frame, even if it is looping or mid-playback.
                        if (!_entityAlive.ContainsKey(s.ParentEntityId.Value) ||
                            _entityAlive[s.ParentEntityId.Value] == false)
                        {
                            // remove sound component, but effect isnt over (maybe moeb still alive)
                            cmd.Remove<Sound>(entity);
                            StopAndRemoveSoundsByEntityAndGUID(key);
                            
                            return;
                        }
                    }
                    
                    
                    // get desired pitch from random range, if specified
                    if (s.PitchRandomVariation != null)
                    {
                        // Bounds are sorted, so either order works: (0.2, -0.2) becomes (-0.2,
                        // 0.2), and NextSingle 0.75 gives pitch -0.2 + 0.75 * 0.4 = 0.1. This runs
                        // every frame, so the pitch is redrawn on each frame the sound exists.
                        var pitchVariation = new Tuple<float, float>(
                            Math.Min(s.PitchRandomVariation.Item1, s.PitchRandomVariation.Item2),
                            Math.Max(s.PitchRandomVariation.Item1, s.PitchRandomVariation.Item2)
                        );
                        _soundToInstance[key].Pitch = pitchVariation.Item1 + 
                                                      (wp.Random.NextSingle() * (pitchVariation.Item2 - pitchVariation.Item1));
                    }
                    
                    // The base volume is reapplied every frame, so the distance falloff below
                    // scales from the table value each time instead of compounding.
                    _soundToInstance[key].Volume = _soundVolumes[s.SoundEffect];
        
                    // play sound
                    if (s.PlayEffect && _soundToInstance[key].State != SoundState.Playing)
                    {
                        // A failed Play is only logged; the instance stays mapped and Play is
                        // tried again next frame while PlayEffect is set.
                        try {
                            _soundToInstance[key].Play();
                        } catch (Exception e)
                        {
                            Console.WriteLine($"[{this.GetType().Name}] Error playing sound: {e.Message}");
                        }
                    }
        
                    // 3D spatial sound
                    if (s.Is3D)
                    {
                        // get audio emitter or set up new on if not existent
                        if (!_soundToEmitter.ContainsKey(key))
                        {
                            _soundToEmitter[key] = new AudioEmitter();
                        }
        
                        // update emitter position
                        if (s.SourcePosition != null)
                        {
                            _soundToEmitter[key].Position = s.SourcePosition.Value;
                        }
                        else if (entity.Has<Transform>())
                        { // else get position
                            _soundToEmitter[key].Position = entity.Get<Transform>().Position;
                        }
                        else if (s.ParentEntityId != null && _externallyTrackedParentPositions.ContainsKey(s.ParentEntityId.Value))
                        {
                            _soundToEmitter[key].Position = _externallyTrackedParentPositions[s.ParentEntityId.Value];
                        }
                        else
                        {
                            // With no position available the 3D step is skipped this frame,
                            // leaving the old emitter position and the unscaled volume.
                            return;
                        }
        
                        // manually calculate linear volume falloff for the max distance
                        if (s.MaxDistance != null)
                        {
                            // Linear falloff on top of the built-in attenuation: MaxDistance 20
                            // and distance 5 give ratio 0.25 and 75 percent of base volume; at 20
                            // or beyond the volume is 0.
                            float maxDistance = (float)s.MaxDistance;
                            float distance =
                                Vector3.Distance(listener.Position, _soundToEmitter[key].Position);
                            float distanceRatio = MathHelper.Clamp(distance / maxDistance, 0f, 1f);
                            float volumeFalloff = 1f - distanceRatio;
        
                            _soundToInstance[key].Volume = _soundVolumes[s.SoundEffect] * volumeFalloff;
                        }
        
                        // update sound instance for 3D positioning
                        _soundToInstance[key].Apply3D(listener, _soundToEmitter[key]);
                    }
                    
        
                });
        }

        // kill sound tracks of all dead entities
        foreach (var entityID in _entityAlive.Keys)
        {
            // Runs after both queries, so every owner not marked this frame has all its sounds
            // stopped and disposed, and its entry dropped.
            if (!_entityAlive[entityID])
            {
                StopAndRemoveSoundsByEntity(entityID);
            }
        }
        
        // Component removals recorded during the queries take effect only here, once iteration has
        // finished.
        cmd.Playback(wp.World, true);
    }

    public void Draw(GameTime tm)
    {
       
    }
    
}
