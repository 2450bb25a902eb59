/*
 * Settings shapes held as plain properties: player health and attack values, the base core's
 * health and spawn-protection radius, and a list of per-type stats for defensive structures, each
 * with health, range, strength, cooldown and turn rate. There is also a debug switch that makes
 * every inventory action available, and two groups with no members yet. StructureData.Type names
 * four structure kinds.
 */
namespace BrivaRix;

public class PlayerSettings
{
    public int Health { get; set; }
    public float AttackRange { get; set; }
    public int AttackStrength { get; set; }
}

public class BaseCoreConfiguration
{
    public int Health { get; set; }
    public float SpawnProtectionRadius { get; set; }
}

public class DefensiveStructuresSettings
{
    public List<DefensiveStructureConfiguration> Configurations { get; set; }
}

public class DefensiveStructureConfiguration
{
    public int TypeId { get; set; }
    public int Health { get; set; }
    public int AttackRange { get; set; }
    public int AttackStrength { get; set; }
    public float AttackCooldown { get; set; }
    public float RadPerSecond { get; set; }
}

public static class StructureData
{
    public enum Type
    {
        Turret,
        Flamethrower,
        Tene,
        Electric,
    }
}

public class DebugSettings
{
    public bool AllInventoryActionsAvailable { get; set; }
}

public class EnemiesSettings
{
}

public class GeneralSettings
{
}
