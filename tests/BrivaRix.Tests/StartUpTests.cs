/*
 * Checks the first start the fixture performed: the game's console output in the expected order,
 * the settings file copied from the defaults, the window title and the main menu background level.
 * It also checks that dotnet run uses the game's output folder as its working directory, the same
 * folder the fixture copies its content and defaults from.
 */
using System.Diagnostics;
using BrivaRix.Systems;
using Xunit;

namespace BrivaRix.Tests;

[Collection("Game")]
public class StartUpTests(GameFixture game)
{
    [Fact]
    public void FirstStartCopiesTheSettingsLoadsTheContentAndShowsTheMainMenu()
    {
        string output = game.Output.ToString();
        string[] inOrder =
        [
            "appsettings.json not found. Copying appsettings.Defaults.json to appsettings.json",
            "Configuration:",
            "[WorldProvider] Loading mesh: ",
            "[MeshManager] Meshes loaded.",
            "[AnimationManager] Animations loaded.",
            "[SoundSystem] Sound effects loaded.",
            "Loading Main Menu Background",
            "Finished loading level 1",
        ];
        // Each line is searched from the position of the previous match, so a missing line or one
        // out of order gives -1 and fails.
        int at = 0;
        foreach (string line in inOrder)
        {
            at = output.IndexOf(line, at, StringComparison.Ordinal);
            Assert.True(at >= 0, $"missing or out of order: {line}");
        }
        Assert.True(File.Exists(Path.Combine(game.Folder, "appsettings.json")));
        Assert.Equal("Hold at Bay 2", game.Game.Window.Title);
        Assert.Equal(UIState.Menu, game.Wp.StateManager.State.UIState);
        Assert.IsType<MainMenuBackgroundLevel>(game.Wp.Level);
        // The main menu background map is 150 tiles wide.
        Assert.Equal(150, game.Wp.StateManager.State.MapDimensions.Width);
    }

    [Fact]
    public void DotnetRunStartsTheGameInItsOutputFolder()
    {
        // The project file sits three folders above the output folder,
        // bin/configuration/framework, and the configuration name is the output folder's parent.
        string project = Path.GetFullPath(Path.Combine(game.GameOutput, "../../../BrivaRix.csproj"));
        string configuration = Path.GetFileName(Path.GetDirectoryName(game.GameOutput))!;
        // dotnet msbuild -getProperty prints the RunWorkingDirectory value on standard output,
        // which is read in full before waiting for exit.
        var msbuild = Process.Start(new ProcessStartInfo("dotnet", ["msbuild", project, "-getProperty:RunWorkingDirectory", $"-p:Configuration={configuration}"])
        {
            RedirectStandardOutput = true,
        })!;
        string folder = msbuild.StandardOutput.ReadToEnd().Trim();
        msbuild.WaitForExit();
        // Trailing separators are trimmed so the paths compare equal.
        Assert.Equal(game.GameOutput, Path.TrimEndingDirectorySeparator(folder));
    }
}
