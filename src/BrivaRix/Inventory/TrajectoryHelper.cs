/*
 * Draws the aiming aid for thrown items while the button is held. It shows a dotted ballistic arc
 * from the player toward the cursor, clamped to 20 units and pulsing in size and color, plus a
 * floating countdown of the remaining cooldown. Each call destroys every entity tagged Trajectory
 * before spawning new ones, each also tagged Trajectory. Calling it every frame therefore redraws
 * the aid rather than piling it up.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using BrivaRix.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;

namespace BrivaRix.Inventory;

public static class TrajectoryHelper
{
    public static void DisplayTrajectory(GameTime gameTime, WorldProvider wp, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince, float cooldownRemaining)
    {
        // Visualize trajectory only if has been pressed for longer than some time
        float totalTime = (float)gameTime.TotalGameTime.TotalSeconds - pressedSince;
        // Holds of 0.15 s or less draw nothing and return before clearing old dots; for example,
        // pressed at 10.0 s with the time now 10.1 s gives 0.1.
        if (totalTime <= 0.15f)
            return;

        var mouseGrid = wp.Camera.GetMouseWorldGridPosition();
        var mousePosition = mouseGrid.ToVector2();

        var maxDistance = 20f;
        var tooFarAway = false;
        // The 0.01 margin also flags points just short of 20; a cursor 30 units away is moved to
        // 20 units along the same direction.
        if (Vector3.Distance(cursorPosition, playerPosition) + 0.01f > maxDistance)
        {
            tooFarAway = true;
            // If the cursor position is too far away from the player, bring it closer towards the player
            cursorPosition = playerPosition + maxDistance * (cursorPosition - playerPosition).Normalized();
        }

        var start = new Vector3(0, 0, 0);
        // The throw is solved from a height of 1.5, the same height the arc is later drawn from.
        playerPosition.Y = 1.5f;
        var (requiredAngle, velocity) = Helper.GetRequiredThrowAngleAndVelocity(playerPosition, cursorPosition);

        var t = 0f;
        var timeStep = 0.1f;
        // The arc lengthens with the hold: held 1 s, it simulates 4 s of flight, and from 2.5 s on
        // it stays at 10.
        var max = Math.Min(10f, totalTime * 4);
        var texmod = totalTime % max;
        var badcolormax = 0.8f;
        double cm = gameTime.TotalGameTime.TotalSeconds % badcolormax;
        float mod = (float)cm;
        // Folds the 0.8 s sawtooth into a triangle wave between 0 and 0.4; for example, at 100.5 s
        // cm is 0.5, so mod is 0.3.
        if (cm > badcolormax / 2)
        {
            mod = (float)(badcolormax - cm);
        }
        // Dots pulse between 0.15 and 0.25 in size, and the color moves at most 40 percent toward
        // white.
        float scale = (0.15f + (0.25f * mod));

        // Debug on for FPS mode -- make the blocks smaller
        bool fpsMode = wp.Config.GetValue<bool>("Debug:FPS");
        Console.WriteLine("FPS mode in trajectory helper: " + fpsMode);
        if (fpsMode)
        {
            // Smaller dots and half the time step give twice as many dots per arc.
            scale = scale * 0.3f;
            timeStep = timeStep * 0.5f;
            Console.WriteLine("FPS mode with scale " + scale + " and time step " + timeStep);
        }


        Color darkColor = tooFarAway ? Color.Crimson : Color.LightBlue;

        // A running cooldown overrides the too-far color.
        if (cooldownRemaining > 0f)
        {
            darkColor = Color.OrangeRed;
        }

        Color lightColor = Color.White;

        Color color = Color.Lerp(darkColor, lightColor, mod);

        // Remove previously-drawn trajectory

        var query = new QueryDescription().WithAll<Trajectory>();
        // Clears the previous call's arc and countdown so only the current ones remain.
        wp.World.Query(query, (Entity entity, ref Trajectory t) =>
        {
            wp.World.Destroy(entity);
        });


        var spawnPosition = playerPosition;

        spawnPosition.Y = 1.5f;

        if (cooldownRemaining > 0f)
        {
            // The countdown is truncated to two decimals: 1.5 draws One, a small cube as the
            // point, Five, then Zero, and the loop ends once right reaches num. Values below 1 get
            // a leading Zero before the point.
            int num = 2; // Number of changes to the right
            Vector3 pos = spawnPosition + new Vector3(0, 4f, 0);
            bool hadZero = false;
            int right = 0;
            bool didNum = false;
            
            while (true)
            {

                // Each pass with less than one left shifts the next decimal digit into the integer
                // part.
                if (cooldownRemaining < 1f)
                {
                    if (right < num)
                    {
                        right += 1;
                        if (!hadZero) {
                            if (!didNum) {
                            wp.World.Create(NamedMesh.Zero, new Transform { Position = pos, Scale = Vector3.One * 0.5f }, new MeshColor(Color.White), default(Transparent), default(DoNotCastShadow), new TimeOfDeath(20), default(TimeAlive), default(Trajectory));
                            pos.X += 0.5f;
                            }
                            wp.World.Create(NamedMesh.UntexturedCube, new Transform { Position = pos, Scale = Vector3.One * 0.1f }, new MeshColor(Color.White), default(Transparent), default(DoNotCastShadow), new TimeOfDeath(20), default(TimeAlive), default(Trajectory));
                            hadZero = true;
                            pos.X += 0.25f;
                        }
                    }
                    else
                    {
                        break;
                    }


                    cooldownRemaining *= 10f;
                }
                int integer = (int)cooldownRemaining;
                cooldownRemaining -= integer;
                didNum = true;
                var number = NamedMesh.Zero;

                switch (integer % 10)
                {
                    case 1: number = NamedMesh.One;
                        break;
                    case 2: number = NamedMesh.Two;
                        break;
                    case 3: number = NamedMesh.Three;
                        break;
                    case 4: number = NamedMesh.Four;
                        break;
                    case 5: number = NamedMesh.Five;
                        break;
                    case 6: number = NamedMesh.Six;
                        break;
                    case 7: number = NamedMesh.Seven;
                        break;
                    case 8: number = NamedMesh.Eight;
                        break;
                    case 9: number = NamedMesh.Nine;
                        break;
                    case 0: number = NamedMesh.Zero;
                        break;
                    default:
                        number = NamedMesh.UntexturedCube; break;
                }
                // Digits start 4 units above the launch point and step 0.5 to the right.
                wp.World.Create(number, new Transform { Position = pos, Scale = Vector3.One * 0.5f}, new MeshColor(Color.White), default(Transparent), default(DoNotCastShadow), new TimeOfDeath(20), default(TimeAlive), default(Trajectory));

                pos.X += 0.5f;
            }
        }



        // Draw new trajectory
        var dotPositions = new Vector3(0, 0, 0);

        while (t < max)
        {

            Vector3 position = Helper.GetPositionAtTime(spawnPosition, velocity, requiredAngle, t);

            // Sampling stops once the arc drops below -0.5 or t reaches max; with max 4 and a 0.1
            // step, that is about 40 dots.
            if (position.Y < -0.5)
            {
                break;
            }

            wp.World.Create(
                NamedMesh.UntexturedCube,
                new Transform { Position = position, Scale = Vector3.One * scale },
                new MeshColor(color),
                new Transparent(),
                new DoNotCastShadow(),
                new TimeOfDeath(20),
                new TimeAlive(),
                new Trajectory()
            );

            t += timeStep;

        }

    }
}
