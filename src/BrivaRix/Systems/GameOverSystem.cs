/*
 * Once a wave level reaches the game-over state, tears the scene down a little each frame. Meshed
 * entities without Health, except a few simple meshes, receive random Health so they can be
 * destroyed. Base cores take overwhelming damage, and every living non-enemy with Health has a 25
 * percent chance per frame of taking 2 damage.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems;

public class GameOverSystem : Updateable
{
    private WorldProvider wp;
    private CommandBuffer _cmd;

    public GameOverSystem(WorldProvider wp)
    {
        this.wp = wp;
        _cmd = new CommandBuffer(Core.BufferSize);
    }


    
    public void Update(GameTime gameTime)
    {
        var world = wp.World;

        // on game over, give every mesh entity without health some random health so it can be destroyed
        if (wp!.Level is WaveLevel level && (level.State == LevelState.GameOver))
        {
            world.Query(new QueryDescription().WithAll<Transform, NamedMesh>().WithNone<Health>(),
                (Entity entity, ref Transform tf, ref NamedMesh nm) =>
                {
                    // skip simple meshes
                    if (nm == NamedMesh.UntexturedCube ||
                        nm == NamedMesh.One ||
                        nm == NamedMesh.Two ||
                        nm == NamedMesh.UntexturedCircle)
                    {
                        return;
                    }

                    // Next excludes the upper bound, giving 1 to 199 health.
                    _cmd.Add(entity, new Health(wp.Random.Next(1, 200)));
                });

            // Playback here lets the damage query below already include entities that gained
            // Health this frame.
            _cmd.Playback(world);
            _cmd = new(Core.BufferSize);



            // damage base cores
            wp.World.Query<Transform, BaseCore, Health>(new QueryDescription().WithAll<Transform, BaseCore, Health>().WithNone<Dead>(),
                (Entity entity, ref Transform tf, ref BaseCore bc, ref Health health) =>
                {
                    health.DoDamage(10000);
                });

            //damage monuments
            world.Query<Health>(new QueryDescription().WithAll<Health>().WithNone<Dead, Enemy>(),
                (Entity entity, ref Health health) =>
                {
                    // Next(0, 100) yields 0 to 99 and values 0 to 24 hit, so 25 in 100.
                    if (wp.Random.Next(0, 100) < 25 && health.Alive())
                    {
                        health.DoDamage(2);
                    }
                });
        }
    }
}
