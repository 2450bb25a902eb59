/*
 * Process entry point that creates the game and runs it until it returns. Any exception is printed
 * to the console, and the process then waits for a key press before exiting with code 1, so the
 * error stays readable. The using declaration disposes the game when Main leaves the try block.
 */
namespace BrivaRix;

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using BrivaRix.Components;
using Microsoft.Extensions.Configuration;
using System.Text.Json.Serialization;
using GeonBit.UI;
using Microsoft.Xna.Framework.Graphics;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework.Input;
using BrivaRix.Components.Rendering;
using BrivaRix.Scripts;
using BrivaRix.Systems;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using System.Numerics;
using System.Runtime.InteropServices;

public static class Program
{
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr AllocConsole();
    [STAThread]
    static void Main()
    {

        try
        {
            Console.WriteLine("Starting BrivaRix");
            using var game = new BrivaRixGame();
            game.Run();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Console.WriteLine("Press any key to exit.");
            // Passing true keeps the pressed key from being echoed.
            Console.ReadKey(true); 
            Environment.Exit(1);
        }
    }
}
