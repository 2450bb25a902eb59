/*
 * Steps frame-based mesh animations and writes the current frame's mesh into each animated entity.
 * LoadContent must run first, because it fills the frame list of every animation from its path
 * prefix. Each Update ticks frames on a timer kept per animation and removes finished one-shot
 * animations. It then gives animated entities a MeshId if they lack one and sets its Id from the
 * current frame. Structural changes go through one shared command buffer, which is played back
 * after each query.
 */
using Arch.Buffer;

namespace BrivaRix.Systems;

public class AnimationManager : Loadable, Updateable
{
    private readonly WorldProvider wp;
    private CommandBuffer cmd;

    /// <summary>
    /// Every NamedAnimation value needs an entry here and in the two dictionaries below, because
    /// LoadContent and TickAnimations index all three by each enum value and a missing key throws.
    /// </summary>
    private readonly Dictionary<Components.Rendering.NamedAnimation, string> _animationPathPrefixes = new Dictionary<Components.Rendering.NamedAnimation, string>
    {
        { Components.Rendering.NamedAnimation.AttackerWalking, "Models/Enemies/BasicAttacker/animations/walking/basicattacker_walking_" },
        { Components.Rendering.NamedAnimation.FlameTurret, "Models/Turret/animated/turret_flame_" }
    };

    private readonly Dictionary<Components.Rendering.NamedAnimation, float> _speedMultipliers = new ()
    {
        { Components.Rendering.NamedAnimation.AttackerWalking, 0.2f },
        { Components.Rendering.NamedAnimation.FlameTurret, 0.2f }
    };

    private readonly Dictionary<Components.Rendering.NamedAnimation, DateTime> _lastAnimationTicks = new ()
    {
        { Components.Rendering.NamedAnimation.AttackerWalking, DateTime.MinValue },
        { Components.Rendering.NamedAnimation.FlameTurret, DateTime.MinValue }
    };

    private readonly Dictionary<Components.Rendering.NamedAnimation, List<Components.Rendering.MeshId>> _animationFrames = new ();
    /// <summary>
    /// This is the base time between frames, scaled per animation: 1000 ms × 0.2 gives one frame
    /// every 200 ms.
    /// </summary>
    private readonly TimeSpan _animationTickInterval = TimeSpan.FromMilliseconds(1000);

    public AnimationManager(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new(Core.BufferSize);
    }

    public void LoadContent(Microsoft.Xna.Framework.Content.ContentManager Content)
    {
        foreach (var namedAnimation in Enum.GetValues<Components.Rendering.NamedAnimation>())
        {
            // Frames are used in the order of the returned list. An empty list aborts loading,
            // since frame stepping divides by the frame count and indexes into the list.
            var frames = MeshManager.GetMeshesInFolder(wp, _animationPathPrefixes[namedAnimation]);
            _animationFrames[namedAnimation] = frames;

            if (frames.Count == 0)
                throw new Exception($"No animation frames found for {namedAnimation}. Path prefix: {_animationPathPrefixes[namedAnimation]}");
        }

        Console.WriteLine($"[{GetType().Name}] Animations loaded.");
        foreach (var namedAnimation in _animationFrames.Keys)
        {
            Console.WriteLine($"[{GetType().Name}] namedAnimation: {namedAnimation} - {_animationFrames[namedAnimation].Count} frames.");
        }
    }

    private void TickAnimations(Microsoft.Xna.Framework.GameTime gt)
    {
        // see what animations we want to tick now
        var animateNow = new Dictionary<Components.Rendering.NamedAnimation, bool>();
        foreach (var namedAnimation in Enum.GetValues<Components.Rendering.NamedAnimation>())
        {
            // The interval is measured with wall-clock DateTime.Now, not with the GameTime
            // argument. The decision is made once per animation up front, so all entities sharing
            // an animation advance together.
            if (DateTime.Now - _lastAnimationTicks[namedAnimation] >= _animationTickInterval * _speedMultipliers[namedAnimation])
            {
                animateNow[namedAnimation] = true;
                _lastAnimationTicks[namedAnimation] = DateTime.Now;
            }
            else
                animateNow[namedAnimation] = false;
        }

        // then, we iterate over all animation components 
        var qd = new Arch.Core.QueryDescription().WithAll<Components.Rendering.AnimationComponent>();
        // Looping animations wrap: with 8 frames, frame 7 becomes 0. One-shot animations stop at
        // the frame count, so frame 7 becomes 8, which IsAnimationFinished reports on the next
        // update, and the component is then removed.
        wp.World.Query(qd, (Arch.Core.Entity me, ref Components.Rendering.AnimationComponent anim) =>
        {
            // first, check whether the animation is finished and remove it if so
            if (IsAnimationFinished(anim))
            {
                // Removal is queued rather than done in place because the query is still
                // iterating; it takes effect at the playback below.
                cmd.Remove<Components.Rendering.AnimationComponent>(me);
                return;
            }

            // if the animation is not finished, check whether we want to animate now
            if (!animateNow[anim.CurrentAnimation])
            {
                return;
            }

            // if we want to animate now, tick the animation :)
            anim.CurrentAnimationFrame =
                anim.Loop
                ? (anim.CurrentAnimationFrame + 1) % _animationFrames[anim.CurrentAnimation].Count
                : Math.Min(_animationFrames[anim.CurrentAnimation].Count, (anim.CurrentAnimationFrame + 1)); // no modulo to prevent looping
        });
        cmd.Playback(wp.World);
    }

    /// <summary>
    /// A one-shot animation counts as finished once its frame index has reached the frame count;
    /// looping animations never finish.
    /// </summary>
    private bool IsAnimationFinished(Components.Rendering.AnimationComponent animation) => !animation.Loop && !(animation.CurrentAnimationFrame < _animationFrames[animation.CurrentAnimation].Count);

    private Components.Rendering.MeshId GetFrameModel(Components.Rendering.AnimationComponent ac)
    {
        // The modulo keeps the index within the frame list.
        return _animationFrames[ac.CurrentAnimation][
            ac.CurrentAnimationFrame % _animationFrames[ac.CurrentAnimation].Count];
    }

    public void Update(Microsoft.Xna.Framework.GameTime gameTime)
    {
        TickAnimations(gameTime); // first, tick the animations

        wp.World.Query(new Arch.Core.QueryDescription().WithAll<Components.Rendering.AnimationComponent>().WithNone<Components.Rendering.MeshId>(),
            (Arch.Core.Entity e, ref Components.Rendering.AnimationComponent a) =>
        {
            // The queued MeshId is played back before the last query, so every animated entity has
            // one when its Id is set.
            cmd.Add<Components.Rendering.MeshId>(e);
        });
        
        // playback the cmd to the world
        cmd.Playback(wp.World);

        // then, process
        wp.World.Query(new Arch.Core.QueryDescription().WithAll<Components.Rendering.AnimationComponent, Components.Rendering.MeshId>(), 
            (Arch.Core.Entity e, ref Components.Rendering.AnimationComponent a, ref Components.Rendering.MeshId m) => { m.Id = GetFrameModel(a).Id; });
    }
}
