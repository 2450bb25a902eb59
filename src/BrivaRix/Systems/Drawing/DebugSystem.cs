/*
 * Draws debug text over entities with the shared SpriteBatch and font, placing each label at the
 * screen projection of a world position. Entities with a PositionIndicator show their rounded
 * transform, entities with Inertia show their speed, and enemies show their type. The labels are
 * raised by different heights so they do not overlap. The text color is read from the
 * "Debug:TextColor" configuration value on every draw.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Info;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BrivaRix.Components.Physics;
using Microsoft.Extensions.Configuration;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Enemies;

namespace BrivaRix.Systems.Drawing;

public class DebugSystem : Drawable
{
    WorldProvider wp;

    public DebugSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    /// <summary>
    /// Reads the first six characters as hex pairs for red, green and blue, e.g. "FF8000" gives
    /// (255, 128, 0). A prefix such as '#' or fewer than six characters makes Convert throw, and
    /// any characters after the sixth are ignored.
    /// </summary>
    Color ParseColor(string s)
    {
        int red = System.Convert.ToInt32(s[..2], 16);
        int green = System.Convert.ToInt32(s.Substring(2, 2), 16);
        int blue = System.Convert.ToInt32(s.Substring(4, 2), 16);

        return new Color(red, green, blue);
    }

    public void Draw(GameTime gt)
    {
        gt.GetDeltaTime();

        var sb = wp.SpriteBatch;
        var cam = wp.Camera;
        var world = wp.World;
        // If the key is missing, GetValue returns null, which ParseColor cannot index.
        var color = ParseColor(wp.Config.GetValue<string>("Debug:TextColor"));

        // Draw Position Indicators
        var queryDescription = new QueryDescription()
            .WithAll<Transform, PositionIndicator>();

        wp.World.Query(in queryDescription, (Entity entity, ref Transform t, ref PositionIndicator i) =>
        {
            // Each value is rounded to two decimals and placed on its own line, so the label is
            // three lines: position, the four rotation components, then scale.
            var text = $"P: ({Math.Round(t.Position.X, 2)}, {Math.Round(t.Position.Y, 2)}, {Math.Round(t.Position.Z, 2)}) {Environment.NewLine}";
            text += $"R: ({Math.Round(t.Rotation.X, 2)}, {Math.Round(t.Rotation.Y, 2)}, {Math.Round(t.Rotation.Z, 2)}, {Math.Round(t.Rotation.W, 2)}) {Environment.NewLine}";
            text += $"S: ({Math.Round(t.Scale.X, 2)}, {Math.Round(t.Scale.Y, 2)}, {Math.Round(t.Scale.Z, 2)}) {Environment.NewLine}";

            // Anchored at the entity's own position, unlike the other labels, which are offset
            // upward.
            sb.DrawString(wp.SpriteFont, text, cam.WorldToScreen(t.Position), color);
        });

        var queryDescription2 = new QueryDescription()
            .WithAll<Transform, NamedMesh>();

        wp.World.Query(in queryDescription2, (Entity entity, ref Transform t, ref NamedMesh nm) =>
        {
            // The mesh name is matched case-insensitively, so any mesh whose name contains "plane"
            // is skipped.
            if (nm.ToString().ToLower().Contains("plane")) return;
            var offset = t.Position;
            offset.Y += 0.5f;
        });

        var queryDescription3 = new QueryDescription()
            .WithAll<Transform, Health>();

        wp.World.Query(in queryDescription3, (Entity entity, ref Transform t, ref Health h) =>
        {
            var components = "";
            foreach (var comp in entity.GetAllComponents())
            {
                components += comp.GetType().Name + ", ";
            }

            var offset = t.Position;
            offset.Y += 1f;
        });
        
        // Draw RB Speed
        var queryDescription4 = new QueryDescription()
            .WithAll<Transform, Inertia>();

        wp.World.Query(in queryDescription4, (Entity entity, ref Transform t, ref Inertia i) =>
        {
            var offset = t.Position;
            offset.Y += 1;
            // Horizontal speed leaves out Y: a velocity of (3, 4, 4) gives HSpeed 5 and Speed 6.4.
            var rawHspeed = new Vector2(i.Velocity.X, i.Velocity.Z).Length();
            var rawSpeed = i.Velocity.Length();
            var hspeed = (float)Math.Round(rawHspeed, 2);
            var speed = (float)Math.Round(rawSpeed, 2);
            var text = $"Speed: {speed} HSpeed: {hspeed}";
            // Drawn one unit above the entity.
            sb.DrawString(wp.SpriteFont, text, cam.WorldToScreen(offset), color);
        });

        // Draw Enemy Type
        var queryDescription5 = new QueryDescription().WithAll<Transform, Enemy>();
        wp.World.Query(in queryDescription5, (Entity entity, ref Transform t, ref Enemy e) =>
        {
            var text = $"EnemyType: {e.Type}";
            var pos = t.Position;
            // Raised 1.75 units, above the speed label at 1 unit, so the two labels do not
            // overlap.
            pos.Y += 1.75f;
            sb.DrawString(wp.SpriteFont, text, cam.WorldToScreen(pos), color);
        });

        var queryDescriptionMovement = new QueryDescription().WithAll<Transform, RotationArrows>();
        wp.World.Query(in queryDescriptionMovement, (Entity entity, ref Transform t, ref RotationArrows i) =>
        {
        });
    }
}
