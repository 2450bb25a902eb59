using Arch.Core;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Tests;

/// <summary>Base of the tests that change the shared game: each puts it back to the main menu afterwards.</summary>
public abstract class GameTest(GameFixture game) : IDisposable
{
    protected readonly GameFixture Game = game;
    protected readonly WorldProvider Wp = game.Wp;

    /// <summary>
    /// Sets both total and elapsed time, unlike LevelTest.T, which sets only elapsed.
    /// </summary>
    protected static GameTime At(double seconds, double elapsed = 0.02) => new(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(elapsed));

    protected T Registered<T>()
    {
        T found = default;
        // The last registered system of type T wins. If none matches, default is returned.
        Wp.UpdateSystems.PerformAction(s => { if (s is T t) found = t; });
        return found!;
    }

    protected List<Entity> With<T>()
    {
        var entities = new List<Entity>();
        Wp.World.Query(new QueryDescription().WithAll<T>(), e => entities.Add(e));
        return entities;
    }

    public void Dispose()
    {
        // The frame lets the switch to the main menu take effect before the next test uses the
        // game.
        Wp.StateManager.GoToMainMenu();
        Game.Frames(1);
    }
}
