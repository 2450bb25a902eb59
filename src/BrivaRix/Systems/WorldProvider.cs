/*
 * Shared hub handed to systems, holding the ECS World, services, configuration and the current
 * level, with spatial lookups over entities. The enemy and structure lookups scan every matching
 * entity and compare distances from a search position. Grid X and Y map onto world X and Z at
 * height 0. LoadLevel unloads the current level, empties the World, replaces the StateManager and
 * loads the new level, then notifies the UI and OnLevelLoaded subscribers. The flags that depend
 * on the level read false while no level is set.
 */
using Arch.Buffer;
using Microsoft.Xna.Framework.Graphics;
using BrivaRix.Archetype;
using BrivaRix.Scripts;
using BrivaRix.UI;
using BrivaRix.Upgrade;
using Microsoft.Extensions.Configuration;
using Arch.Core;
using Arch.Core.Extensions;

namespace BrivaRix.Systems;

public class WorldProvider
{
    public event Action? OnLevelLoaded;

    public World World;
    public bool IsActive;
    public Archetypes Archetype;
    public BrivaRix.Inventory.InventoryActions InventoryActions;
    public Upgrades Upgrades;

    public ICamera Camera;
    public ScreenShake ScreenShake;
    public StateManager StateManager;

    public Microsoft.Xna.Framework.Content.ContentManager Content;
    public Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice;
    public Microsoft.Xna.Framework.Graphics.SpriteBatch SpriteBatch;
    public Microsoft.Extensions.Configuration.IConfiguration Config;
    public IngameUI IngameUI;
    public InputManager InputManager;
    public SoundSystem SoundSystem;
    public SpriteFont SpriteFont;
    public DijkstraContinued DijkstraContinued;
    public UtilSystems Util;
    public MeshLoader MeshLoader;
    public MeshManager MeshManager;
    public Dictionary<Components.GridPosition, Components.FloorType> FloorTiles = new();

    public SystemTimeMeasure<Drawable> DrawSystems;
    public SystemTimeMeasure<Updateable> UpdateSystems;
    public SystemTimeMeasure<FastUpdateable> FastUpdateSystems;
    public ILevel Level;
    public List<ILevel> Levels;
    public Random Random;
    public Drawing.RenderTargetStorage RenderTargetStorage;

    /// <summary>
    /// Only World, Random, Util, MeshLoader and the level list are created here. LoadLevel reads
    /// StateManager, IngameUI and Config, so those must be set before the first load.
    /// </summary>
    public WorldProvider()
    {
        World = World.Create();
        Random = new();
        Util = new UtilSystems();
        MeshLoader = new MeshLoader(this);
        Levels = [
            new Level01(this),
            new TutorialLevel(this),
        ];
    }

    public Entity GetEnemy(Components.GridPosition position)
    {
        Entity target = Entity.Null;
        // The 2.5-unit distance is measured in 3D, so an enemy's height counts too.
        Microsoft.Xna.Framework.Vector3 searchPos = new(position.X, 0, position.Y);
        var query = new QueryDescription().WithAll<
              Components.Enemies.Enemy
            , Components.Transform
            , Components.Hitpoints.Health>();
        World.Query(in query, (Entity entity

                , ref Components.Enemies.Enemy enemy
                , ref Components.Transform tf
                , ref Components.Hitpoints.Health health

        ) =>
        {
            var distance = Microsoft.Xna.Framework.Vector3.Distance(tf.Position, searchPos);
            bool inRange = distance < 2.5f;
            // Every enemy is checked and a later match overwrites an earlier one. The result is
            // therefore the last living enemy in range in query order, not the nearest;
            // Entity.Null means none was found.
            if (health.Current > 0 && inRange)
                target = entity;
        });
        return target;
    }

    public (Entity, Microsoft.Xna.Framework.Vector3) GetEnemyAndPosition(Components.GridPosition position)
    {
        return GetEnemyAndPosition(position, 2.5f);
    }

    public (Entity, Microsoft.Xna.Framework.Vector3) GetEnemyAndPosition(Components.GridPosition position, float range)
    {
        Entity target = Entity.Null;
        // The position stays Vector3.Zero, paired with Entity.Null, when no enemy is found.
        Microsoft.Xna.Framework.Vector3 targetPosition = Microsoft.Xna.Framework.Vector3.Zero;
        Microsoft.Xna.Framework.Vector3 searchPos = new(position.X, 0, position.Y);

        var query = new QueryDescription().WithAll<
          Components.Enemies.Enemy
        , Components.Transform
        , Components.Hitpoints.Health>();
        World.Query(in query, (Entity entity

            , ref Components.Enemies.Enemy enemy
            , ref Components.Transform tf
            , ref Components.Hitpoints.Health health

        ) =>
        {
            var distance = Microsoft.Xna.Framework.Vector3.Distance(tf.Position, searchPos);
            bool inRange = distance < range;
            if (health.Current > 0 && inRange)
            {
                target = entity;
                targetPosition = tf.Position;
            }
        });
        return (target, targetPosition);
    }


    /// <summary>
    /// A higher value marks a preferred target. The checks run from highest to lowest, so an entity
    /// with several of these components gets the highest value, and any other entity gets 0.
    /// </summary>
    int StructurePriority(Entity e)
    {
        if (e.Has<Components.Turret>()) return 10;
        if (e.Has<Components.Player>()) return 8;
        if (e.Has<Components.BaseCore>()) return 7;
        if (e.Has<Components.Wall>()) return 4;
        if (e.Has<Components.Barrel>()) return 1;
        return 0;
    }

    public (Arch.Core.Entity, Microsoft.Xna.Framework.Vector3) FindPlayerEntity(Microsoft.Xna.Framework.Vector3 searchPos, float range)
    {
        Entity target = Entity.Null;
        int prio = 0;
        Microsoft.Xna.Framework.Vector3 targetPosition = Microsoft.Xna.Framework.Vector3.Zero;
        // Comparing squared distances avoids a square root: range 4 is compared against 16.
        var range2 = range * range;
        var query = new QueryDescription().WithAll<Components.Transform>().WithNone<Components.Hitpoints.Dead>().WithAny<Components.PlayerStructure, Components.Player>();
        World.Query(in query, (Entity entity, ref Components.Transform tf) =>
        {
            int p = StructurePriority(entity);
            // prio starts at 0, so entities with priority 0 are never chosen, and ties keep the
            // first one found. For example, with range 6, a wall 1 unit away and a turret 5 units
            // away, the turret is returned.
            if (p <= prio) return;

            // Distance is taken on the XZ plane, so height is ignored.
            if (Microsoft.Xna.Framework.Vector2.DistanceSquared(searchPos.XZ(), tf.Position.XZ()) < range2)
            {
                target = entity;
                targetPosition = tf.Position;
                prio = p;
            }
        });
        return (target, targetPosition);
    }

    public List<Entity> FindEnemies(Components.GridPosition position, float range)
    {
        var range2 = range * range;
        Microsoft.Xna.Framework.Vector3 searchPos = new(position.X, 0, position.Y);
        var query = new QueryDescription().WithAll<Components.Enemies.Enemy, Components.Transform>().WithNone<Components.Hitpoints.Dead>();

        List<Entity> output = new();

        World.Query(
            in query
            , (Entity entity, ref Components.Enemies.Enemy enemy, ref Components.Transform tf) =>
            {
                // Every enemy without Dead inside the range is collected in query order, using 3D
                // squared distance with a strict less-than.
                if (Microsoft.Xna.Framework.Vector3.DistanceSquared(tf.Position, searchPos) < range2)
                    output.Add(entity);
            }
        );

        return output;
    }

    public bool OccupiedByPlayerStructure(Components.GridPosition position)
    {
        bool occupied = false;
        var query = new QueryDescription().WithAll<Components.GridPosition>().WithAny<Components.PlayerStructure, Components.Prop>();
        // Any PlayerStructure or Prop on exactly that grid cell counts, and the scan continues
        // past the first hit.
        World.Query(in query, (Entity e, ref Components.GridPosition gridPos) =>
        {
            if (gridPos == position)
            {
                occupied = true;
            }
        });
        return occupied;
    }

    public int NumberOfParticles(int maxNumber)
    {
        // The menu background uses three quarters of the maximum regardless of the setting. For
        // maxNumber 100 this gives 75; otherwise Low, Medium and High give 12, 50 and 100 by
        // integer division.
        if (Level is MainMenuBackgroundLevel)
            return (int)(maxNumber * 0.75f);

        var particleConfig = Config.GetValue<Settings.ParticleCount>("Game:ParticleCount");
        // A setting value outside the three known levels throws.
        int numParticles = particleConfig switch
        {
            Settings.ParticleCount.Low => maxNumber / 8,
            Settings.ParticleCount.Medium => maxNumber / 2,
            Settings.ParticleCount.High => maxNumber,
            _ => throw new NotImplementedException()
        };
        return numParticles;
    }
    
    public bool ShowBuildInventory
    {
        get{return Level != null && Level.ShowBuildInventory;}
    }

    public bool ShowFightInventory
    {
        get{return Level != null && Level.ShowFightInventory;}
    }

    public bool ActiveBattle
    {
        get{return Level != null && Level.ActiveBattle;}
    }
    
    public bool BuildInventoryEnabled
    {
        get{return Level != null && Level.BuildInventoryEnabled;}
    }

    public bool FightInventoryEnabled
    {
        get{return Level != null && Level.FightInventoryEnabled;}
    }

    public bool ShowInventory
    {
        get{return Level != null && (Level.ShowBuildInventory || Level.ShowFightInventory);}
    }


    // Level Management
    public void LoadLevel(ILevel level)
    {
        // The UI is told before the level unloads itself.
        if (Level != null)
        {
            Console.WriteLine($"Unloading {Level.Name}");
            IngameUI.OnLevelUnload();
            Level.Unload();
        }

        // An empty QueryDescription matches every entity, so the whole World is cleared.
        World.Destroy(new QueryDescription());

        Level = level;
        // A fresh StateManager built from configuration replaces the old one and carries over only
        // the map size. This line needs a StateManager to exist already.
        StateManager = new(Config, this, StateManager.State.MapDimensions.Width, StateManager.State.MapDimensions.Height);
        StateManager.BuildInventory();

        // Passing null leaves an empty world, and UIState and subscribers are not touched.
        if (Level != null)
        {
            Console.WriteLine($"Loading {Level.Name}");
            Level.Load();
            // UIState becomes Level only after Level.Load returns, and the notifications follow
            // it.
            StateManager.State.UIState = UIState.Level;

            IngameUI.OnLevelLoad();
            OnLevelLoaded?.Invoke();
        }
    }
}
