/*
 * Removes Dead markers each frame. Any entity whose Health is still alive, or that is a Prop,
 * loses Dead, and then children whose parent exists and is not Dead lose it too.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace BrivaRix.Systems;

public class Necromancer : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;

    public Necromancer(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gameTime)
    {
        var world = wp.World;

        world.Query(new QueryDescription().WithAll<Health, Dead>(),
            (Entity entity, ref Health health, ref Dead dead) =>
            {
                // Undead if prop or health isn't zero
                if (health.Alive() || entity.Has<Prop>())
                {
                    cmd.Remove<Dead>(entity);
                }
            });

        // Playback first so the parent checks below see these revived entities.
        cmd.Playback(world);

        bool mod = true;
        // Repeats until a pass revives nobody, so revival walks down parent chains one level per
        // pass. With a revived grandparent, the parent revives in pass one, the child in pass two,
        // and pass three ends the loop.
        while (mod)
        {
            mod = false;

            world.Query(new QueryDescription().WithAll<Parent, Dead>(),
            (Entity e, ref Parent p) =>
            {
                // Check that the parent is valid and is not dead
                if ((p.ParentEntity != Entity.Null) && p.ParentEntity.IsAlive() && !p.ParentEntity.Has<Dead>())
                {
                    cmd.Remove<Dead>(e);
                    mod = true;
                }
            });

            cmd.Playback(world);
        }
    }

}
