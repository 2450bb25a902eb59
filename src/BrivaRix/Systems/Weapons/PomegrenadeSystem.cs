/*
 * During the query, every pomegrenade at or below ground is pinned to height 0 and stopped. One
 * that has no Bomb yet gets one through the CommandBuffer, and its position and target type are
 * queued. After playback, each queued position spawns SeedCount seeds. Each seed is a small bomb
 * thrown outward and upward that sticks where it lands and carries the grenade's target type.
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

namespace BrivaRix.Systems.Weapons;

/// <summary>
/// A landed pomegrenade bursts: it explodes itself and scatters seeds that explode where they land.
/// Both explosions go through the BombSystem, carrying the pomegrenade's damage target type.
/// </summary>
public class PomegrenadeSystem : Updateable
{
    private const int SeedCount = 6;

    private WorldProvider wp;
    private CommandBuffer cmd;
    private List<(Vector3, DamageTargetType)> landed = new();

    public PomegrenadeSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gt)
    {
        landed.Clear();
        var query = new QueryDescription().WithAll<PomeGrenade, Transform, Inertia, TimeAlive>();
        wp.World.Query(in query, (Entity entity, ref PomeGrenade pg, ref Transform tf, ref Inertia i, ref TimeAlive ta) =>
        {
            if (tf.Position.Y > 0)
                return;

            // Tf and i are refs, so this pinning writes back, and it repeats every frame while the
            // grenade lies on the ground.
            tf.Position.Y = 0;
            i.Velocity = Vector3.Zero;
            // The Bomb added by the buffer is present in the next frame's query, so each grenade
            // bursts only once.
            if (entity.Has<Bomb>())
                return;

            // A grenade without Damage passes on DamageTargetType.All.
            var targetType = entity.Has<Damage>() ? entity.Get<Damage>().TargetType : DamageTargetType.All;
            // TimeOfExplosion is 300 more than the grenade's current TimeAlive: landing at 1200 ms
            // gives 1500.
            cmd.Add(entity, new Bomb { Damage = 10, Radius = 4, TimeOfExplosion = ta.Millis + 300 });
            landed.Add((tf.Position, targetType));
        });
        cmd.Playback(wp.World);

        foreach (var (position, targetType) in landed)
        {
            for (int s = 0; s < SeedCount; s++)
            {
                // Seed s gets an angle between s and s+0.5 sixths of a turn. For example, seed 2
                // falls between 120 and 150 degrees, so the seeds ring the grenade with a little
                // randomness.
                var angle = MathHelper.TwoPi * (s + (float)wp.Random.NextDouble() * 0.5f) / SeedCount;
                // Horizontal speed is 2 to 4, plus an upward speed of 5.
                var velocity = new Vector3(MathF.Cos(angle), 0, MathF.Sin(angle)) * (2f + (float)wp.Random.NextDouble() * 2f) + Vector3.Up * 5f;
                wp.World.Create(
                    NamedMesh.Pomegrenade,
                    new Transform { Position = position + Vector3.Up * 0.2f, Scale = Vector3.One * 0.1f },
                    new MeshColor(Color.DarkRed),
                    new Gravity(),
                    new Forces(),
                    new Inertia { Velocity = velocity },
                    new Bouncy { StickOnLanding = true },
                    new Damage { TargetType = targetType },
                    new Bomb { Damage = 6, Radius = 3, TimeOfExplosion = 900 + wp.Random.Next(300), NoSound = true }
                );
            }
        }
    }
}
