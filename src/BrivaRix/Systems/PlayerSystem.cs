/*
 * Drives the player each frame from keyboard and mouse input. Update does nothing once a wave
 * level reports game over. Otherwise it refreshes the player's maximum health from the stats and
 * moves the cursor entity to the mouse. It then steers the player's horizontal velocity toward the
 * WASD direction, turns the player toward the mouse, and handles jumping and fast falling,
 * spawning a Sound entity on each jump.
 */
using System;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.Systems;

public class PlayerSystem : Loadable, Updateable
{
    private WorldProvider wp;
    private static bool PressedF;
    private static float PressedFTime = 0f;
    private static float ThrowTimer = 0f;
    private static bool IsRelease;
    
    public PlayerSystem(WorldProvider wp)
    {
        this.wp = wp;
        IsRelease = true;
    }

    /// <summary>
    /// Moves value toward target by at most maxDeviation without overshooting; e.g. value 11.5,
    /// target 12, step 1 gives 12, not 12.5.
    /// </summary>
    private void AdjustVelocity(float target, ref float value, float maxDeviation)
    {
        if (value < target)
            value = MathF.Min(target, value + maxDeviation);
        else
            value = MathF.Max(target, value - maxDeviation);
    }

    /// <summary>
    /// Called from every Update, so a stats change shows up as the new maximum on the next frame;
    /// current health is not touched.
    /// </summary>
    public void UpdateStats()
    {
        var desc2 = new QueryDescription().WithAll<Player, Health>();
            wp.World.Query(in desc2, (Entity e, ref Player player, ref Health health) =>
            {
                health.Max = wp.StateManager.State.Stats.PlayerSettings.Health;
            });
    }

    public void Update(GameTime gameTime)
    {
        // The as cast gives null for any other level type, so only a wave level can freeze the
        // player.
        WaveLevel level = wp.Level as WaveLevel;
        //cant move after gameover 
        if (level != null && level.State == LevelState.GameOver)
        {
            return;
        }
        var dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

        Vector2 input = GetInput();

        Vector2 worldPos = wp.Camera.GetMouseWorldPosition();
        GridPosition rounded = wp.Camera.GetMouseWorldGridPosition();
        Vector2 roundedWorldPos = rounded.ToVector2();
        KeyboardState keyboard = wp.InputManager.GetViewportKeyboardState();
        
        UpdateStats();

        var playerPosition = new Vector3(0, 0, 0);
        var desc = new QueryDescription().WithAll<Transform, Cursor>();
        Vector3 cursorPosition = new Vector3(0, 0, 0);
        wp.World.Query(in desc, (Entity e, ref Transform tf, ref Cursor c) =>
        {
            // follows the mouse position, snapped to the grid outside of battle
            if (wp.ActiveBattle)
            {
                tf.Position = new Vector3 { X = worldPos.X, Y = 0.12f, Z = worldPos.Y };
                cursorPosition = tf.Position;
            }
            else
            {
                // Outside battle the cursor eases toward the grid cell; at 60 fps 10*dt is about
                // 0.17, so each frame covers about a sixth of the remaining distance.
                tf.Position = Vector3.Lerp(tf.Position, new Vector3 { X = roundedWorldPos.X, Y = 0.05f, Z = roundedWorldPos.Y }, 10f * dt);
            }
        });

        desc = new QueryDescription().WithAll<Transform, Player, Inertia>();
        wp.World.Query(in desc, (Entity me, ref Transform tf, ref Player p, ref Inertia i) =>
        {
            // 60 units per second squared: at 60 fps speed changes by 1 per frame, so top speed 12
            // is reached from rest in about 0.2 seconds.
            float maxDeviation = 60f * dt;
            float target = 12f;

            if (tf.Position.Y < 0) {
                tf.Position.Y = 0;
                i.Velocity.Y = 0;
            }
            // Airborne steering gets 30 percent of ground acceleration.
            if (tf.Position.Y > 0.01f) {
                maxDeviation *= 0.3f;
            }
            AdjustVelocity(target * input.X, ref i.Velocity.X, maxDeviation);
            AdjustVelocity(target * input.Y, ref i.Velocity.Z, maxDeviation);
            // Yaw from the player-minus-mouse offset on the ground plane; the mouse's world Y maps
            // to Z, as for the cursor.
            tf.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathF.Atan2(tf.Position.X - worldPos.X, tf.Position.Z - worldPos.Y));
            playerPosition = tf.Position;
            // Uses the same 0.01 ground threshold as air control, so holding Space jumps again on
            // each frame the player is back on the ground.
            if (playerPosition.Y <= 0.01f && keyboard.IsKeyDown(Keys.Space))
            {
                i.Velocity.Y = 6f;
                wp.World.Create(new Sound()
                {
                    SoundEffect = SoundEffectEnum.Jump,
                    PlayEffect = true,
                    Is3D = true,
                    SourcePosition = new Vector3(playerPosition.X, playerPosition.Y, playerPosition.Z),
                });
            }

            // Holding Shift in the air forces a downward speed of at least 10 but keeps any faster
            // fall.
            if (playerPosition.Y > 0.1f && keyboard.IsKeyDown(Keys.LeftShift))
            {
                i.Velocity.Y = MathF.Min(-10f, i.Velocity.Y);
            }

            // Debug mode pins the player to the camera's ground point every frame, overriding the
            // movement above.
            if (wp.Config.GetValue<bool>("Debug:FPS"))
            {
                
                tf.Position = wp.Camera.Position;
                tf.Position.Y = 0;
                Console.WriteLine($"Player Position: {tf.Position}");
                Console.WriteLine($"Camera Position: {wp.Camera.Position}");
            }
        });
    }

    private Vector2 GetInput()
    {
        Vector2 result = Vector2.Zero;
        KeyboardState state = wp.InputManager.GetViewportKeyboardState();
        
        if (state.IsKeyDown(Keys.W)) result -= Vector2.UnitY;
        if (state.IsKeyDown(Keys.S)) result += Vector2.UnitY;
        if (state.IsKeyDown(Keys.A)) result -= Vector2.UnitX;
        if (state.IsKeyDown(Keys.D)) result += Vector2.UnitX;

        // Diagonals are normalized, so W+D gives about (0.707, -0.707) instead of (1, -1) and
        // moves no faster than a single key.
        if (result.LengthSquared() > 1f)
            result.Normalize();

        return result;
    }
}
