/*
 * Reads game settings from an IConfiguration into one object that other code can query. The
 * constructor binds each top-level section (Player, BaseCore, DefensiveStructures,
 * InventoryActions), then binds each weapon or structure action from its own subsection under
 * InventoryActions. After everything is bound, it reads the Debug section, and may mark every
 * action as available. The binding must come first, because EnableAllInventoryActions writes into
 * the objects the constructor has just created. TowerStats and SimpleTurretStats look up one
 * structure's stats by its numeric type id.
 */
using System.Diagnostics.Contracts;
using System.Dynamic;
using System.Linq;
using Arch.Core;
using Arch.Core.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework.Graphics;
using BrivaRix.Inventory;

namespace BrivaRix;

/// <summary>
/// Configuration and stat loader. Pulls out all relevant sections of the
/// configuration and populates the respective sub-configurations.
/// </summary>
public class Stats
{
    /// <summary>
    /// Bound from the DefensiveStructures section; its Configurations list is the table that
    /// TowerStats searches by TypeId.
    /// </summary>
    public DefensiveStructuresSettings DefensiveStructuresSettings;
    public PlayerSettings PlayerSettings { get; set; }
    public InventoryActionConfiguration InventoryActionConfiguration { get; set; }
    public InventoryActionConfiguration.MissileActionConfiguration MissileActionConfiguration { get; set; }
    public InventoryActionConfiguration.ShotActionConfiguration ShotActionConfiguration { get; set; }
    public InventoryActionConfiguration.ShotgunActionConfiguration ShotgunActionConfiguration { get; set; }
    public InventoryActionConfiguration.RifleActionConfiguration RifleActionConfiguration { get; set; }
    public InventoryActionConfiguration.GrenadeActionConfiguration GrenadeActionConfiguration { get; set; }
    public InventoryActionConfiguration.SlimeNadeActionConfiguration SlimeNadeActionConfiguration { get; set; }
    public InventoryActionConfiguration.PomeGrenadeActionConfiguration PomeGrenadeActionConfiguration { get; set; }
    public InventoryActionConfiguration.ShockwaveActionConfiguration ShockwaveActionConfiguration { get; set; }
    public InventoryActionConfiguration.WallActionConfiguration WallActionConfiguration { get; set; }
    public InventoryActionConfiguration.ExplosiveBarrelActionConfiguration ExplosiveBarrelActionConfiguration { get; set; }
    public InventoryActionConfiguration.TowerActionConfiguration TowerActionConfiguration { get; set; }
    /// <summary>
    /// FlameTower, TeneTower and ElectricTower reuse the TowerActionConfiguration type, but each is
    /// bound from its own subsection, so each holds separate values.
    /// </summary>
    public InventoryActionConfiguration.TowerActionConfiguration FlameTowerActionConfiguration { get; set; }
    public InventoryActionConfiguration.TowerActionConfiguration TeneTowerActionConfiguration { get; set; }
    public InventoryActionConfiguration.TowerActionConfiguration ElectricTowerActionConfiguration { get; set; }
    public InventoryActionConfiguration.GustavActionConfiguration GustavActionConfiguration { get; set; }
    public InventoryActionConfiguration.RecycleActionConfiguration RecycleActionConfiguration { get; set; }
    public InventoryActionConfiguration.FlameThrowerActionConfiguration FlameThrowerActionConfiguration { get; set; }
    public BaseCoreConfiguration BaseCoreConfiguration { get; set; }
    /// <summary>
    /// Get&lt;T&gt; returns null when a section is absent, so every section read here must exist
    /// for the later property accesses and for EnableAllInventoryActions to succeed.
    /// </summary>
    public Stats(IConfiguration Config)
    {
        PlayerSettings = Config.GetSection("Player").Get<PlayerSettings>();
        BaseCoreConfiguration = Config.GetSection("BaseCore").Get<BaseCoreConfiguration>();
        DefensiveStructuresSettings = Config.GetSection("DefensiveStructures").Get<DefensiveStructuresSettings>();
        InventoryActionConfiguration = Config.GetSection("InventoryActions").Get<InventoryActionConfiguration>();
        // Each action is bound straight from its named subsection of InventoryActions, so the
        // subsection key must match the string here exactly.
        MissileActionConfiguration = Config.GetSection("InventoryActions").GetSection("MissileAction").Get<InventoryActionConfiguration.MissileActionConfiguration>();
        ShotActionConfiguration = Config.GetSection("InventoryActions").GetSection("ShotAction").Get<InventoryActionConfiguration.ShotActionConfiguration>();
        ShotgunActionConfiguration = Config.GetSection("InventoryActions").GetSection("ShotgunAction").Get<InventoryActionConfiguration.ShotgunActionConfiguration>();
        RifleActionConfiguration = Config.GetSection("InventoryActions").GetSection("RifleAction").Get<InventoryActionConfiguration.RifleActionConfiguration>();
        GrenadeActionConfiguration = Config.GetSection("InventoryActions").GetSection("GrenadeAction").Get<InventoryActionConfiguration.GrenadeActionConfiguration>();
        SlimeNadeActionConfiguration = Config.GetSection("InventoryActions").GetSection("SlimeNadeAction").Get<InventoryActionConfiguration.SlimeNadeActionConfiguration>();
        PomeGrenadeActionConfiguration = Config.GetSection("InventoryActions").GetSection("PomeGrenadeAction").Get<InventoryActionConfiguration.PomeGrenadeActionConfiguration>();
        ShockwaveActionConfiguration = Config.GetSection("InventoryActions").GetSection("ShockwaveAction").Get<InventoryActionConfiguration.ShockwaveActionConfiguration>();
        WallActionConfiguration = Config.GetSection("InventoryActions").GetSection("WallAction").Get<InventoryActionConfiguration.WallActionConfiguration>();
        ExplosiveBarrelActionConfiguration = Config.GetSection("InventoryActions").GetSection("ExplosiveBarrelAction").Get<InventoryActionConfiguration.ExplosiveBarrelActionConfiguration>();
        TowerActionConfiguration = Config.GetSection("InventoryActions").GetSection("TowerAction").Get<InventoryActionConfiguration.TowerActionConfiguration>();
        FlameTowerActionConfiguration = Config.GetSection("InventoryActions").GetSection("FlameTowerAction").Get<InventoryActionConfiguration.TowerActionConfiguration>();
        TeneTowerActionConfiguration = Config.GetSection("InventoryActions").GetSection("TeneTowerAction").Get<InventoryActionConfiguration.TowerActionConfiguration>();
        ElectricTowerActionConfiguration = Config.GetSection("InventoryActions").GetSection("ElectricTowerAction").Get<InventoryActionConfiguration.TowerActionConfiguration>();
        GustavActionConfiguration = Config.GetSection("InventoryActions").GetSection("GustavAction").Get<InventoryActionConfiguration.GustavActionConfiguration>();
        RecycleActionConfiguration = Config.GetSection("InventoryActions").GetSection("RecycleAction").Get<InventoryActionConfiguration.RecycleActionConfiguration>();
        FlameThrowerActionConfiguration = Config.GetSection("InventoryActions").GetSection("FlameThrowerAction").Get<InventoryActionConfiguration.FlameThrowerActionConfiguration>();
        
        // The Debug section is required: if it is missing, debugSettings is null and the flag read
        // below throws.
        var debugSettings = Config.GetSection("Debug").Get<DebugSettings>();
        
        // When the debug flag is set, every action's Available is forced to true, overriding
        // whatever the bound settings held.
        if (debugSettings.AllInventoryActionsAvailable)
        {
            EnableAllInventoryActions();
        }
    }

    /// <summary>
    /// Returns the one entry whose TypeId equals the argument. Single throws if no entry matches or
    /// if two or more entries share that id, so ids in the configuration must be unique.
    /// </summary>
    public DefensiveStructureConfiguration TowerStats(int TypeId)
    {
        return DefensiveStructuresSettings.Configurations.Single(i => i.TypeId == TypeId);
    }

    public DefensiveStructureConfiguration SimpleTurretStats()
    {
        // Converts the Turret enum member to its integer value and uses it as the TypeId key, so
        // the configured TypeId must equal that enum value.
        return TowerStats((int)StructureData.Type.Turret);
    }

    /// <summary>
    /// Sets Available on all seventeen action configuration properties, including the three extra
    /// tower variants. It assumes the constructor has already bound each of them to a non-null
    /// object.
    /// </summary>
    public void EnableAllInventoryActions()
    {
        MissileActionConfiguration.Available = true;
        ShotActionConfiguration.Available = true;
        ShotgunActionConfiguration.Available = true;
        RifleActionConfiguration.Available = true;
        GrenadeActionConfiguration.Available = true;
        SlimeNadeActionConfiguration.Available = true;
        PomeGrenadeActionConfiguration.Available = true;
        ShockwaveActionConfiguration.Available = true;
        WallActionConfiguration.Available = true;
        TowerActionConfiguration.Available = true;
        TeneTowerActionConfiguration.Available = true;
        FlameTowerActionConfiguration.Available = true;
        ElectricTowerActionConfiguration.Available = true;
        GustavActionConfiguration.Available = true;
        RecycleActionConfiguration.Available = true;
        FlameThrowerActionConfiguration.Available = true;
        ExplosiveBarrelActionConfiguration.Available = true;
    }

    
}
