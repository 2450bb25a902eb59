/*
 * Runs a scripted, non-interactive level as a backdrop. Scene-building methods add three kinds of
 * data to shared lists: camera keyframes, float curves for time of day and time scale, and
 * timestamped spawn or effect events. Load builds a sand floor and scenery, removes player
 * entities, runs one scene through ProcessScene and hands the three camera tracks to the cinematic
 * camera. Each Update fires every unplayed event whose time the camera's timeline has reached,
 * then animates palm trees, turret heads, enemies and flashing bomb parts. GetTimeOfDay samples
 * the curves at that same timeline time and updates TimeScale as it goes.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Components.Turrets;
using BrivaRix.Components.Weapons;
using BrivaRix.Scripts;
using BrivaRix.Systems;
using BrivaRix.Systems.Camera;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using SixLabors.ImageSharp.PixelFormats;

namespace BrivaRix;

/// <summary>
/// Implements both ILevel and Updateable, so one instance supplies level metadata, world setup
/// through Load and per-frame work through Update. State carries between calls through the event
/// list, the three camera tracks and StartSceeneTime.
/// </summary>
public class CinematicLevel : ILevel, Updateable
{
    /// <summary>
    /// Keeps the world provider. Nothing is built until Load runs, and the cinematic camera field
    /// stays unset until then.
    /// </summary>
    public CinematicLevel(WorldProvider _wp)
    {
        wp = _wp;
    }

    /// <summary>
    /// Virtual, so a subclass can rename the level and keep the same script.
    /// </summary>
    public virtual String Name { get { return "Main Menu Background"; } }
    /// <summary>
    /// Always false, so the level never reports completion and the cinematic runs for as long as it
    /// is active.
    /// </summary>
    public Boolean Done { get { return false; } }

    /// <summary>
    /// Timeline offset, in seconds, at which the next scene's keyframes and events begin. Scene
    /// methods only read it; ProcessScene and UpdateScriptedTime move it forward.
    /// </summary>
    public Single StartSceeneTime { get; set; }

    /// <summary>
    /// Timestamped spawn and effect instructions. ProcessEvents fires each one once per timeline
    /// pass, when the camera's TimelineTime reaches its GameTime.
    /// </summary>
    public List<CinematicEvent> Events { get; set; } = new();
    public Single TimeScale { get; set; } = 1f; // 1f = normal, 0.5f half speed

    /// <summary>
    /// Camera tracks filled by the scene methods and passed to the camera in Load.
    /// UpdateScriptedTime reads the last keyframe of each list, so each list must hold at least one
    /// keyframe by the time a scene has been processed.
    /// </summary>
    public CameraTimeline<Vector3> PositionTimeline = new();
    public CameraTimeline<Single> YawTimeline = new();
    public CameraTimeline<Single> PitchTimeline = new();

    // Day-night cycle events
    public List<FloatLerpEvent> TimeOfDayEvents { get; set; } = new();
    /// <summary>
    /// Sampled by GetTimeOfDay. A sample of exactly zero, including the result when no curve covers
    /// the current time, leaves TimeScale unchanged.
    /// </summary>
    public List<FloatLerpEvent> TimeScaleEvents { get; set; } = new();

    private WorldProvider wp;
    /// <summary>
    /// Assigned in Load only when wp.Camera is a CinematicCamera. ProcessEvents and GetTimeOfDay
    /// read its TimelineTime and ResetTimeline, so they depend on that assignment.
    /// </summary>
    private CinematicCamera CinematicCamera;

    private static Single LastMissileLaunch;
    private static Single LastSlimeNadeLaunch;

    /// <summary>
    /// 100 by 40 tiles. Load writes it into the game state and fills every tile with sand.
    /// </summary>
    private MapDimensions Dimensions = new MapDimensions(100, 40);

    /// <summary>
    /// Raises StartSceeneTime to the end time of the last keyframe in each camera track and never
    /// lowers it. Example: with StartSceeneTime at 1 and the last keyframes ending at 15, 15 and
    /// 15, it becomes 15. Indexing with ^1 throws if a track is empty.
    /// </summary>
    private void UpdateScriptedTime()
    {
        var endPosTime = PositionTimeline.Keyframes[^1].EndTime;
        var endYawTime = YawTimeline.Keyframes[^1].EndTime;
        var endPitchTime = PitchTimeline.Keyframes[^1].EndTime;

        StartSceeneTime = MathF.Max(StartSceeneTime, endPosTime);
        StartSceeneTime = MathF.Max(StartSceeneTime, endYawTime);
        StartSceeneTime = MathF.Max(StartSceeneTime, endPitchTime);
        
        // Logs the resulting start time so scene boundaries can be checked in the console.
        Console.WriteLine("Max Time: " + StartSceeneTime.ToString());
    }
    
    /// <summary>
    /// Builds an 8-second opening. Enemies are cleared at the scene start while the camera eases
    /// from (5, 10, 70) to (45, 5, 75), yawing from 0° to 30° and tilting from -55° to -48°.
    /// </summary>
    public void Day1_Intro()
    {
        Console.WriteLine("#############################");
        Console.WriteLine("Day 1 Intro");
        Console.WriteLine("#############################");

        // New start scene
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.ClearEnemies,
            GameTime = StartSceeneTime + 0,
        });
        
        // Time of day is held flat at 0.6. These times are absolute timeline seconds, not offset
        // by StartSceeneTime, so the curve covers seconds 0 to 8 of the timeline wherever the
        // scene is placed.
        TimeOfDayEvents.Add(new FloatLerpEvent
        {
            StartTime = 0f, EndTime= 8f, StartValue = 0.6f, EndValue = 0.6f,
        });
        
        // All three tracks share the same 8-second window, so position, yaw and pitch start and
        // finish together. This keyframe also carries two Bezier control points in addition to its
        // end values.
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + 8f,
            StartValue = new Vector3(5, 10, 70),
            EndValue = new Vector3(45, 5, 75),
            Interpolation = InterpolationType.EaseInOut,
            
            BezierP1 = new Vector3(10, 10, 80),
            BezierP2 = new Vector3(30, 7, 80),
        });
        
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + 8f,
            StartValue = MathHelper.ToRadians(0f),
            EndValue = MathHelper.ToRadians(30f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + 8f,
            StartValue = MathHelper.ToRadians(-55f),
            EndValue = MathHelper.ToRadians(-48f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });

    }
    
    /// <summary>
    /// Builds a close 8-second orbit. Enemies and placed objects are cleared, time of day rises
    /// from 0.95 to 1, and the camera moves from (1, 3, 39) to (8, 5, 39) while both rotation
    /// tracks aim at (5, 3, 37).
    /// </summary>
    public void AnimeGirl_Circle()
    {
        Console.WriteLine("#############################");
        Console.WriteLine("Anime girl circle");
        Console.WriteLine("#############################");
        
        // ClearEnemies and Clear both fire at the scene start. ClearEnemies removes living
        // enemies; Clear removes walls, turrets and anything that carries TimeOfDeath.
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.ClearEnemies,
            GameTime = StartSceeneTime + 0,
        });

        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.Clear, 
            GameTime = StartSceeneTime + 0,
        });

        TimeOfDayEvents.Add(new FloatLerpEvent
        {
            StartTime = 0f, EndTime= 8f, StartValue = 0.95f, EndValue = 1f,
        });

        
        // ###########################################

        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + 8f,
            StartValue = new Vector3(1, 3, 39),
            EndValue = new Vector3(8, 5, 39),
            Interpolation = InterpolationType.EaseInOut,
            
            BezierP1 = new Vector3(4, 4, 42),
            BezierP2 = new Vector3(5, 4, 42),
        });

        // Yaw is given only by look-at targets, so the camera keeps facing the same point as it
        // moves sideways.
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + 8f,
            StartLookAt = new Vector3(5, 3, 37),  // without StartValue, we NEED StartLookAt
            EndLookAt = new Vector3(5, 3, 37),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });

        // Pitch carries explicit angles of -10° to -20° together with the same look-at point.
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + 8f,
            StartValue = MathHelper.ToRadians(-10f),
            EndValue = MathHelper.ToRadians(-20f),
            StartLookAt = new Vector3(5, 3, 37),  // Both needed for blending
            EndLookAt = new Vector3(5, 3, 37),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
    }

    // Sync with start of label
    public void FirstExplosion()
    {
        
        // Builds a slow-motion explosion. The timeline is cleared and a bomb is placed at (61, 0,
        // 61). A one-second camera sweep past it starts 0.1 s later and is followed by a
        // two-second pitch move.
        Console.WriteLine("#############################");
        Console.WriteLine("First Explosion");
        Console.WriteLine("#############################");

        // Near-night time of day, held at 0.1 for timeline seconds 0 to 8.
        TimeOfDayEvents.Add(new FloatLerpEvent
        {
            StartTime = 0f, EndTime= 8f, StartValue = 0.1f, EndValue = 0.1f,
        });

        // Two time-scale curves make a slow motion that recovers: 0.15 down to 0.05 over the first
        // half second, then 0.05 back up to 1. At timeline second 0.25 the first curve gives 0.1;
        // at 0.75 the second gives 0.525. Where both curves meet at 0.5 the first one in the list
        // wins, giving 0.05. Like the time-of-day curve, these times are absolute.
        TimeScaleEvents.Add(new FloatLerpEvent
        {
            StartTime = 0f, EndTime = 0.5f, StartValue = 0.15f, EndValue = 0.05f,
        });
        
        TimeScaleEvents.Add(new FloatLerpEvent
        {
            StartTime = 0.5f, EndTime = 1f, StartValue = 0.05f, EndValue = 1f,
        });

        // Shared anchor for the bomb, the camera offsets and the look-at targets.
        var loc = new Vector3(61, 0, 61);
        Events.Add(new CinematicEvent()
        {
            EventType = CinematicEventType.Clear,
            GameTime = StartSceeneTime + 0,
            
        });
        
        // Delays every camera keyframe of this scene by 0.1 s relative to the Explosion event.
        var explosionTimeAdjustment = 0.1f;
        
        // Fires at the scene start. ProcessEvents turns it into a Bomb entity with 100 damage and
        // radius 10 at loc.
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0f,
            EventType = CinematicEventType.Explosion,
            Position = loc
        });
        
        // Sweeps from (66, 2, 61) to (56, 2.5, 61). Both control points are pushed 1 unit up and 5
        // units along Z from their endpoints, so the path bows out to one side of the blast.
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0f + explosionTimeAdjustment,
            EndTime = StartSceeneTime + 1f + explosionTimeAdjustment,
            StartValue = loc + new Vector3(5, 2, 0),
            EndValue = loc + new Vector3(-5, 2.5f, 0),
            
            BezierP1 = loc + new Vector3(5, 2, 0) + new Vector3(0, 1, 5),
            BezierP2 = loc + new Vector3(-5, 2.5f, 0) + new Vector3(0, 1, 5),
            
            Interpolation = InterpolationType.EaseInOut,
        });

        // Yaw and pitch both track loc during the sweep, so the explosion stays framed while the
        // camera passes it.
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f + explosionTimeAdjustment,
            EndTime = StartSceeneTime + 1f + explosionTimeAdjustment,
            StartLookAt = loc,
            EndLookAt = loc,
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });

        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f + explosionTimeAdjustment,
            EndTime = StartSceeneTime + 1f + explosionTimeAdjustment,
            StartLookAt = loc,
            EndLookAt = loc,
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
        
        // After the sweep, pitch switches from look-at to explicit angles, easing from -10° to
        // -20° between scene seconds 1.1 and 3.1.
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 1f + explosionTimeAdjustment,
            EndTime = StartSceeneTime + 3f + explosionTimeAdjustment,
            StartValue = MathHelper.ToRadians(-10f),
            EndValue = MathHelper.ToRadians(-20f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
    }

    /// <summary>
    /// Builds a 10-second pan from (45, 2, 45) to (55, 10, 80) in two legs. Yaw swings 0°, -20°,
    /// 20°, 0° and pitch goes 0°, -20°, -5°.
    /// </summary>
    public void InitialPanSceene()
    {
        Console.WriteLine("#############################");
        Console.WriteLine("Initial Pan Sceene");
        Console.WriteLine("#############################");
        
        // Main menu camera movement
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.ClearEnemies,
            GameTime = StartSceeneTime + 0,
        });
        
        // Main menu camera movement
   
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + 7f,
            StartValue = new Vector3(45f, 2f, 45f),
            EndValue = new Vector3(55f, 10f, 70f),
            Interpolation = InterpolationType.EaseInOut,
        });
        
        // The second leg starts where the first ends, at second 7, so the position moves without a
        // jump.
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 7f,
            EndTime = StartSceeneTime + 10f,
            StartValue = new Vector3(55f, 10f, 70f),
            EndValue = new Vector3(55f, 10f, 80f),
            Interpolation = InterpolationType.EaseInOut,
        });  
        
        // Control camera yaw (horizontal rotation)
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = 0f,
            EndTime = 3f,
            StartValue = MathHelper.ToRadians(0f),
            EndValue = MathHelper.ToRadians(-20f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        // The yaw and pitch keyframes here set StartTime and EndTime without adding
        // StartSceeneTime, so they sit at timeline seconds 0 to 12 whatever the scene's start.
        // Each one begins at the angle the previous one ends on.
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = 3f,
            EndTime = 7f,
            StartValue = MathHelper.ToRadians(-20f),
            EndValue = MathHelper.ToRadians(20f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        // The last yaw leg ends at 12 s, later than the position track's 10 s. With a scene start
        // of 0, UpdateScriptedTime would therefore place the next scene at 12.
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = 7f,
            EndTime = 12f,
            StartValue = MathHelper.ToRadians(20f),
            EndValue = MathHelper.ToRadians(0f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        // Control camera pitch (vertical rotation) 
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = 0f,
            EndTime = 7f,
            StartValue = MathHelper.ToRadians(0f),
            EndValue = MathHelper.ToRadians(-20f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
        
        // Pitch ends at -5°, leaving the camera tilted slightly downward at the end of the pan.
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = 7f,
            EndTime = 12f,
            StartValue = MathHelper.ToRadians(-20f),
            EndValue = MathHelper.ToRadians(-5f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
    }

    /// <summary>
    /// Builds an 8-second missile shot. Enemies are cleared, a triangle of crabs appears, five
    /// missiles launch 0.25 s in, and the camera rises from near the ground, then slides diagonally
    /// while turning round.
    /// </summary>
    public void MissileLaunchSceene()
    {
        Console.WriteLine("#############################");
        Console.WriteLine("Missile Launch Sceene");
        Console.WriteLine("#############################");
        
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.ClearEnemies,
            GameTime = StartSceeneTime + 0,
        });
        
        // Origin of the crab grid. The same two variables are reassigned below for the missiles.
        var offsetX = 50;
        var offsetZ = 50;
 
        var size = 5;
        
        // Of the 5 by 5 cells, only those with x + z below 5 are kept. That gives 5 + 4 + 3 + 2 +
        // 1 = 15 crabs, 2 units apart, filling the triangle with corners (50, 0, 50), (58, 0, 50)
        // and (50, 0, 58).
        for (var x = 0; x < size; x++)
        {
            for (var z = 0; z < size; z++)
            {
                if (x + z >= size)
                    continue;
                
                Events.Add(new CinematicEvent()
                {
                    GameTime = StartSceeneTime + 0,
                    EventType = CinematicEventType.SpawnCrab,
                    Position = new Vector3(offsetX + x * 2, 0, offsetZ + z * 2),
                    Played = false
                });
            }   
        }
        
        offsetX = 20;
        offsetZ = 20;
        
        // Five missiles along the diagonal from (20, 0, 20) to (28, 0, 28), each with its Target
        // equal to its own Position.
        var missileCount = 5;
        
        for (var x = 0; x < missileCount; x++)
        {
            // Missile spawn
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + 0.25f,
                EventType = CinematicEventType.SpawnMissile,
                Position = new Vector3(offsetX + x * 2, 0, offsetZ + x * 2),
                Target = new Vector3(offsetX + x * 2, 0, offsetZ + x * 2),
                Played = false
            });
        }
        
        // The three position legs share endpoints, so the path is continuous. The camera climbs
        // from height 0.5 to 14 over 3.5 s, then slides along the diagonal to (60, 14, 60) by
        // second 8.
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + 3.5f,
            StartValue = new Vector3(27, 0.5f, 27),
            EndValue = new Vector3(29, 14, 29),
            Interpolation = InterpolationType.EaseInOut,
        });
        
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 3.5f,
            EndTime = StartSceeneTime + 4.5f,
            StartValue = new Vector3(29, 14, 29),
            EndValue = new Vector3(40, 14, 40),
            Interpolation = InterpolationType.EaseInOut,
        });  
        
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 4.5f,
            EndTime = StartSceeneTime + 8f,
            StartValue = new Vector3(40, 14, 40),
            EndValue = new Vector3(60, 14, 60),
            Interpolation = InterpolationType.EaseInOut,
        });
        
        // Control camera yaw (horizontal rotation)
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + 3f,
            StartValue = MathHelper.ToRadians(60f),
            EndValue = MathHelper.ToRadians(-20f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        // Yaw turns 100° in one second here, the fastest leg, then slows to 40° over the next
        // three seconds.
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 3f,
            EndTime = StartSceeneTime + 4f,
            StartValue = MathHelper.ToRadians(-20f),
            EndValue = MathHelper.ToRadians(-120f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 4f,
            EndTime = StartSceeneTime + 7f,
            StartValue = MathHelper.ToRadians(-120f),
            EndValue = MathHelper.ToRadians(-160f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        // Control camera pitch (vertical rotation) 
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + 1.5f,
            StartValue = MathHelper.ToRadians(0f),
            EndValue = MathHelper.ToRadians(30f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
        
        // Pitch tilts up to 30° at 1.5 s, back to -10° at 3 s, then down to -45° at 7 s.
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 1.5f,
            EndTime = StartSceeneTime + 3f,
            StartValue = MathHelper.ToRadians(30f),
            EndValue = MathHelper.ToRadians(-10f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
        
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 3f,
            EndTime = StartSceeneTime + 7f,
            StartValue = MathHelper.ToRadians(-10f),
            EndValue = MathHelper.ToRadians(-45f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
    }

    /// <summary>
    /// Builds a shooting scene. Everything is cleared, crabs gather at two spots, and ten bullets
    /// fly from (9, 0, 37) from 6.75 s on. The camera holds still until 7.25 s, then moves and
    /// turns until 11 s.
    /// </summary>
    private void ShootingSceene()
    {
        Console.WriteLine("#############################");
        Console.WriteLine("Shooting Sceene");
        Console.WriteLine("#############################");
        
        // New start scene
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.ClearEnemies,
            GameTime = StartSceeneTime + 0,
        });

        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.Clear, 
            GameTime = StartSceeneTime + 0,
        });
        
        // enemyLoc gets a line of 20 crabs, one every 0.1 s and 0.1 units further along X, the
        // last at 1.9 s and X 44.9. enemyTwoLoc gets five crabs on one point at the start.
        var enemyLoc = new Vector3(43, 0, 20);
        var enemyTwoLoc = new Vector3(49, 0, 38);
        
        var shootingLoc = new Vector3(9, 0, 37);

        for (var i = 0; i < 20; i++)
        {
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + i * 0.1f,
                EventType = CinematicEventType.SpawnCrab,
                Position = enemyLoc + new Vector3(i * 0.1f, 0, 0)
            });   
        }
        
        for (var i = 0; i < 5; i++)
        {
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + 0,
                EventType = CinematicEventType.SpawnCrab,
                Position = enemyTwoLoc,
            });   
        }

        // Bullets leave every 0.2 s starting at 6 + 0.75 = 6.75 s, so the tenth fires at 8.55 s.
        // Their targets step 0.5 along Z, from (27, 0, 22) to (27, 0, 26.5).
        var shootingTestCount = 10;
        var shootingTestTTB = 0.2f;
        var shootingTestLoc = new Vector3(27,0,22);
        
        var shootingSceneStart = 6f;
        var bulletSceneStart = shootingSceneStart + 3f;
        for (var i = 0; i < shootingTestCount; i++)
        {
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + shootingSceneStart + 0.75f + shootingTestTTB * i,
                EventType = CinematicEventType.ShootBullet,
                Position = shootingLoc,
                Target = shootingTestLoc + new Vector3(0,0,i * 0.5f)
            });
        }
        
        // The two timing variables are shifted after the bullets are scheduled. The camera phases
        // therefore use 7.25 s and 11 s, while the bullets keep the earlier 6 s base.
        var scenePositionStart = new Vector3(22, 2, 27);
        var sceneEndPosition = new Vector3(25, 4, 25);
        shootingSceneStart += 1.25f;
        bulletSceneStart += 2f;
        
        // A keyframe whose start and end values are equal holds the camera in place until the
        // moving leg begins.
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + shootingSceneStart,
            StartValue = scenePositionStart,
            EndValue = scenePositionStart,
            Interpolation = InterpolationType.EaseInOut,
        });
        
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + shootingSceneStart,
            EndTime = StartSceeneTime + bulletSceneStart,
            StartValue = scenePositionStart,
            EndValue = sceneEndPosition,
            Interpolation = InterpolationType.EaseInOut,
        });  

        // Control camera yaw (horizontal rotation)
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + shootingSceneStart,
            StartValue = MathHelper.ToRadians(-45f),
            EndValue = MathHelper.ToRadians(-45f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });

        // The moving yaw leg starts at -30°, so at 7.25 s yaw changes from the held -45° to -30°.
        // Pitch likewise changes from the held 0° to -10° at that moment.
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + shootingSceneStart,
            EndTime = StartSceeneTime + bulletSceneStart,
            StartValue = MathHelper.ToRadians(-30f),
            EndValue = MathHelper.ToRadians(-15f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        // Control camera pitch (vertical rotation) 
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + shootingSceneStart,
            StartValue = MathHelper.ToRadians(0),
            EndValue = MathHelper.ToRadians(0),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });

        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + shootingSceneStart,
            EndTime = StartSceeneTime + bulletSceneStart,
            StartValue = MathHelper.ToRadians(-10f),
            EndValue = MathHelper.ToRadians(-30f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        }); 
    }
    
    /// <summary>
    /// Builds a fast build-up. Everything is cleared, the camera drifts linearly for 4 s, and walls
    /// and turrets appear one after another in overlapping batches.
    /// </summary>
    private void DayBuildTimelapse()
    {
        Console.WriteLine("#############################");
        Console.WriteLine("Day Build Timelapse");
        Console.WriteLine("#############################");
        
        // New start scene
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.ClearEnemies,
            GameTime = StartSceeneTime + 0,
        });

        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.Clear, 
            GameTime = StartSceeneTime + 0,
        });

        // This 4 s length drives both the time-of-day ramp and all three camera tracks. The tracks
        // use Linear interpolation, so the drift runs at an even speed.
        var timeOfDayCycleLength = 4f;
        
        TimeOfDayEvents.Add(new FloatLerpEvent
        {
            StartTime = 0f, EndTime= timeOfDayCycleLength, StartValue = 0.75f, EndValue = 1f,
        });

        var scenePositionStart = new Vector3(17, 10, 60);
        var sceneEndPosition = new Vector3(23, 12, 55);

        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + timeOfDayCycleLength,
            StartValue = scenePositionStart,
            EndValue = sceneEndPosition,
            Interpolation = InterpolationType.Linear,
        });

        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + timeOfDayCycleLength,
            StartValue = MathHelper.ToRadians(15f),
            EndValue = MathHelper.ToRadians(25f),
            Interpolation = InterpolationType.Linear,
            TrackType = CameraTrackType.Yaw
        });

        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + timeOfDayCycleLength,
            StartValue = MathHelper.ToRadians(-55f),
            EndValue = MathHelper.ToRadians(-55f),
            Interpolation = InterpolationType.Linear,
            TrackType = CameraTrackType.Pitch
        });
        
        // Running clock for the build events. Each batch moves it back before starting, so the
        // batches overlap: the ring runs 0.25 to 1.4 s, the side turrets 0.45 to 1.85 s, the
        // random turrets 0.7 to 1.6 s, and the two wall curves 0.7 to 3.1 s and 1.39 to 3.79 s.
        var animationTimeLod =  0.25f;
        var timeBetweenTimePerAnimation =  0.05f;

        var walls = 0;
        
        // Centre of the wall ring, at grid X 6 and Z 37.
        var TOWER_WIDTH = 6;
        var TOWER_HEIGHT = 37;
        
        var wallWidth = 7;
        var wallHeight = 7;

        // Integer division gives 3, so offsets run from -3 to 3 and the ring spans X 3 to 9 and Z
        // 34 to 40.
        var halfWallWidth = wallWidth / 2;
        var halfWallHeight = wallHeight / 2;

        // ############## Wall animations ###########
        
        // Build tower 
        for (var w = -halfWallWidth; w <= halfWallWidth; w++)
        {
            for (var h = -halfWallHeight; h <= halfWallHeight; h++)
            {
                // Skips cells where neither coordinate is on the edge, leaving only the outline:
                // 49 cells minus the 25 inside gives 24 walls.
                if (w != -halfWallWidth && w != halfWallWidth && h != -halfWallHeight && h != halfWallHeight)
                {
                    continue;
                }
                
                Events.Add(new CinematicEvent()
                {
                    GameTime = StartSceeneTime + animationTimeLod,
                    EventType = CinematicEventType.SpawnWall,
                    Position = new Vector3(TOWER_WIDTH + w, 0, TOWER_HEIGHT + h),
                    Played = false
                });
            
                animationTimeLod += timeBetweenTimePerAnimation;
                walls++;
            }   
        }
        
        // A new Random with no seed, so turret offsets, positions and types differ from run to
        // run.
        var rnd = new Random();
        
        // Go into the map
        
        // First row of left turret animations
        animationTimeLod -= 1;
        timeBetweenTimePerAnimation = 0.1f;
        for (var w = 0; w < 15; w++)
        {
            // rnd.Next(0, 6) excludes 6, so the offset runs from -3 to 2. Turrets land at X 11 to
            // 16, with Z stepping by 2 from 25 to 53.
            var offset = rnd.Next(0, 6) - 3;
            
            var startLoc = new Vector3(14 + offset,0,25 + w * 2);
            
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = CinematicEventType.SpawnTurret,
                Position = startLoc,
                Played = false
            });
        
            animationTimeLod += timeBetweenTimePerAnimation;
            walls++;
        }
        
        animationTimeLod -= 1.25f;
        
        // Place additional turrets
        for (var w = 0; w < 10; w++)
        {
            // The upper bounds are exclusive, giving X 18 to 22 and Z 10 to 59. The event type is
            // the integer 9, 10 or 11 cast to CinematicEventType, so which turret appears depends
            // on the enum's numbering. A value without a case in ProcessEvents would throw there.
            var startX = rnd.Next(18, 23);  
            var startZ = rnd.Next(10, 60);  
            var evType = (CinematicEventType)rnd.Next(9, 12); 

            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = evType,
                Position = new Vector3(startX, 0, startZ),
                Played = false
            });
    
            animationTimeLod += timeBetweenTimePerAnimation;
            walls++;
        }
        
        // Nice turret spiral on the lower hall
        
        // Animate a spiral drawing red pixels
        var centralStart = new Vector2(24, 17);
        // The curve runs straight along Z from 17 to 69 at X 24, while a sine adds a sideways
        // wobble.
        var centralEnd = new Vector2(24, 69);

        animationTimeLod -= 1f;
        timeBetweenTimePerAnimation = 0.04f;

        // Draws 61 points, t = 0 to 60 inclusive. The sine argument spans 0 to 10π, which is five
        // full waves, with amplitude 0.75, so the rounded X is 23, 24 or 25. Example: t = 3 gives
        // a factor of 0.05 and sin(π/2) = 1, so X = 24.75 rounds to 25 and Z = 17 + 52 × 0.05 =
        // 19.6 rounds to 20.
        var steps = 60;
        for (var t = 0; t <= steps; t++)
        {
            var lerpFactor = (float)t / steps; 
    
            var x = MathHelper.Lerp(centralStart.X, centralEnd.X, lerpFactor);
            var y = MathHelper.Lerp(centralStart.Y, centralEnd.Y, lerpFactor); 
    
            var sineOffset = (float)Math.Sin(lerpFactor * MathHelper.Pi * 10) * 0.75f;
        
            x += sineOffset;
            
            // MathF.Round rounds halves to the even neighbour by default. SpawnWall later
            // truncates to grid coordinates, which changes nothing for these whole numbers.
            var attX = (int)MathF.Round(x);
            var attY = (int)MathF.Round(y);

            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = CinematicEventType.SpawnWall,
                Position = new Vector3(attX, 0, attY),
                Played = false,
            });
        
            animationTimeLod += timeBetweenTimePerAnimation;
            walls++;
        }
        
        
        // The second curve runs diagonally from (1, 55) to (25, 61) with a wider 1.25 wobble. At t
        // = 30 the factor is 0.5 and sin(5π) is about 0, so the point is (13, 58).
        centralStart = new Vector2(1, 55);
        centralEnd = new Vector2(25, 61);
        
        animationTimeLod -= 1.75f;
        timeBetweenTimePerAnimation = 0.04f;

        steps = 60;
        for (var t = 0; t <= steps; t++)
        {
            var lerpFactor = (float)t / steps; 
    
            var x = MathHelper.Lerp(centralStart.X, centralEnd.X, lerpFactor);
            var y = MathHelper.Lerp(centralStart.Y, centralEnd.Y, lerpFactor); 
    
            var sineOffset = (float)Math.Sin(lerpFactor * MathHelper.Pi * 10) * 1.25f;
        
            x += sineOffset;
            
            var attX = (int)MathF.Round(x);
            var attY = (int)MathF.Round(y);

            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = CinematicEventType.SpawnWall,
                Position = new Vector3(attX, 0, attY),
                Played = false,
            });
        
            animationTimeLod += timeBetweenTimePerAnimation;
            
            walls++;
        }
    }
    
    
    /// <summary>
    /// Builds a 15-second defence scene with time of day held at 0. Everything is cleared and 150
    /// crabs appear across the whole scene. A wall ring, two long walls, turrets and two wall
    /// curves all appear at once while the camera slides slowly along Z.
    /// </summary>
    private void TurretFight()
    {
        Console.WriteLine("#############################");
        Console.WriteLine("Day Build Timelapse");
        Console.WriteLine("#############################");
        
        // New start scene
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.ClearEnemies,
            GameTime = StartSceeneTime + 0,
        });

        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.Clear, 
            GameTime = StartSceeneTime + 0,
        });

        // Length of the whole scene. The time-of-day curve and all camera tracks use it, and
        // through UpdateScriptedTime it also sets where the next scene would start.
        var timeOfDayCycleLength = 15f;
        
        TimeOfDayEvents.Add(new FloatLerpEvent
        {
            StartTime = 0f, EndTime= timeOfDayCycleLength, StartValue = 0.0f, EndValue = 0.0f,
        });

        // The camera moves 25 units along -Z at a fixed height of 5, while yaw turns from -110° to
        // -70° and pitch stays at -45°.
        var scenePositionStart = new Vector3(15, 5, 65);
        var sceneEndPosition = new Vector3(15, 5, 40);

        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + timeOfDayCycleLength,
            StartValue = scenePositionStart,
            EndValue = sceneEndPosition,
            Interpolation = InterpolationType.Linear,
        });

        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + timeOfDayCycleLength,
            StartValue = MathHelper.ToRadians(-110f),
            EndValue = MathHelper.ToRadians(-70f),
            Interpolation = InterpolationType.Linear,
            TrackType = CameraTrackType.Yaw
        });

        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0f,
            EndTime = StartSceeneTime + timeOfDayCycleLength,
            StartValue = MathHelper.ToRadians(-45f),
            EndValue = MathHelper.ToRadians(-45f),
            Interpolation = InterpolationType.Linear,
            TrackType = CameraTrackType.Pitch
        });
        
        // Spawns one crab every 0.1 s, so the 150th arrives at 14.9 s, inside the 15 s scene. X is
        // 40 plus -20 to 19, so 20 to 59; Z is 10 plus 0 to 59, so 10 to 69.
        var count = 150;
        var dist = 10;
        
        // Ambient enemies
        var rnd = new Random();
        for (var i = 0; i < count; i++)
        {
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + i * 0.1f,
                EventType = CinematicEventType.SpawnCrab,
                Position = new Vector3(40 + rnd.Next(-20, 20), 0, dist + rnd.Next(0, 60))
            });   
        }
        
        // Both the clock and the step are zero, so every build event below fires at the scene
        // start. The increments keep the same loop shape as in DayBuildTimelapse.
        var animationTimeLod =  0f;
        var timeBetweenTimePerAnimation =  0f;

        var walls = 0;
        
        var TOWER_WIDTH = 6;
        var TOWER_HEIGHT = 37;
        
        var wallWidth = 7;
        var wallHeight = 7;

        var halfWallWidth = wallWidth / 2;
        var halfWallHeight = wallHeight / 2;

        // ############## Wall animations ###########
        
        // Build tower 
        for (var w = -halfWallWidth; w <= halfWallWidth; w++)
        {
            for (var h = -halfWallHeight; h <= halfWallHeight; h++)
            {
                if (w != -halfWallWidth && w != halfWallWidth && h != -halfWallHeight && h != halfWallHeight)
                {
                    continue;
                }
                
                Events.Add(new CinematicEvent()
                {
                    GameTime = StartSceeneTime + animationTimeLod,
                    EventType = CinematicEventType.SpawnWall,
                    Position = new Vector3(TOWER_WIDTH + w, 0, TOWER_HEIGHT + h),
                    Played = false
                });
            
                animationTimeLod += timeBetweenTimePerAnimation;
                walls++;
            }   
        }
        
        // Extends two walls from the ring's X = 9 side, one north from Z 40 to 64 and one south
        // from Z 34 down to 10. At w = 0 the two positions are the ring's corners (9, 40) and (9,
        // 34).
        for (var w = 0; w < 25; w++)
        {
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = CinematicEventType.SpawnWall,
                Position = new Vector3(TOWER_WIDTH + halfWallWidth, 0, TOWER_HEIGHT + halfWallHeight + w),
                Played = false
            });
          
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = CinematicEventType.SpawnWall,
                Position = new Vector3(TOWER_WIDTH + halfWallWidth, 0, TOWER_HEIGHT - halfWallHeight - w),
                Played = false
            });
        
            animationTimeLod += timeBetweenTimePerAnimation;
            walls++;
        }

        timeBetweenTimePerAnimation = 0f;
        
        // Place turret on side
        for (var w = 0; w < 15; w++)
        {
            // Same turret column as in DayBuildTimelapse: X 11 to 16 and Z 25 to 53 in steps of 2.
            var offset = rnd.Next(0, 6) - 3;
            
            var startLoc = new Vector3(14 + offset,0,25 + w * 2);
            
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = CinematicEventType.SpawnTurret,
                Position = startLoc,
                Played = false
            });
        
            animationTimeLod += timeBetweenTimePerAnimation;
            walls++;
        
        }
        
        // Place additional turrets
        for (var w = 0; w < 10; w++)
        {
            // Same random placement and 9-to-11 type cast as in DayBuildTimelapse, but all at time
            // zero.
            var startX = rnd.Next(18, 23);  
            var startZ = rnd.Next(10, 60);  
            var evType = (CinematicEventType)rnd.Next(9, 12); 

            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = evType,
                Position = new Vector3(startX, 0, startZ),
                Played = false
            });
    
            animationTimeLod += timeBetweenTimePerAnimation;
            walls++;
        }
        
        // Nice turret spiral on the lower hall
        
        // Animate a spiral drawing red pixels
        var centralStart = new Vector2(24, 17);
        var centralEnd = new Vector2(24, 69);

        timeBetweenTimePerAnimation = 0f;

        // Same two wall curves as in DayBuildTimelapse, with no time stagger between the points.
        var steps = 60;
        for (var t = 0; t <= steps; t++)
        {
            var lerpFactor = (float)t / steps; 
    
            var x = MathHelper.Lerp(centralStart.X, centralEnd.X, lerpFactor);
            var y = MathHelper.Lerp(centralStart.Y, centralEnd.Y, lerpFactor); 
    
            var sineOffset = (float)Math.Sin(lerpFactor * MathHelper.Pi * 10) * 0.75f;
        
            x += sineOffset;
            
            var attX = (int)MathF.Round(x);
            var attY = (int)MathF.Round(y);

            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = CinematicEventType.SpawnWall,
                Position = new Vector3(attX, 0, attY),
                Played = false,
            });
        
            animationTimeLod += timeBetweenTimePerAnimation;
            walls++;
        }
        
        
        centralStart = new Vector2(1, 55);
        centralEnd = new Vector2(25, 61);

        steps = 60;
        for (var t = 0; t <= steps; t++)
        {
            var lerpFactor = (float)t / steps; 
    
            var x = MathHelper.Lerp(centralStart.X, centralEnd.X, lerpFactor);
            var y = MathHelper.Lerp(centralStart.Y, centralEnd.Y, lerpFactor); 
    
            var sineOffset = (float)Math.Sin(lerpFactor * MathHelper.Pi * 10) * 1.25f;
        
            x += sineOffset;
            
            var attX = (int)MathF.Round(x);
            var attY = (int)MathF.Round(y);

            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + animationTimeLod,
                EventType = CinematicEventType.SpawnWall,
                Position = new Vector3(attX, 0, attY),
                Played = false,
            });
        
            animationTimeLod += timeBetweenTimePerAnimation;
            walls++;
        }
    }
    
    
    
    /// <summary>
    /// Builds a 10-second weapons showcase. Everything is cleared and enemy groups are placed
    /// around X 40 to 43 and Z 43.5 to 46.5. Two Gustav shots and ten bullets head for the first
    /// group, then a slime grenade and a pomegranate grenade are thrown at 3 s and 3.2 s.
    /// </summary>
    private void WeaponsChaosSceene()
    {
        Console.WriteLine("#############################");
        Console.WriteLine("Weapons Chaos Sceene");
        Console.WriteLine("#############################");
        
        // New start scene
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.ClearEnemies,
            GameTime = StartSceeneTime + 0,
        });

        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.Clear, 
            GameTime = StartSceeneTime + 0,
        });
        // Spawn the enemies all at once

        var camp1 = new Vector3(40, 0, 45);
        // The splitter goes to camp1, and two crabs share a single point at camp2, just over a
        // unit away.
        var camp2 = new Vector3(41, 0, 45.5f);

        // Spawn crabs splitter
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnSplitter,
            Position = camp1
        });
        
        // Spawn extra crab
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnCrab,
            Position = camp2,
        });
        
        // Spawn extra crab
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnCrab,
            Position = camp2,
        });
        
        // Spawn different enemies (seahorse splitter)

        var camp3 = new Vector3(42, 0, 44);
        // Places three GiorgioLaBomba enemies one unit apart along Z, starting at (42, 0, 44).
        // ProcessEvents creates each one with the argument 40.
        var camp3Diff = new Vector3(0, 0, 1);

        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnGiorgioLaBomba,
            Position = camp3,
        });
        
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnGiorgioLaBomba,
            Position = camp3 + camp3Diff,
        });
        
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnGiorgioLaBomba,
            Position = camp3 + camp3Diff * 2,
        });
        
        var camp4 = new Vector3(43, 0, 43.5f);
        // Places four seahorses one unit apart along Z, from Z 43.5 to 46.5 at X 43.
        var camp4Diff = new Vector3(0, 0, 1);
        
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnSeahorse,
            Position = camp4,
        });
        
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnSeahorse,
            Position = camp4 + camp4Diff,
        });
        
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnSeahorse,
            Position = camp4 + camp4Diff * 2,
        });
        
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnSeahorse,
            Position = camp4 + camp4Diff * 3,
        });
        
        // Gustav Cinematic Weapon
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.ShootGustav,
            Position = new Vector3(5, 0, 46),
            Target = camp1,
        });
        
        // Two identical Gustav events at the same time and place, so two are created together.
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.ShootGustav,
            Position = new Vector3(5, 0, 46),
            Target = camp1,
        });
        
        // Ten bullets from (4, 0, 4) to camp1, one every 0.1 s, the last at 0.9 s.
        var bulletStartTime = 0.1f;
        for (var i = 0; i < 10; i++)
        {
            Events.Add(new CinematicEvent()
            {
                GameTime = StartSceeneTime + bulletStartTime * i,
                EventType = CinematicEventType.ShootBullet,
                Position = new Vector3(4, 0, 4),
                Target = camp1,
            });
        }
        
        // Launch slime nade
         Events.Add(new CinematicEvent()
         {
             GameTime = StartSceeneTime + 3,
             EventType = CinematicEventType.SpawnSlimeNade,
             Position = new Vector3(5, 0, 55),
             Target = new Vector3(28, 0, 39), 
         });
        
        
        
        // Gernade and pomegranate
        
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 3.2f,
            EventType = CinematicEventType.SpawnPommeGrenade,
            Position = new Vector3(3, 0, 54),
            Target = new Vector3(28, 0, 39), 
        });
        
        // The first leg flies from (5, 2, 48) to (42, 2.75, 45) in 3 s. The second leg starts at
        // (4, 4.75, 50), so the camera jumps at 3 s. Yaw and pitch change at the same moment, from
        // -90° to -70° and from -30° to -10°.
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + 3,
            StartValue = new Vector3(5, 2, 48),
            EndValue = new Vector3(42, 2.75f, 45),
            Interpolation = InterpolationType.EaseInOut,
        });

        var scenePositionStart = new Vector3(4, 4.75f, 50);
        var sceneEndPosition = new Vector3(27, 5, 43);
        
        // Curved return leg. Each control point is 5 units above its endpoint and shifted
        // sideways, so the path bows upward between (4, 4.75, 50) and (27, 5, 43).
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 3,
            EndTime = StartSceeneTime + 10,
            StartValue = scenePositionStart,
            EndValue = sceneEndPosition,
            BezierP1= scenePositionStart + new Vector3(5, 5, -2),
            BezierP2= sceneEndPosition + new Vector3(-5, 5, -3),
            Interpolation = InterpolationType.EaseInOut,
        });  
        
        // Control camera yaw (horizontal rotation)
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + 3,
            StartValue = MathHelper.ToRadians(-30f),
            EndValue = MathHelper.ToRadians(-90f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 3,
            EndTime = StartSceeneTime + 10,
            StartValue = MathHelper.ToRadians(-70f),
            EndValue = MathHelper.ToRadians(-30f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + 3,
            StartValue = MathHelper.ToRadians(-20f),
            EndValue = MathHelper.ToRadians(-30f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
        
        // Pitch rises to level in one second, then tips down to -50° over the remaining six.
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 3,
            EndTime = StartSceeneTime + 4,
            StartValue = MathHelper.ToRadians(-10f),
            EndValue = MathHelper.ToRadians(0),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
        
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime = StartSceeneTime + 4,
            EndTime = StartSceeneTime + 10,
            StartValue = MathHelper.ToRadians(0f),
            EndValue = MathHelper.ToRadians(-50f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });  
    }

    /// <summary>
    /// Builds the 10-second title ending. Everything is cleared and the title banner appears at
    /// once. A second banner drops from above at 5 s; at 5.25 s the screen shakes and that banner
    /// bursts into voxel particles. The camera moves from (15, 12, 77) to (15, 16, 52) while pitch
    /// eases from -90° to -75°, then holds.
    /// </summary>
    private void EndSceene()
    {
        Console.WriteLine("#############################");
        Console.WriteLine("End Sceene");
        Console.WriteLine("#############################");
        
        // New start scene
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.ClearEnemies,
            GameTime = StartSceeneTime + 0,
        });
        
        Events.Add(new CinematicEvent()
        {
            EventType= CinematicEventType.Clear,
            GameTime = StartSceeneTime + 0,
        });
        
        // Everything after the title is timed from this value. Unlike in other scenes, the two
        // time-of-day curves here are offset by StartSceeneTime.
        var dropTime = 5f;
        
        TimeOfDayEvents.Add(new FloatLerpEvent
        {
            StartTime = StartSceeneTime, EndTime= StartSceeneTime + dropTime, StartValue = 0.93f, EndValue = 0.97f,
        });
        
        // The second curve starts at 0.98 rather than the 0.97 where the first ends, so time of
        // day steps up slightly at the drop.
        TimeOfDayEvents.Add(new FloatLerpEvent
        {
            StartTime = StartSceeneTime + dropTime, EndTime= StartSceeneTime + 10, StartValue = 0.98f, EndValue = 0.99f,
        });
        
        // Spawn name of the game "Turret Trouble with Giorgio La Bomba"
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + 0,
            EventType = CinematicEventType.SpawnGameName,
            Position = new Vector3(13, 0, 49)
        });
        
        // Spawned 20.25 units up and falling at 80 units per second. At that speed the drop takes
        // about 0.25 s, which matches the delay before the shake and the burst.
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + dropTime,
            EventType = CinematicEventType.Drop2,
            Position = new Vector3(22, 20.25f, 51)
        });

        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + dropTime + 0.25f,
            EventType = CinematicEventType.Screenshake,
            Position = new Vector3(22, 10, 51)
        });
        
        // Bursts at ground level, Y 0, using the same scale and rotation the dropped banner was
        // created with, so the particles start in the banner's shape.
        Events.Add(new CinematicEvent()
        {
            GameTime = StartSceeneTime + dropTime + 0.25f,
            EventType = CinematicEventType.ExplodeDrop2,
            Position = new Vector3(22, 0, 51)
        });
        
        var scenePositionStart = new Vector3(15, 12, 77);  // Nice angle moved up 
        var sceneEndPosition = new Vector3(15, 16, 52);
        
        // This move lasts until the drop, so the camera reaches its final framing as the banner
        // lands.
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + 0,
            EndTime = StartSceeneTime + dropTime,
            StartValue = scenePositionStart,
            EndValue = sceneEndPosition,
            BezierP1= scenePositionStart + new Vector3(0, 2, 0),
            BezierP2= sceneEndPosition + new Vector3(0, -2, 0),
            Interpolation = InterpolationType.EaseInOut,
        });
        
        // Hold on the end sceene
        PositionTimeline.Keyframes.Add(new CameraKeyframe<Vector3>
        {
            StartTime = StartSceeneTime + dropTime,
            EndTime =  StartSceeneTime +  10f,
            StartValue = sceneEndPosition,
            EndValue = sceneEndPosition,
            BezierP1= sceneEndPosition + new Vector3(0, 0, 0),
            BezierP2= sceneEndPosition + new Vector3(0, 0, 0),
            Interpolation = InterpolationType.EaseInOut,
        });
        
        // Control camera yaw (horizontal rotation)
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime =  StartSceeneTime + 0,
            EndTime = StartSceeneTime + dropTime,
            StartValue = MathHelper.ToRadians(0f),
            EndValue = MathHelper.ToRadians(0),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        YawTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime =  StartSceeneTime + dropTime,
            EndTime = StartSceeneTime + 10f,
            StartValue = MathHelper.ToRadians(0f),
            EndValue = MathHelper.ToRadians(0f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Yaw
        });
        
        // Pitch starts at -90°, looking straight down, and levels to -75° by the drop. Yaw stays
        // at 0° throughout.
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime =  StartSceeneTime + 0,
            EndTime = StartSceeneTime + dropTime,
            StartValue = MathHelper.ToRadians(-90f),
            EndValue = MathHelper.ToRadians(-75f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });
        
        PitchTimeline.Keyframes.Add(new CameraKeyframe<Single>
        {
            StartTime =  StartSceeneTime + dropTime,
            EndTime = StartSceeneTime + 10f,
            StartValue = MathHelper.ToRadians(-75f),
            EndValue = MathHelper.ToRadians(-75f),
            Interpolation = InterpolationType.EaseInOut,
            TrackType = CameraTrackType.Pitch
        });  
    }

    /// <summary>
    /// Runs one scene builder and advances the shared start time. Before the builder runs, it adds
    /// a time-scale curve held at 1 over the 0.1 s just before the scene start. Afterwards the
    /// start moves to the larger of start + 1 and the last keyframe ends. Example: TurretFight from
    /// 0 adds a curve over -0.1 to 0; StartSceeneTime then goes to 1, and UpdateScriptedTime raises
    /// it to 15.
    /// </summary>
    private void ProcessScene(Action scene)
    {
        // Shift back a bit, to stop the last event of previous scene from repeating
        TimeScaleEvents.Add(new FloatLerpEvent
        {
            StartTime = StartSceeneTime - 0.1f, EndTime= StartSceeneTime, StartValue = 1f, EndValue = 1f,
        });
        
        // The builder reads StartSceeneTime as its base, so it has to run before the start is
        // advanced.
        scene();
        
        // Guarantees at least one second of progress even if no keyframe ends later.
        StartSceeneTime += 1;
        
        UpdateScriptedTime();
    }
    
    /// <summary>
    /// Sets up the world for the cinematic. It must run before Update or GetTimeOfDay, because both
    /// read the camera assigned here.
    /// </summary>
    public void Load()
    {
        // Replaces all floor tiles with a 100 by 40 grid of sand, 4000 tiles keyed by (x, y).
        wp.FloorTiles.Clear();
        wp.StateManager.State.MapDimensions = Dimensions;

        for (int x = 0; x < Dimensions.Width; x++)
        for (int y = 0; y < Dimensions.Height; y++)
        {
            wp.FloorTiles.Add(new GridPosition(x, y), FloorType.Sand);
        }

        // Loads level 1's content on top of the sand floor, then adds scenery and 100 clouds
        // created at the origin.
        new LevelLoader(wp).LoadLevel(1);
        
        Scenery.CreateScenery(wp);
        
        for (var i = 0; i < 100; i++)
        {
            wp.Archetype.Misc.CreateCloud(Vector3.Zero);
        }

        // The camera reference is kept only when the provider's camera is a CinematicCamera.
        if (wp.Camera is CinematicCamera camera)
        {
            CinematicCamera = camera;
        }
        
        // Remove player entities
        var queryAll = new QueryDescription().WithAll<Player>();
        // Player entities are destroyed so nothing player-controlled takes part in the cinematic.
        wp.World.Query(in queryAll, (Entity entity) =>
        {
            wp.World.Destroy(entity);
        });
        
        if (wp.Camera is CinematicCamera camera2)
        {
            // Schedules TurretFight, then passes the three filled tracks to the camera.
            ProcessScene(TurretFight);
            
            camera2.SetTimelines(PositionTimeline, YawTimeline, PitchTimeline);
        }
    }
    
    /// <summary>
    /// Leaves the world as it is; nothing built in Load is torn down here.
    /// </summary>
    public void Unload()
    {
    }

    /// <summary>
    /// Returns the linearly interpolated value of the first curve, in list order, whose closed
    /// interval contains time, or 0 when none does. Example: a curve from 0 to 8 going 0.95 to 1
    /// gives 0.975 at time 4. Where curves overlap, earlier entries win. GetTimeOfDay relies on the
    /// 0 fallback to tell that no time-scale curve applies.
    /// </summary>
    private Single EvaluateFloatEvent(List<FloatLerpEvent> events, Single time)
    {
        for (var i = 0; i < events.Count; i++) 
        {
            var evt = events[i];
            if (time >= evt.StartTime && time <= evt.EndTime)
            {
                var t = (time - evt.StartTime) / (evt.EndTime - evt.StartTime);
                return MathHelper.Lerp(evt.StartValue, evt.EndValue, t);
            }
        }
        return 0f;
    }
    
    /// <summary>
    /// Samples both curve lists at the camera's timeline time and returns the time of day. It also
    /// copies the time-scale sample into TimeScale unless that sample is 0. Outside every
    /// time-scale curve, TimeScale therefore keeps its last value, and a curve value of exactly 0
    /// is skipped as well.
    /// </summary>
    public Single GetTimeOfDay()
    {
        var timeTick = EvaluateFloatEvent(TimeOfDayEvents, CinematicCamera.TimelineTime);
        var timeScale = EvaluateFloatEvent(TimeScaleEvents, CinematicCamera.TimelineTime);

        if (timeScale != 0f)
        {
            TimeScale = timeScale;
        }
        
        return timeTick;
    }

    /// <summary>
    /// Fires scheduled events against the camera's timeline time. An event fires on the first frame
    /// whose time is at or past its GameTime, then stays marked until the camera asks for a reset.
    /// If time jumps past several events, they all fire in the same frame, in list order.
    /// </summary>
    private void ProcessEvents(GameTime gameTime)
    {
        
        // If camera reset timeline is enabled
        if (CinematicCamera.ResetTimeline)
        {
            // On a reset every event is re-armed and the flag is cleared, so the next pass replays
            // the script from the new timeline time. Entities already spawned stay until a Clear
            // or ClearEnemies event removes them.
            for (var i = 0; i < Events.Count; i++)
            {
                Events[i].Played = false;
            }
            
            CinematicCamera.ResetTimeline = false;
        }
        
        foreach (var ev in Events)
        {
            if (ev.Played)
                continue;
            
            if (CinematicCamera.TimelineTime >= ev.GameTime)
            {
                switch (ev.EventType)
                {
                    case CinematicEventType.SpawnCrab:
                    {
                        wp.Archetype.Enemy.CreateCrabEnemy(ev.Position);
                        break;
                    }
                    
                    case CinematicEventType.SpawnSplitter:
                    {
                        wp.Archetype.Enemy.CreateSplitterEnemy(ev.Position, 20, 2);
                        break;
                    }
                    
                    case CinematicEventType.SpawnGiorgioLaBomba:
                    {
                        wp.Archetype.Enemy.CreateGiorgioLaBombaEnemy(ev.Position, 40);
                        break;
                    }
                    
                    case CinematicEventType.SpawnSeahorse:
                    {
                        wp.Archetype.Enemy.CreateSeahorseEnemy(ev.Position);
                        break;
                    }
                    
                    case CinematicEventType.ShootBullet:
                    {
                        wp.Archetype.Shot.CreateCinemaShot(ev.Position, ev.Target);
                        break;
                    }
                    
                    case CinematicEventType.ShootGustav:
                    {
                        wp.Archetype.Gustav.Create(ev.Position, ev.Target);
                        break;
                    }
                    
                    case CinematicEventType.SpawnMissile:
                    {
                        // Missiles are created to damage every target type.
                        wp.Archetype.Missile.Create(ev.Position, ev.Target, DamageTargetType.All);
                        break;
                    }
                    
                    case CinematicEventType.SpawnSlimeNade:
                    {
                        wp.Archetype.SlimeNade.Create(ev.Position, ev.Target);
                        break;
                    }
                    
                    case CinematicEventType.SpawnGrenade:
                    {
                        // The grenade settings are built from the launch position.
                        wp.Archetype.Grenade.CreateByTargetPosition(ev.Position, ev.Target, new GrenadeSettings(ev.Position));
                        break;
                    }
                    
                    case CinematicEventType.SpawnPommeGrenade:
                    {
                        wp.Archetype.PomeGrenade.Create(ev.Position, ev.Target, DamageTargetType.All);
                        break;
                    }
                    
                    // Destroys enemy entities that lack Dead; enemies carrying Dead are left in
                    // place.
                    case CinematicEventType.ClearEnemies:
                    {
                        var query = new QueryDescription().WithAll<Enemy>().WithNone<Dead>();
                        wp.World.Query(in query, (Entity entity) =>
                        {
                            wp.World.Destroy(entity);
                        });
                        break;
                    }
                    
                    // Removes three groups in turn: anything with TimeOfDeath, such as explosion
                    // particles and banners, then all walls, then all turrets. Each query sits in
                    // its own block so the same variable name can be reused.
                    case CinematicEventType.Clear:
                    {
                        {
                            var querySunVfx = new QueryDescription().WithAll<TimeOfDeath>();
                            wp.World.Query(in querySunVfx, (Entity entity) =>
                            {
                                wp.World.Destroy(entity);
                            });
                        }
                        
                        {
                            var querySunVfx = new QueryDescription().WithAll<Wall>();
                            wp.World.Query(in querySunVfx, (Entity entity) =>
                            {
                                wp.World.Destroy(entity);
                            });
                        }
                        
                        {
                            var querySunVfx = new QueryDescription().WithAll<Turret>();
                            wp.World.Query(in querySunVfx, (Entity entity) =>
                            {
                                wp.World.Destroy(entity);
                            });
                        }
                        
                        break;
                    }
                    
                    case CinematicEventType.Explosion:
                    {
                        // Creates a bomb with 100 damage, radius 10 and TimeOfExplosion 0,
                        // together with a TimeAlive component.
                        wp.World.Create(new Transform(ev.Position), new Bomb()
                        {
                            Damage = 100,
                            Radius = 10,
                            TimeOfExplosion= 0,
                        }, new TimeAlive());
                        break;
                    }
                    
                    case CinematicEventType.SpawnGameName:
                    {
                        // Title banner, scaled by 2.5 and pitched -90°, with zero velocity and a
                        // DeadAt of 10000.
                        wp.World.Create(
                            new Transform(ev.Position)
                            {
                                Scale = Vector3.One * 2.5f,
                                Rotation = Quaternion.CreateFromYawPitchRoll(0, MathHelper.ToRadians(-90), 0),
                            },
                            NamedMesh.BannerHoldAtBay, 
                            new Inertia()
                            {
                                Velocity = new Vector3(0, 0, 0),
                            },
                            new TimeOfDeath()
                            {
                                DeadAt = 10000
                            }
                        );
                        break;
                    }
                    
                    case CinematicEventType.Drop2:
                    {
                        // The second banner starts falling at 80 units per second and carries
                        // Bouncy with StickOnLanding set.
                        wp.World.Create(
                            new Transform(ev.Position)
                            {
                                Scale = Vector3.One * 2.5f,
                                Rotation = Quaternion.CreateFromYawPitchRoll(0, MathHelper.ToRadians(-90), 0),
                            },
                            NamedMesh.BannerTwo, 
                            new Inertia()
                            {
                                Velocity = new Vector3(0, -80, 0),
                            },
                            new Bouncy()
                            {
                                StickOnLanding = true,
                            },
                            new TimeOfDeath()
                            {
                                DeadAt = 10000
                            }
                        );
                        break;
                    }
                    
                    case CinematicEventType.Screenshake:
                    {
                        wp.ScreenShake.ShakeItCinematic(2f);
                        break;
                    }
                    
                    case CinematicEventType.ExplodeDrop2:
                    {
                        // Passes the same scale and rotation that Drop2 used when it created the
                        // banner, so the voxel burst matches the banner's shape.
                        ExplodeMesh(ev.Position, Vector3.One * 2.5f, 
                            Quaternion.CreateFromYawPitchRoll(0, MathHelper.ToRadians(-90), 0), 
                            NamedMesh.BannerTwo);
                        break;
                    }
                    
                    case CinematicEventType.SpawnWall:
                    {
                        // Event positions are world vectors. For walls and every turret type, X
                        // and Z are truncated to a grid cell and Y is ignored.
                        wp.Archetype.Wall.Create(new GridPosition((int)ev.Position.X, (int)ev.Position.Z));
                        break;
                    }
                    
                    case CinematicEventType.SpawnTurret:
                    {
                        wp.Archetype.Tower.CreateTurret(new GridPosition((int)ev.Position.X, (int)ev.Position.Z), 0);
                        break;
                    }
                    
                    case CinematicEventType.SpawnElectricTurret:
                    {
                        wp.Archetype.Tower.CreateElectricTurret(new GridPosition((int)ev.Position.X, (int)ev.Position.Z), 0, 2);
                        break;
                    }
                    
                    case CinematicEventType.SpawnTeneTurret:
                    {
                        wp.Archetype.Tower.CreateTeneTurret(new GridPosition((int)ev.Position.X, (int)ev.Position.Z), 0);
                        break;
                    }
                    
                    case CinematicEventType.SpawnFlamethrower:
                    {
                        wp.Archetype.Tower.CreateFlamethrower(new GridPosition((int)ev.Position.X, (int)ev.Position.Z), 0);
                        break;
                    }
                    
                    default:
                        // An event type without a case throws here before the event is marked as
                        // played, so the same event is reached again on the next call.
                        throw new ArgumentOutOfRangeException(nameof(ev.EventType), ev.EventType, null);
                }
                
                // The event is marked only after its case has run, so each event fires once per
                // pass.
                ev.Played = true;
            }
            
            
        }
    }
    
/// <summary>
/// Breaks a mesh into falling coloured cubes. It takes up to amount voxels, in random order, from
/// the mesh's precomputed voxel table and places each where it sits on the transformed mesh. Each
/// cube is then launched outward and upward from a point 0.5 units above pos.
/// </summary>
public void ExplodeMesh(Vector3 pos, Vector3 tfScale, Quaternion rot, NamedMesh nm)
    {
        var random = new Random();
        
        var explodePosition = pos;
        // Launch centre; each particle's horizontal direction is measured from this point.
        var upOffsetVec = pos + new Vector3(0, 0.5f, 0);
        
        // Voxel coordinates are multiplied by 0.1 before the mesh scale is applied.
        // workAroundModifier is the edge size of each cube particle.
        var voxelScale =  0.1f;
        var workAroundModifier =  0.1f;
        
        // Fixed base for DeadAt, so particles get a DeadAt between 3000 and 3749.
        var currentTime =  2500;
        
        var dict = MeshManager.ExplosionVoxels[nm];
        
        var has = dict.Count;
                
        var amount = 250;
        
       
        // Larger meshes get larger cubes: 0.3 above 5000 voxels, 0.2 above 2000, 0.15 above 1000,
        // and 0.1 otherwise. A 3000-voxel mesh uses 0.2.
        if (has > 5000)
        {
            workAroundModifier = 0.3f;
        }
        else if (has > 2000)
        {
           workAroundModifier = 0.2f;
        }
        else if (has > 1000)
        {
            workAroundModifier = 0.15f;
        }
        
        // When the Debug:Cinematic setting is true, Bar and BannerTwo request 20000 particles with
        // 0.2 cubes.
        if (wp.Config.GetValue<bool>("Debug:Cinematic"))
        {
            if (nm == NamedMesh.Bar || nm == NamedMesh.BannerTwo)
            {
                amount = 20000;
                workAroundModifier = 0.2f;
            }
        }
        
        // The requested count passes through wp.NumberOfParticles. The overrides below come after
        // this call, so their counts are not passed through it.
        amount =  wp.NumberOfParticles(amount);
        
        
        // AnimeGirl and Player always get 5000 particles, with 0.08 cubes for AnimeGirl and 0.1
        // for Player. Puffer gets 25.
        if (nm == NamedMesh.AnimeGirl || nm == NamedMesh.Player)
        {
            amount = 5000;
            workAroundModifier = 0.1f;

            if (nm == NamedMesh.AnimeGirl)
            {
                workAroundModifier = 0.08f;
            }
        }
        
        if (nm == NamedMesh.Puffer)
        {
            amount = 25;
        }

        // Shuffles the voxels by sorting on random keys, then takes the first amount entries; a
        // mesh with fewer voxels uses all of them. ToDictionary builds the selection before the
        // loop starts.
        foreach (var pair in dict.OrderBy(x => random.Next()).Take(amount).ToDictionary(x => x.Key, x => x.Value))
        {

            // Each voxel goes through the same steps as the mesh itself: scale by 0.1 and by
            // tfScale, rotate by rot, then translate to pos.
            var xVoxel = pair.Key.X * voxelScale;
            var yVoxel = pair.Key.Y * voxelScale;
            var zVoxel = pair.Key.Z * voxelScale;
            
            var r = pair.Value.R;
            var g = pair.Value.G;
            var b = pair.Value.B;
            
            // Apply the original entity tranformation
            xVoxel *= tfScale.X;
            yVoxel *= tfScale.Y;
            zVoxel *= tfScale.Z;
            
            // Apply original rotation
            var rotatedModel = Vector3.Transform(new Vector3(xVoxel, yVoxel, zVoxel), rot);
            
            xVoxel = rotatedModel.X;
            yVoxel = rotatedModel.Y;
            zVoxel = rotatedModel.Z;
            
            // Apply the new position and particle transformation
            var center = new Vector3(xVoxel, yVoxel, zVoxel) + explodePosition;

            // Make them explode outwards
            var diff = Vector3.Distance(center, upOffsetVec);

            // Calculate launch direction and speed using projectile trajectory equations
            float launchAngle = 0.3926991f; // 22.5 degrees in radians
            // Horizontal angle from the launch centre to the particle, so each particle flies away
            // from the middle.
            float angleAroundY = (float)Math.Atan2(center.Z - upOffsetVec.Z, center.X - upOffsetVec.X); // Outward angle around Y-axis
            // Both angles get up to ±0.1 radian of jitter.
            launchAngle += (float)(random.NextDouble() * 0.2 - 0.1);
            angleAroundY += (float)(random.NextDouble() * 0.2 - 0.1);
            // Speed grows with the square root of the distance from the launch centre. Example: at
            // distance 1 it is about 3.13. After the ×2 below, the horizontal part is about 0.383
            // × 6.26 ≈ 2.40 and the vertical part about 0.924 × 0.4 × 6.26 ≈ 2.31.
            float initialSpeed = (float)Math.Sqrt(9.81 * diff); // This is an estimate and might need adjustment

            Vector3 launchDirection = new Vector3(
                MathF.Sin(launchAngle) * MathF.Cos(angleAroundY),
                MathF.Cos(launchAngle) * 0.4f, // Vertical component based on the launch angle
                MathF.Sin(launchAngle) * MathF.Sin(angleAroundY)
            ) * initialSpeed * 2;

            // Final jitter: ±1 on X and Z, and ±1.5 on Y.
            launchDirection.X += (float)(random.NextDouble() * 1 - 0.5) * 2;
            launchDirection.Y += (float)(random.NextDouble() * 1- 0.5) * 3;
            launchDirection.Z += (float)(random.NextDouble() * 1 - 0.5) * 2;
            
            // Each particle is an untextured cube in the voxel's colour. It gets gravity, damping
            // of 0.4, a bounciness of 0.5 with fall-through disabled, a lifetime through
            // TimeOfDeath and a Vanish sized to the cube.
            wp.World.Create(
                NamedMesh.UntexturedCube,
                new Transform()
                {
                    Position = center,
                    Scale = Vector3.One * workAroundModifier,
                },
                new MeshColor(new Color(r, g, b)),
                new TimeOfDeath()
                {
                    DeadAt = currentTime + random.Next(500, 1250)
                },
                new TimeAlive(),
                new ParticleEffect { },
                new Forces { },
                new Gravity(),
                new Inertia()
                {
                    Velocity = launchDirection
                },
                new Damp(0.4f),
                new Bouncy()
                {
                    Bounciness = 0.5f,
                    AllowFallThrough = false,
                },
                new Vanish(Vector3.One * workAroundModifier)
            );
        }
    }

    
    /// <summary>
    /// Per-frame work: fire due events, remove any cursor entities and count living enemies. It
    /// then poses decorative entities from total game time, so every instance of a kind moves in
    /// step.
    /// </summary>
    public void Update(GameTime gameTime)
    {
        ProcessEvents(gameTime);
        
        var queryAll = new QueryDescription().WithAll<Cursor>();
        // Cursor entities are destroyed every frame, so none stays in the world during the
        // cinematic.
        wp.World.Destroy(in queryAll);
        
        // Update alive enemy count.
        int aliveEnemyCount = 0;
        var query4 = new QueryDescription().WithAll<Enemy>().WithNone<Dead>();
        wp.World.Query(in query4,
            (Entity entity, ref Enemy enemy) =>
            {
                aliveEnemyCount++;
            });

        // Keep palm trees at ground level
        var desc1 = new QueryDescription().WithAll<Transform, NamedMesh>();
        wp.World.Query(in desc1, (Entity e, ref Transform tf, ref NamedMesh nm) =>
        {
            // Palm trees are pushed down to Y = -0.5 whenever they rise above it.
            if (nm == NamedMesh.Palmtree && tf.Position.Y > -0.5f)
            {
                tf.Position.Y = -0.5f;
            }
        });

        // Make turret spin if not electric tower
        var desc2 = new QueryDescription().WithAll<Transform, TurretHead, Parent, NamedMesh>();
        wp.World.Query(in desc2, (Entity e, ref Transform tf, ref TurretHead t, ref Parent p, ref NamedMesh nm) =>
        {
            if (nm == NamedMesh.TurretElectric)
                return;
            
            // Turret heads swing ±0.5 radian around π, between about 2.64 and 3.64, with a period
            // of π seconds. Electric turret heads are skipped and keep their own rotation.
            var spinAmount = MathF.Sin((float)gameTime.TotalGameTime.TotalSeconds * 2f) * 0.5f;
            spinAmount += MathF.PI;
            tf.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, spinAmount);
        });
        
        // Make crabs turn around and look at player
        var desc3 = new QueryDescription().WithAll<Transform, Enemy>();
        wp.World.Query(in desc3, (Entity e, ref Transform tf, ref Enemy enemy) =>
        {
            // Every enemy gets the same rotation, 1.5π ± 0.75 radian, swaying with a 2π-second
            // period, so all of them face roughly the same way. Any rotation set elsewhere is
            // overwritten here each frame.
            var spinAmount = MathF.Sin((float)gameTime.TotalGameTime.TotalSeconds * 1f) * 0.75f;
            spinAmount += MathF.PI * 1.5f;
            tf.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, spinAmount);
        });
        
        // Flashing for Giorgio
        var desc4 = new QueryDescription().WithAll<Parent, MeshColor>();
        wp.World.Query(in desc4, (Entity e, ref Parent pa, ref MeshColor mc) =>
        {
            try
            {
                // Only child entities whose parent is set and carries LaBombaDiGiorgio flash.
                if (pa.ParentEntity != Entity.Null && pa.ParentEntity.Has<LaBombaDiGiorgio>())
                {
                    int flashDuration = 500; // milliseconds to go from 0 to 1, and then 1 to 0
                    // The cycle is 1000 ms: emissive intensity rises from 0.25 to 2 over the first
                    // 500 ms and falls back over the next 500. Example: at 1250 ms total, 250 ms
                    // into the cycle, the normalized time of 0.5 gives 1.125. At 1750 ms, 750 ms
                    // in, the normalized time is 1.5; the second branch uses 0.5 and also gives
                    // 1.125.
                    int timeInCurrentCycle = ((int)gameTime.TotalGameTime.TotalMilliseconds) % (flashDuration * 2);
                    float normalizedTime = ((float)timeInCurrentCycle) / flashDuration;

                    // If we are in the first half of the cycle, lerp from 0 to 1. 
                    // If we are in the second half of the cycle, lerp from 1 to 0.
                    if (timeInCurrentCycle < flashDuration)
                    {
                        mc.EmissiveIntensity = MathHelper.Lerp(0.25f, 2f, normalizedTime);
                    }
                    else
                    {
                        mc.EmissiveIntensity = MathHelper.Lerp(2f, 0.25f, normalizedTime - 1); // Subtract 1 to bring it to [0,1] range in the second half of the cycle
                    }
                }
            }
            catch (Exception ex)
            {
            }
        });
    }

    /// <summary>
    /// All four inventory flags are false, so no inventory is shown or enabled during the
    /// cinematic.
    /// </summary>
    public Boolean ShowFightInventory
    {
        get { return false; }
    }
    public Boolean ShowBuildInventory
    {
        get { return false; }
    }
    public Boolean BuildInventoryEnabled
    {
        get { return false; }
    }
    public Boolean FightInventoryEnabled
    {
        get { return false; }
    }
    /// <summary>
    /// Always true, while Done stays false.
    /// </summary>
    public bool ActiveBattle => true;
}
