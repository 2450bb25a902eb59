using System.Reflection;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Xunit;

namespace BrivaRix.Tests;

/// <summary>
/// One running game for the whole test run (MonoGame allows one window per process). It starts from the
/// test's output folder, given what the game's build puts in its own output (defaults file and Content),
/// as a user's first start does, and records what the game prints.
/// </summary>
public sealed class GameFixture : IDisposable
{
    public readonly BrivaRixGame Game;
    public readonly WorldProvider Wp;
    public readonly StringWriter Output = new();
    public readonly string Folder;
    public readonly string GameOutput;

    public GameFixture()
    {
        // The last two segments of the output folder, configuration and target framework. It
        // splits on '/' only.
        string[] configuration = AppContext.BaseDirectory.TrimEnd('/').Split('/')[^2..];
        // Five levels up from tests/BrivaRix.Tests/bin/<configuration>/<framework> is the folder
        // that holds src.
        GameOutput = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/bin", configuration[0], configuration[1]));
        Folder = AppContext.BaseDirectory;
        CopyFolder(Path.Combine(GameOutput, "Content"), Path.Combine(Folder, "Content"));
        File.Copy(Path.Combine(GameOutput, "appsettings.Defaults.json"), Path.Combine(Folder, "appsettings.Defaults.json"), true);
        // Without appsettings.json only the defaults apply, as on a first start.
        File.Delete(Path.Combine(Folder, "appsettings.json"));
        // The game finds Content and its settings relative to the current directory.
        Directory.SetCurrentDirectory(Folder);

        // Redirected before the game is created so that its startup output is recorded too.
        Console.SetOut(Output);
        Game = new BrivaRixGame();
        // The WorldProvider is a private field of the game.
        Wp = (WorldProvider)typeof(BrivaRixGame).GetField("worldProvider", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Game)!;
        Frames(3);
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Game.RunOneFrame();
    }

    static void CopyFolder(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, true);
        }
    }

    public void Dispose()
    {
        Game.Dispose();
    }
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture> { }
