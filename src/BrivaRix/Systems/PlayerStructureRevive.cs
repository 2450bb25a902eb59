/*
 * Between battles, and never after game over, heals player structures, players and props by 1 each
 * frame and spawns a rising green marker for each heal DoHeal reports. It then clears
 * OutstandingDamage on every Health entity.
 */
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using System;

namespace BrivaRix.Systems;


public class PlayerStructureRevive : Updateable
{
    private WorldProvider wp;

    public PlayerStructureRevive(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gameTime)
    {
        if (wp.ActiveBattle)
        {
            return;
        }

        // no healing once the game is over
        if (wp!.Level is WaveLevel level && (level.State == LevelState.GameOver))
        {
            return;
        }

        var world = wp.World;

        world.Query(new QueryDescription().WithAll<Health, PlayerStructure, Transform>(),
            (Entity entity, ref Health health, ref PlayerStructure ps, ref Transform t) =>
            {
                // The returned count sets how many heal markers spawn at this entity.
                var pendingHeals = health.DoHeal(1);
                for (int i = 0; i < pendingHeals; i++)
                {
                    SpawnHealEffect(t.Position);
                }
            });

        world.Query(new QueryDescription().WithAll<Health, Player, Transform>(),
            (Entity entity, ref Health health, ref Player p, ref Transform t) =>
            {
                var pendingHeals = health.DoHeal(1);
                for (int i = 0; i < pendingHeals; i++)
                {
                    SpawnHealEffect(t.Position);
                }
            });

        world.Query(new QueryDescription().WithAll<Health, Prop>(),
            (Entity entity, ref Health health, ref Prop p) =>
            {
                // Props heal without spawning markers.
                health.DoHeal(1);
            });

        world.Query(new QueryDescription().WithAll<Health>(),
            (Entity entity, ref Health health) =>
            {
                // Runs after the heals and covers every entity with Health, not only those healed
                // above.
                health.OutstandingDamage = 0;
            });
    }

    public void SpawnHealEffect(Vector3 pos)
    {
        // Random spawn jitter
        pos.X += (float)(wp.Random.NextDouble() - 0.5);
        // Each axis gets jitter in [-0.5, 0.5); Y is also raised by 1, so markers start between
        // 0.5 and 1.5 above the position.
        pos.Y += (float)(wp.Random.NextDouble() - 0.5) + 1;
        pos.Z += (float)(wp.Random.NextDouble() - 0.5);

        // Drift speed
        var speed = new Vector3(0, 1, 0) * 2f;
        wp.World.Create(
            NamedMesh.Heal,
            new MeshColor{ EmissiveColor = Color.Green, EmissiveIntensity = 2f },
            new Transform(){ Position = pos },
            new Inertia() { Velocity = speed },
            new TimeOfDeath() { DeadAt = 2000 } // short lifetime
        );
    }
}
