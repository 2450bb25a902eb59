/*
 * Resolves projectile hits on each update in passes whose order matters. Bombs whose recorded
 * contact is a valid target are destroyed and queued as explosions. Bullets then damage a newly
 * touched target and use up piercing. Queued explosions then damage Health entities by distance.
 * Finally each contact is moved to PreviousCollision and cleared. Every explosion also spawns
 * particles, a fading point light and a 3D sound. Destruction goes through a command buffer, which
 * is played back after the bomb and bullet passes.
 */
using System;
using System.Collections.Generic;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace BrivaRix.Systems.Weapons;

public class ProjectileSystem : Updateable
{
    /// <summary>
    /// Holds this update's explosions as position, the bomb with its radius already squared, and
    /// the target type.
    /// </summary>
    private readonly List<(Vector3, Bomb, DamageTargetType)> explosions;
    private Arch.Buffer.CommandBuffer cmd;
    private WorldProvider wp;

    public ProjectileSystem(WorldProvider wp)
    {
        this.wp = wp;
        explosions = new List<(Vector3, Bomb, DamageTargetType)>();
        cmd = new Arch.Buffer.CommandBuffer(Core.BufferSize);
    }

    /// <summary>
    /// Entities with none of Player, PlayerStructure or Enemy count as neutral, and every type
    /// except MovingPlayer can hit them. EnemyAndProp, for example, never hits players or player
    /// structures. An unknown type throws.
    /// </summary>
    private bool CanDamage(Entity entity, DamageTargetType targetType)
    {
        var isPlayer = entity.Has<Player>();
        var isPlayerStructure = entity.Has<PlayerStructure>();
        var isEnemy = entity.Has<Enemy>();
        var nothing = !isPlayer && !isPlayerStructure && !isEnemy;

        return targetType switch
               {
                   DamageTargetType.Player => isPlayer || isPlayerStructure || nothing,
                   DamageTargetType.EnemyAndProp => isEnemy || nothing,
                   DamageTargetType.MovingPlayer => isPlayer,
                   DamageTargetType.All => isPlayer || isPlayerStructure || isEnemy || nothing,
                   _ => throw new ArgumentOutOfRangeException(nameof(targetType), targetType, null)
               };
    }

    public void Update(GameTime gt)
    {
        explosions.Clear();
        var projectileBombQuery = new QueryDescription().WithAll<Transform,
            Projectile,
            Bomb,
            Damage>();
        wp.World.Query(ref projectileBombQuery,
            (Entity entity,
             ref Transform tf,
             ref Projectile p,
             ref Bomb b,
             ref Damage dmg) =>
            {
                // Grenades emit exhaust on every update, whether or not they have hit anything.
                if (p.Type == ProjectileType.Granade)
                {
                    wp.Archetype.Particle.CreateExhaust(tf.Position, 4000, 10000);
                }

                var hitEntity = p.LastCollision;
                if (hitEntity == Entity.Null)
                {
                    return;
                }

                // The contact may have been destroyed since the collision pass recorded it.
                if (!hitEntity.IsAlive())
                {
                    return;
                }

                if (hitEntity.Has<Dead>() || hitEntity.Has<Projectile>())
                {
                    return;
                }

                if (!CanDamage(hitEntity, dmg.TargetType))
                {
                    return;
                }

                if (p.Type == ProjectileType.Granade)
                {
                    wp.Archetype.Particle.CreateExplosion(750,
                                                          tf.Position,
                                                          new Color(255, 0, 0),
                                                          new Color(255, 255, 0),
                                                          3,
                                                          15,
                                                          1,
                                                          5,
                                                          3000,
                                                          0.04f);
                }

                // Squared so the damage pass can compare it with squared distances. The squared
                // value is what gets queued.
                b.Radius *= b.Radius;
                var type = DamageTargetType.All;
                if (entity.Has<Damage>())
                {
                    type = entity.Get<Damage>().TargetType;
                }

                explosions.Add((tf.Position, b, type));
                // Destruction is buffered so the world is not changed while the query is running.
                // The playback below removes exploded bombs before the bullet pass.
                cmd.Destroy(in entity);
            });
        cmd.Playback(wp.World, true);

        var projectileDamageQuery = new QueryDescription().WithAll<Projectile, Damage>();
        wp.World.Query(ref projectileDamageQuery,
            (Entity e,
             ref Projectile p,
             ref Damage dmg) =>
            {
                // A contact unchanged since the last update does nothing, so a target is damaged
                // once per new contact rather than on every update.
                if (p.PreviousCollision == p.LastCollision)
                {
                    return;
                }

                if (p.LastCollision == Entity.Null)
                {
                    return;
                }

                // A contact with itself destroys the projectile outright.
                if (p.LastCollision == e)
                {
                    cmd.Destroy(in e);
                    return;
                }

                if (p.Type != ProjectileType.Bullet)
                {
                    return;
                }

                var hitEntity = p.LastCollision;
                if (!hitEntity.IsAlive())
                {
                    return;
                }

                if (hitEntity.Has<Dead>() || hitEntity.Has<Projectile>())
                {
                    return;
                }

                if (!hitEntity.Has<Health>())
                {
                    return;
                }

                if (!CanDamage(hitEntity, dmg.TargetType))
                {
                    return;
                }

                hitEntity.Get<Health>().DoDamage(p.DirectDamage);
                // Each damaged target uses one pierce. PiercingFactor 2, for example, is destroyed
                // on the second hit.
                p.PiercingFactor--;
                if (p.PiercingFactor <= 0)
                {
                    cmd.Destroy(in e);
                }
            });
        cmd.Playback(wp.World, true);

        // Entities already marked Dead take no further explosion damage.
        var explodableQuery = new QueryDescription().WithAll<Transform, Health>().WithNone<Dead>();
        wp.World.Query(ref explodableQuery,
            (Entity e,
             ref Transform t,
             ref Health h) =>
            {
                foreach (var (position, bomb, type) in explosions)
                {
                    if (!CanDamage(e, type))
                    {
                        continue;
                    }

                    var distSqr = Vector3.DistanceSquared(t.Position, position);
                    if (distSqr < bomb.Radius)
                    {
                        // Damage falls off linearly with squared distance. Damage 100 with radius
                        // 3 (stored as 9) gives 75 at distance 1.5 (distSqr 2.25). The int cast
                        // truncates, and several explosions in one update add up.
                        var dmg = bomb.Damage - (distSqr / bomb.Radius * bomb.Damage);
                        h.DoDamage((int)dmg);
                    }
                }
            });

        var resetCollisionQuery = new QueryDescription().WithAll<Projectile>();
        wp.World.Query(ref resetCollisionQuery,
                       (Entity e, ref Projectile p) =>
                       {
                           // Remembering the contact lets the bullet pass skip repeat hits, and
                           // clearing it lets the collision pass record fresh contacts.
                           p.PreviousCollision = p.LastCollision;
                           p.LastCollision = Entity.Null;
                       });

        foreach (var (position, bomb, _) in explosions)
        {
            if (!bomb.NoParticles)
            {
                // Ten particles per point of damage, unless NoParticles is set.
                wp.Archetype.Particle.CreateExplosion(bomb.Damage * 10,
                                                      position,
                                                      new Color(255, 0, 0),
                                                      new Color(255, 255, 0),
                                                      2,
                                                      10,
                                                      1,
                                                      5,
                                                      5000,
                                                      0.05f);
            }

            Console.WriteLine($"BombSystem: Explosion at {position} with damage {bomb.Damage}");

            // Spawns a light entity that fades in and out and is removed by TimeOfDeath, plus a
            // separate entity that plays a 3D sound at the blast.
            var lightTransform = new Transform();
            lightTransform.Position = position;
            var light = new PointLight
                        {
                            LightColor = new Color(255, 140, 41),
                            LightIntensity = 1f,
                            LightRadius = 10f
                        };
            var timeOfDeath = new TimeOfDeath(800);
            var fadeIn = new LightFadeIn
                         {
                             FadeInTime = 50f,
                             Radius = 10f,
                             AffectRadius = true,
                             Intensity = 0.5f,
                             AffectIntensity = true
                         };
            var fadeOut = new LightFadeOut
                          {
                              FadeOutTime = 200f,
                              Radius = 10f,
                              AffectRadius = true,
                              Intensity = 1f,
                              AffectIntensity = true
                          };
            wp.World.Create(lightTransform, light, timeOfDeath, fadeIn, fadeOut);

            var sound = new Sound
                        {
                            SoundEffect = SoundEffectEnum.NadeExplosion,
                            PlayEffect = true,
                            Is3D = true,
                            SourcePosition = position
                        };
            wp.World.Create(sound);
        }
    }
}
