/*
 * Builds and animates a self-running beach scene shown behind the main menu. Load fills a sand
 * floor, pulls in level 1 and the scenery, swaps out level 1's player for a bare one, then places
 * enemies, decorative meshes, props, burning barrels and towers directly in the ECS world held by
 * the WorldProvider. Update runs every frame afterwards to keep the scene in menu mode: it strips
 * health bars and cursors, tops up health, pins palm trees low, sways turret heads and enemies,
 * fires missiles and slime nades on timers, and pulses emissive light on children of
 * LaBombaDiGiorgio entities.
 */
using System;
using System.Linq;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using BrivaRix.Systems.Camera;
using Microsoft.Xna.Framework;
using Arch.Core;
using Arch.Core.Extensions;

namespace BrivaRix;

/// <summary>
/// A level that never finishes and offers no inventories, but reports an active battle so the
/// scene's towers, enemies and projectiles keep running.
/// </summary>
public class MainMenuBackgroundLevel : ILevel, Updateable
{
    /// <summary>
    /// Size of the sand floor filled in Load; the loop there covers every cell, 100 × 40 = 4000
    /// tiles.
    /// </summary>
    private MapDimensions Dimensions = new(100, 40);
    private WorldProvider wp;

    /// <summary>
    /// Virtual, so a subclass can report a different name while keeping the same scene.
    /// </summary>
    public virtual string Name => "Main Menu Background";

    /// <summary>
    /// Always false, so whatever polls for completion never moves on from this level.
    /// </summary>
    public bool Done => false;

    /// <summary>
    /// Stores the provider only; nothing is built until Load is called.
    /// </summary>
    public MainMenuBackgroundLevel(WorldProvider _wp) { wp = _wp; }

    public void Load()
    {
        // Clearing first means tiles from a previously loaded level never survive into this one.
        wp.FloorTiles.Clear();
        // The dimensions go into shared state before any tiles or level content are added.
        wp.StateManager.State.MapDimensions = Dimensions;

        for (int x = 0; x < Dimensions.Width; x++)
        for (int y = 0; y < Dimensions.Height; y++)
        {
            // Every cell gets Sand; no cell of the grid is left empty.
            wp.FloorTiles.Add(new GridPosition(x, y), FloorType.Sand);
        }

        // Level 1's content is loaded onto the sand floor and dimensions set above.
        new LevelLoader(wp).LoadLevel(1);
        BrivaRix.Scripts.Scenery.CreateScenery(wp);

        // Zoom is only set when the camera is a TopDownCamera; any other camera keeps its current
        // zoom.
        if (wp.Camera is TopDownCamera tdc)
        {
            tdc.SnapZoom(15);
        }

        // Remove player from level 1
        var q = new QueryDescription().WithAll<BrivaRix.Components.Player>();
        // This query runs after LoadLevel(1), so it catches every Player entity that level
        // created.
        wp.World.Query(in q, (entity) =>
        {
            // Destroying the entity removes it from the world, which is why the replacement below
            // is created as a new entity.
            wp.World.Destroy(entity);
        });
        // The replacement carries only a Transform and the Player marker, placed at (8, 0, 35),
        // the same point as the splitter enemy below.
        wp.World.Create(
            new Transform(new Vector3(8, 0, 35)),
            new BrivaRix.Components.Player()
        );
        // The enemies sit in a row near z = 35; Update later overrides their rotation every frame.
        wp.Archetype.Enemy.CreateCrabEnemy(new Vector3(12, 0, 35));
        // Placed on the same spot as the new player entity.
        wp.Archetype.Enemy.CreateSplitterEnemy(new Vector3(8, 0, 35), 10, 4);
        wp.Archetype.Enemy.CreateSeahorseEnemy(new Vector3(10, 0, 35));
        // This enemy's child entities are the ones whose LEDs Update pulses.
        wp.Archetype.Enemy.CreateGiorgioLaBombaEnemy(new Vector3(15, 0, 35), 10);

        // Add surboard stuff

        wp.World.Create(
            new Transform
            {
                Position = new Vector3(7, 1.5f, 32),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(90), MathHelper.ToRadians(75), MathHelper.ToRadians(90)),
            },
            NamedMesh.Surboard_1,
            new Health(100)
        );
        
        // All eight surfboards share yaw 90° and roll 90°, vary only in pitch between 70° and
        // 110°, and float at y = 1.5 as a staggered row from x = 7 to 13.75.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(7.75f, 1.5f, 31.5f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(90), MathHelper.ToRadians(110), MathHelper.ToRadians(90)),
            },
            NamedMesh.Surboard_2,
            new Health(100)
        );

        // Pitch 90° here, between the 75° and 110° of its neighbours.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(8.75f, 1.5f, 32),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(90), MathHelper.ToRadians(90), MathHelper.ToRadians(90)),
            },
            NamedMesh.Surboard_3,
            new Health(100)
        );

        // Pitch 70°, the lowest of the row.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(9.75f, 1.5f, 31.5f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(90), MathHelper.ToRadians(70), MathHelper.ToRadians(90)),
            },
            NamedMesh.Surboard_4,
            new Health(100)
        );
        
        // Pitch 110°, matching the other steepest boards.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(10.5f, 1.5f, 31.95f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(90), MathHelper.ToRadians(110), MathHelper.ToRadians(90)),
            },
            NamedMesh.Surboard_5,
            new Health(100)
        );
        
        // The widest gap in the row, 1.35 units after the previous board.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(11.85f, 1.5f, 32.25f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(90), MathHelper.ToRadians(90), MathHelper.ToRadians(90)),
            },
            NamedMesh.Surboard_6,
            new Health(100)
        );

        // Pitch 75°, the same as the first board.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(12.95f, 1.5f, 31.25f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(90), MathHelper.ToRadians(75), MathHelper.ToRadians(90)),
            },
            NamedMesh.Surboard_7,
            new Health(100)
        );
        
        // Last board of the row, at x = 13.75.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(13.75f, 1.5f, 31.5f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(90), MathHelper.ToRadians(110), MathHelper.ToRadians(90)),
            },
            NamedMesh.Surboard_8,
            new Health(100)
        );

        // Add parasols
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(7, 0, 40),
            },
            NamedMesh.Parasoil,
            new Health(100)
        );
        
        // Second parasol, 8 units along x from the first at the same z = 40.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(15, 0, 40),
            },
            NamedMesh.Parasoil,
            new Health(100)
        );

        // Add deck chairs

        wp.World.Create(
            new Transform
            {
                Position = new Vector3(8.75f, 0, 40),
            },
            NamedMesh.DeckChair,
            new Health(100)
        );

        // Unlike the other decor, this entity stores the mesh id from MeshManager rather than a
        // NamedMesh component, so Update's NamedMesh query never matches it; yaw 180° turns it
        // around.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(5.25f, 0, 40.5f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(180), MathHelper.ToRadians(0), MathHelper.ToRadians(0)),
                Scale = Vector3.One
            },
            wp.MeshManager.NamedMeshToId(NamedMesh.PlayerLaying),
            new Health(100)
        );
        
        // Same z as the first deck chair at 8.75 but to the left, under the laying figure placed
        // just before.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(5.25f, 0, 40),
            },
            NamedMesh.DeckChair,
            new Health(100)
        );

        // Add towels

        wp.World.Create(
            new Transform
            {
                Position = new Vector3(11.5f, 0, 40),
            },
            NamedMesh.Towel04,
            new Health(100)
        );

        // The three towels are spread at x = 11.5, 14 and 16 along z = 40.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(16, 0, 40),
            },
            NamedMesh.Towel05,
            new Health(100)
        );
        
        // Sits between the other two towels.
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(14, 0, 40),
            },
            NamedMesh.Towel08,
            new Health(100)
        );

        // Prop for later
        wp.World.Create(
            new Transform 
            {
                Position = new Vector3(7, 0, 40.5f),
                Scale = new Vector3(1f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(42), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
            }, 
            new AliveDeadMesh { Alive = NamedMesh.SandBucket_1 },
            new Collider(1f),
            new Forces(),
            new Prop(),
            new Health(50)
        );

        // The props carry Collider, Forces and Prop so they can be pushed about; their Health of
        // 50 is raised to a Max of 100 by Update's heal pass.
        wp.World.Create(
            new Transform 
            {
                Position = new Vector3(11.5f, 0, 42),
                Scale = new Vector3(1f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(-10), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
            }, 
            new AliveDeadMesh { Alive = NamedMesh.SandBucket_2 },
            new Collider(1f),
            new Forces(),
            new Prop(),
            new Health(50)
        );

        // Scaled to 0.3 while keeping the same collider radius as the full-size props.
        wp.World.Create(
            new Transform 
            {
                Position = new Vector3(15, 0, 40.3f),
                Scale = new Vector3(0.3f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(-5), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
            }, 
            new AliveDeadMesh { Alive = NamedMesh.Slippers1 },
            new Collider(1f),
            new Forces(),
            new Prop(),
            new Health(50)
        );

        // Uses the Transform position constructor and sets only Scale, leaving rotation at
        // whatever that constructor gives.
        wp.World.Create(
            new Transform (new Vector3(15.25f, 0, 41.5f)) 
            {
                Scale = new Vector3(0.2f),
            }, 
            new AliveDeadMesh { Alive = NamedMesh.BeachBall01 },
            new Collider(1f),
            new Forces(),
            new Prop(),
            new Health(50)
        );

        // Second slipper, close to the first at (15, 40.3) with a slightly different yaw.
        wp.World.Create(
            new Transform 
            {
                Position = new Vector3(15.05f, 0, 40.7f),
                Scale = new Vector3(1f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(8), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
            }, 
            new AliveDeadMesh { Alive = NamedMesh.Slippers2 },
            new Collider(1f),
            new Forces(),
            new Prop(),
            new Health(50)
        );

        // Explosive barrel
        wp.World.Create(
            new Transform
            {
                Position = new Vector3(24, 0, 14.5f),
                Scale = new Vector3(1f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
            }, 
            NamedMesh.ExplosiveBarrel_Small,
            new Health(10000),
            new Burning(10000)
        );
        // Both barrels carry Burning, which keeps them out of Update's heal query, so their Health
        // is never topped up there.
        wp.World.Create(
            new Transform 
            {
                Position = new Vector3(10, 0, 15),
                Scale = new Vector3(1f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
            }, 
            NamedMesh.ExplosiveBarrel_Small,
            new Health(10000),
            new Burning(10000)
        );

        // Created at y = 0 with no Health; the first Update drops it to y = -0.5.
        wp.World.Create(
            new Transform 
            {
                Position = new Vector3(25, 0, 20),
                Scale = new Vector3(1f),
                Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
            }, 
            NamedMesh.Palmtree
        );

        // Random sims
        wp.Archetype.Tower.CreateElectricTurret(new GridPosition(20, 30), 100, 11);
        // These five walls form an L: three along y = 35 from x = 30 to 32, then two more down to
        // (32, 33).
        wp.Archetype.Wall.Create(new GridPosition(30, 35));
        wp.Archetype.Wall.Create(new GridPosition(31, 35));
        wp.Archetype.Wall.Create(new GridPosition(32, 35));
        wp.Archetype.Wall.Create(new GridPosition(32, 34));
        wp.Archetype.Wall.Create(new GridPosition(32, 33));
        // Plain turret, with its head swayed by Update like every non-electric head.
        wp.Archetype.Tower.CreateTurret(new GridPosition(20, 18), 100);

        // The towers at (18, 24) and (12, 21) form one group, with the three at x = 2 to 9 forming
        // another further left.
        wp.Archetype.Tower.CreateFlamethrower(new GridPosition(18, 24), 100);
        wp.Archetype.Tower.CreateTeneTurret(new GridPosition(12, 21), 100);

        // Second set of the same three tower kinds, placed further left.
        wp.Archetype.Tower.CreateTurret(new GridPosition(2, 23), 100);
        wp.Archetype.Tower.CreateFlamethrower(new GridPosition(9, 21), 100);
        wp.Archetype.Tower.CreateTeneTurret(new GridPosition(5, 22), 100);
    }

    /// <summary>
    /// Does nothing; entities created in Load are not removed here.
    /// </summary>
    public void Unload()
    {
    }

    public float GetTimeOfDay()
    {
        // A fixed value, so the scene's lighting time never advances.
        return 0.1f;
    }

    /// <summary>
    /// Static, so the timer is shared by every instance and keeps its value across reloads;
    /// starting at 0 means the first missile fires once game time passes 15 seconds.
    /// </summary>
    static float LastMissileLaunch = 0;
    /// <summary>
    /// Same pattern with an 8 second interval for slime nades.
    /// </summary>
    static float LastSlimeNadeLaunch = 0;

    public void Update(GameTime gameTime)
    {
        // Forced every frame so nothing else can switch the UI out of the menu while this level
        // runs.
        wp.StateManager.State.UIState = UIState.Menu;
        // Health bars and cursors are destroyed each frame, so any that systems recreate last at
        // most one frame.
        wp.World.Destroy(new QueryDescription().WithAll<HealthBar>()); // Remove health bars
        wp.World.Destroy(new QueryDescription().WithAll<Cursor>());

        // Heal all towers and buildings
        var qHeal = new QueryDescription().WithAll<Health>().WithNone<Burning>();
        // Everything with Health but without Burning gets its Max raised to at least 100; e.g. a
        // prop created with Health(50) ends with Max 100.
        wp.World.Query(in qHeal, (Entity entity, ref Health health) =>
        {
            if (health.Max < 100)
            {
                health.Max = 100;
            }
        });
        // A second pass so the heal uses the Max already raised above; DoHeal receives the full
        // Max each frame.
        wp.World.Query(in qHeal, (Entity entity, ref Health health) =>
        {
            health.DoHeal(health.Max);
        });

        // Lower palm tree positions
        var q1 = new QueryDescription().WithAll<Transform, NamedMesh>();
        // Clamps every Palmtree entity, including those from the scenery script, to y ≤ -0.5;
        // trees already lower are left alone.
        wp.World.Query(in q1, (Entity e, ref Transform tf, ref NamedMesh nm) => 
        {
            if (nm == NamedMesh.Palmtree)
            {
                if (tf.Position.Y > -0.5f)
                {
                    tf.Position.Y = -0.5f;
                }
            }
        });

        // Wobble turrethead
        var q2 = new QueryDescription().WithAll<Transform, Components.Turrets.TurretHead, Components.Parent, NamedMesh>();
        // Electric turret heads are skipped and keep the rotation their own systems give them.
        wp.World.Query(in q2, (Entity e, ref Transform tf, ref Components.Turrets.TurretHead t, ref Components.Parent p, ref NamedMesh nm) => 
        {
            if (nm == NamedMesh.TurretElectric)
            {
                return;
            }
            // Sways ±0.5 rad around π with a period of π seconds; e.g. at t = 0.785 s, sin(1.57) =
            // 1 gives π + 0.5.
            var ang = MathF.Sin((float)gameTime.TotalGameTime.TotalSeconds * 2.0f) * 0.5f;
            ang += MathF.PI;
            // Setting the rotation outright replaces any aiming done elsewhere earlier in the
            // frame.
            tf.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, ang);
        });

        // Wobble enemies
        var q3 = new QueryDescription().WithAll<Transform, Enemy>();
        // Every Enemy gets the same rotation, so all enemies sway in step.
        wp.World.Query(in q3, (Entity e, ref Transform tf, ref Enemy enemy) => 
        {
            // Slower and wider sway than the turrets: ±0.75 rad around 1.5π, period 2π seconds.
            var ang = MathF.Sin((float)gameTime.TotalGameTime.TotalSeconds * 1.0f) * 0.75f;
            ang += MathF.PI * 1.5f;
            tf.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, ang);
        });

        // Random scripted missile and slimenade launch
        if (LastMissileLaunch + 15 < gameTime.TotalGameTime.TotalSeconds)
        {
            // Random X and Z offsets in [-1, 1) scatter impact points around the target.
            var r = new Vector3((float)(wp.Random.NextDouble() * 2.0 - 1.0), 0, (float)(wp.Random.NextDouble() * 2.0 - 1.0));

            // A coin flip picks one of two launch points; both aim at (40, 0, 40).
            if (wp.Random.NextDouble() > 0.5)
            {
                wp.Archetype.Missile.Create(new(-5, -3, 25), new Vector3 (40, 0, 40) + r, DamageTargetType.All);
            }
            else
            {
                wp.Archetype.Missile.Create(new(50, -2, 10), new Vector3(40, 0, 40) + r, DamageTargetType.All);
            }

            // The interval restarts from the moment of launch, so at most one missile fires per 15
            // seconds.
            LastMissileLaunch = (float)gameTime.TotalGameTime.TotalSeconds;
        }

        if (LastSlimeNadeLaunch + 8 < gameTime.TotalGameTime.TotalSeconds)
        {
            // Same scatter as the missiles, but each launch point has its own target.
            var r = new Vector3((float)(wp.Random.NextDouble() * 2.0 - 1.0), 0, (float)(wp.Random.NextDouble() * 2.0 - 1.0));

            if (wp.Random.NextDouble() > 0.5)
            {
                // From (10, 1, 5) toward (25, 0, 22); the other branch goes from (15, 1, 50)
                // toward (14, 0, 37).
                wp.Archetype.SlimeNade.Create(new(10, 1, 5), new Vector3 (25, 0, 22) + r);
            }
            else
            {
                wp.Archetype.SlimeNade.Create(new(15, 1, 50), new Vector3(14, 0, 37) + r);
            }

            LastSlimeNadeLaunch = (float)gameTime.TotalGameTime.TotalSeconds;
        }

        // Giorgio LED colors

        var giorgioLedQ = new QueryDescription().WithAll<Parent, MeshColor>();
        // Matches every child entity with a MeshColor; only those whose parent is a
        // LaBombaDiGiorgio are changed below.
        wp.World.Query(in giorgioLedQ, (Entity e, ref Parent pa, ref MeshColor mc) => 
        {
            try
            {
                // Children whose parent is Entity.Null are skipped before the component check.
                if (pa.ParentEntity != Arch.Core.Entity.Null)
                {
                    if (pa.ParentEntity.Has<LaBombaDiGiorgio>())
                    {
                        // Pulse yellow
                        int pulse_time = 500;
                        // One cycle lasts 1000 ms: port runs 0–999 and pulse runs 0 to just under
                        // 2.
                        int port = (int)gameTime.TotalGameTime.TotalMilliseconds % (pulse_time * 2);
                        float pulse = (float)port / pulse_time;

                        if (port < pulse_time)
                        {
                            // Rising half: at 1250 ms, port = 250, pulse = 0.5, giving an
                            // intensity of 1.125.
                            mc.EmissiveIntensity = MathHelper.Lerp(0.25f, 2.0f, pulse);
                        }
                        else 
                        {
                            // Falling half: at 1750 ms, port = 750, pulse - 1 = 0.5, also giving
                            // 1.125, so the pulse mirrors around its peak of 2.0 at 500 ms.
                            mc.EmissiveIntensity = MathHelper.Lerp(2.0f, 0.25f, pulse - 1.0f);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        });
    }

    private void remove_healthbar(Entity entity) 
    { 
        wp.World.Destroy(entity);
    }

    /// <summary>
    /// All four inventory flags are false, so no inventory is shown or usable during the menu
    /// scene.
    /// </summary>
    public bool ShowFightInventory => false;
    public bool ShowBuildInventory => false;
    public bool BuildInventoryEnabled => false;
    public bool FightInventoryEnabled => false;
    /// <summary>
    /// True even in the menu, so the scene runs as a live battle.
    /// </summary>
    public bool ActiveBattle => true;
}
