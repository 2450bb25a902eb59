// Stand-in for the Arch ECS: records structural changes and applies them to a world in order on Playback.
using Arch.Core;

namespace Arch.Buffer;

public class CommandBuffer
{
    private readonly List<Action<World>> _commands;

    public CommandBuffer(int initialCapacity = 128)
    {
        _commands = new List<Action<World>>(initialCapacity);
    }

    public void Add<T>(Entity e, in T value = default)
    {
        var v = value;
        _commands.Add(w => { if (w.IsAlive(e)) w.Add(e, v); });
    }

    public void Set<T>(Entity e, in T value) => Add(e, value);
    public void Remove<T>(Entity e) => _commands.Add(w => w.Remove<T>(e));

    public void Destroy(in Entity e)
    {
        var x = e;
        _commands.Add(w => w.Destroy(x));
    }

    public void Playback(World world, bool dispose = true)
    {
        foreach (var command in _commands) command(world);
        if (dispose) _commands.Clear();
    }
}
