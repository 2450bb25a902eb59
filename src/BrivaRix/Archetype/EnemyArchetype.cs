/*
 * Builds enemy entities in the Arch ECS world, one public creator per enemy kind. Each creator
 * makes the root entity with an Enemy component and its kind-specific marker, mesh and capability
 * components. AttachBasicEnemyComponents then adds the health, intent, grid, transform and physics
 * components that every kind shares. Most kinds then get a health bar through
 * wp.Archetype.HealthBar, which reads the enemy's Health, so that step must come after the basic
 * components are attached. Create maps a GridPosition and an EnemyArchetypeType to the matching
 * creator, and child entities linked by Parent give some enemies extra visible parts.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components.FSM.Capabilities;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Arch.Buffer;
using BrivaRix.Components.Physics;
using BrivaRix.Systems;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using Microsoft.Extensions.Configuration;

namespace BrivaRix.Archetype
{
    public class EnemyArchetype : Loadable
    {
        WorldProvider wp;
        CommandBuffer cmd;
        private Random rng;

        /// <summary>
        /// Re-reads and binds the "Enemies" configuration section into a new EnemiesSettings on
        /// every access; it does not cache the result.
        /// </summary>
        EnemiesSettings Config => this.wp.Config.GetSection("Enemies").Get<EnemiesSettings>();

        public EnemyArchetype(WorldProvider wp)
        {
            this.wp = wp;
            this.cmd = new CommandBuffer(Core.BufferSize);
            this.rng = new Random();
        }

        /// <summary>
        /// Shorthand for the scaled overload with a unit scale of (1, 1, 1).
        /// </summary>
        private Entity AttachBasicEnemyComponents(Entity entity, Vector3 spawnPos, int health)
        {
            return AttachBasicEnemyComponents(entity, spawnPos, health, new Vector3(1.0f, 1.0f, 1.0f));
        }

        /// <summary>
        /// Uses TryAdd, so any of these components already on the entity keeps its value. Returns
        /// the same entity handle so callers can chain on it.
        /// </summary>
        private Entity AttachBasicEnemyComponents(Entity entity, Vector3 spawnPos, int health, Vector3 scale)
        {
            entity.TryAdd<Health>(new Health(health));
            entity.TryAdd<HighLevelIntent>(new HighLevelIntent());
            entity.TryAdd<IntermediateLevelIntent>(new IntermediateLevelIntent());
            // The grid cell comes from X and Z, with the cast truncating toward zero: a spawn at
            // (3.7, 0, -1.2) lands in cell (3, -1).
            entity.TryAdd<GridPosition>(new GridPosition((int) spawnPos.X, (int) spawnPos.Z));
            entity.TryAdd<Transform>(new Transform { Position = spawnPos, Scale = scale});
            entity.TryAdd<Forces>(new Forces());
            entity.TryAdd<Inertia>(new Inertia());
            // The damping factor 0.97 is passed straight into Damp; any other physics tuning lives
            // in those components.
            entity.TryAdd<Damp>(new Damp(0.97f));
            entity.TryAdd<Collider>(new Collider(1.0f));
            return entity;
        }

        public Entity CreateCrabEnemy(Vector3 spawnPos)
        {
            // The root carries the crab body mesh and its melee and brain components; the legs are
            // separate child entities built below.
            Entity enemy = this.wp.World.Create(new Enemy
                {
                    MovementCooldown = new Cooldown(10.0f), 
                    AttackCooldown = new Cooldown(50.0f), 
                    AttackStrength = 5,
                    Type = EnemyArchetypeType.Crab,
                    Name = "SimpleEnemy"
                },
                new SimpleEnemy(),
                Components.Rendering.NamedMesh.CrabBody,
                new MeeleeCapability(),
                new CrabBrain()
            );
    
    
            enemy = AttachBasicEnemyComponents(enemy, spawnPos, 20);
            // Runs after AttachBasicEnemyComponents because the health bar sizes itself from the
            // enemy's Health. The bar floats 1 unit above the crab.
            this.wp.Archetype.HealthBar.Create(enemy, new Vector3(0.0f, 1.0f, 0.0f));

            
            
            /*
             * 
             * Enemy apearance
             *
             */
            var front = new List<bool>();
            front.Add(false);
            front.Add(true);

            // Builds two sides, back (isFront false) first and then front.
            foreach (var isFront in front)
            {
                // The Z offset of a side is -0.35 for the front and +0.35 for the back.
                float scale = isFront ? -1 : 1;
                scale *= 0.35f;
                // i runs over -1, 0 and 1, giving three legs per side at X = -0.2, 0 and 0.2, so
                // six legs in all.
                for (int i = -1; i < 2; i++)
                {
                    // Each leg hangs under its own pivot entity. Back pivots are turned by pi
                    // around the up axis, so both sides face outward from the body.
                    var sideCore = this.wp.World.Create(new Parent(enemy), new Components.Transform
                    {
                        Position = new Vector3(i * 0.2f, 0.0f, scale),
                        Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, isFront ? 0 : (float)Math.PI)
                    });
                    
                    // Angle starts at a random value in [0, 0.1) so the legs do not move in
                    // lockstep, and Right is true only on the back side.
                    this.wp.World.Create(
                        new Parent(sideCore),
                        Components.Rendering.NamedMesh.CrabLeg,
                        new Components.Transform(),
                        new CrabLeg()
                        {
                            Angle = 0.1f * (float)rng.NextDouble(),
                            Right = !isFront
                        }
                        );
                    
                }
            }
            return enemy;
        }
        
        public Entity CreateSeahorseEnemy(Vector3 spawnPos)
        {
            // Like the crab, but with a Bobber and a GunEnemy component and no child parts.
            Entity enemy = this.wp.World.Create(new Enemy
                {
                    MovementCooldown = new Cooldown(10.0f), 
                    AttackCooldown = new Cooldown(50.0f), 
                    AttackStrength = 5,
                    Type = EnemyArchetypeType.Seahorse,
                    Name = "SeahorseEnemy"
                },
                new SimpleEnemy(),
                NamedMesh.Seahorse,
                new Bobber(),
                new MeeleeCapability(),
                new GunEnemy()
            );
    
            enemy = AttachBasicEnemyComponents(enemy, spawnPos, 20);
            // The seahorse bar sits 2 units up, higher than the crab's.
            this.wp.Archetype.HealthBar.Create(enemy, new Vector3(0.0f, 2.0f, 0.0f));
            return enemy;
        }

        public Entity CreateBallEnemy(Vector3 spawnPos)
        {
            // The ball enemy rolls, is tinted blue and gets no health bar. It is tagged with the
            // Crab type.
            Entity enemy = this.wp.World.Create(new Enemy
                {
                    MovementCooldown = new Cooldown(10.0f), 
                    AttackCooldown = new Cooldown(50.0f), 
                    AttackStrength = 5,
                    Type = EnemyArchetypeType.Crab,
                    Name = "BallEnemy"
                },
                new BallEnemy(),
                Components.Rendering.NamedMesh.SimpleBall,
                new MeshColor(Color.Blue),
                new RollCapability()
            );
    
            enemy = AttachBasicEnemyComponents(enemy, spawnPos, 20);
            return enemy;
        }

        /// <summary>
        /// Starts a splitter at its top level by passing maxSplitLevels as both the current and the
        /// total split level.
        /// </summary>
        public Entity CreateSplitterEnemy(Vector3 spawnPos, int maxHealth, int maxSplitLevels)
        {
            return CreateSplitterEnemy(spawnPos, maxHealth, maxSplitLevels, maxSplitLevels);
        }

        /// <summary>
        /// scale sizes the whole body uniformly through the Transform. Name, and the cooldown-free
        /// fields not set here, stay at their defaults.
        /// </summary>
        public Entity CreateSplitterEnemy(Vector3 spawnPos, int maxHealth, int splitLevel, int splitTotalLevels , float scale = 1.0f)
        {
            Entity enemy = this.wp.World.Create(new Enemy
                {
                    MovementCooldown = new Cooldown(10.0f), 
                    AttackCooldown = new Cooldown(50.0f), 
                    AttackStrength = 5,
                    Type = EnemyArchetypeType.Splitter
                },
                new SplitterEnemy(splitLevel, splitTotalLevels),
                Components.Rendering.NamedMesh.Puffer,
                new MeeleeCapability()
                );

            enemy = AttachBasicEnemyComponents(enemy, spawnPos, maxHealth, Vector3.One * scale);
            this.wp.Archetype.HealthBar.Create(enemy, new Vector3(0.0f, 1.5f, 0.0f));
            return enemy;
        }
        
        public Entity CreateGiorgioLaBombaEnemy(Vector3 spawnPos, int maxHealth)
        {
            // Only Type is set on Enemy, so cooldowns and attack strength keep their default
            // values. TimeAlive lets other systems track how long the entity has existed.
            Entity enemy = this.wp.World.Create(new Enemy
                {
                    Type = EnemyArchetypeType.GiorgoLaBomba,
                },
                new GiorgioLaBombaEnemy(),
                NamedMesh.Giorgio,
                new MeshColor(Color.White),
                new TimeAlive()
                );
            
            enemy = AttachBasicEnemyComponents(enemy, spawnPos, maxHealth);

            // The bomb is a child entity with its own point light, white at intensity 0.7 and
            // radius 2.5, that moves with the enemy.
            var child = this.wp.World.Create(
                NamedMesh.LaBomba,
                new Parent(enemy),
                new Components.Transform(),
                new MeshColor(Color.White),
                new LaBombaDiGiorgio(),
                new PointLight
                {
                    LightColor = new Color(255, 255, 255),
                    LightIntensity = .7f,
                    LightRadius = 2.5f
                });

            // A small red cube parented to the bomb, scaled to 0.25. Its emissive intensity starts
            // at 0, so it does not glow until something raises it.
            this.wp.World.Create(
                new Parent(child),
                Components.Rendering.NamedMesh.UntexturedCube,
                new MeshColor(Color.Red)
                {
                    EmissiveColor = Color.Red,
                    EmissiveIntensity = 0.0f
                },
                new Components.Transform
                {
                    Position = new Vector3(0.1f, 0.5f, 0.07f),
                    Scale = Vector3.One * 0.25f
                });
            
            
            
            this.wp.Archetype.HealthBar.Create(enemy, new Vector3(0.0f, 2.0f, 0.0f));
            return enemy;
        }

        /// <summary>
        /// The grid's Y becomes world Z and the world height is 0. For example, cell (4, 7) spawns
        /// at (4, 0, 7).
        /// </summary>
        public Entity Create(GridPosition position, EnemyArchetypeType type = EnemyArchetypeType.Crab)
        {
            switch (type)
            {
                case EnemyArchetypeType.Crab:
                    return CreateCrabEnemy(new Vector3(position.X, 0.0f, position.Y));
                case EnemyArchetypeType.Splitter:
                    // Splitters spawned this way have 20 health and start at level 2 of 2.
                    return CreateSplitterEnemy(
                        spawnPos: new Vector3(position.X, 0.0f, position.Y), 
                        maxHealth: 20,
                        splitLevel: 2,
                        splitTotalLevels: 2
                    );
                case EnemyArchetypeType.GiorgoLaBomba:
                    return CreateGiorgioLaBombaEnemy(new Vector3(position.X, 0.0f, position.Y), 40);
                case EnemyArchetypeType.Seahorse:
                    return CreateSeahorseEnemy(new Vector3(position.X, 0.0f, position.Y));
                // Only Crab, Splitter, GiorgoLaBomba and Seahorse are handled. Any other type
                // value throws instead of returning an entity.
                default:
                    throw new Exception("Unknown enemy type is being spawned: " + type);
            } 
        }
    }
}
