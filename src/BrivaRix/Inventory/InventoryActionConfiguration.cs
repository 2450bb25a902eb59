/*
 * Plain property holders for the settings of each inventory action, grouped by shape. Gunfire
 * actions carry a cooldown, a magazine size and a reload cooldown, and the shotgun adds a bullet
 * count per shot. Grenades add an optional shortcut key. Missile-style throws carry only a name,
 * availability and a cooldown, and buildables carry a build cost. Subclasses with empty bodies add
 * nothing to their base, so they differ from it only by type.
 */
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.Inventory;

public class InventoryActionConfiguration
{
    public class ShotActionConfiguration
    {
        public string ActionName { get; set; }
        public bool Available { get; set; }
        public float Cooldown { get; set; }
        public int MagazineSize { get; set; }
        public float ReloadCooldown { get; set; }
    }

    public class RifleActionConfiguration : ShotActionConfiguration
    {
    }

    public class ShotgunActionConfiguration : ShotActionConfiguration
    {
        public int BulletsPerShot { get; set; }
    }

    public class GrenadeActionConfiguration
    {
        public string ActionName { get; set; }
        public bool Available { get; set; }
        public float Cooldown { get; set; }
        /// <summary>
        /// Nullable, so a grenade action can be configured with no key at all.
        /// </summary>
        public Keys? Shortcut { get; set; }
    }

    public class MissileActionConfiguration
    {
        public string ActionName { get; set; }
        public bool Available { get; set; }
        public float Cooldown { get; set; }
    }

    public class SlimeNadeActionConfiguration : MissileActionConfiguration
    {
    }

    public class PomeGrenadeActionConfiguration : MissileActionConfiguration
    {
    }

    public class GustavActionConfiguration : MissileActionConfiguration
    {
    }

    /// <summary>
    /// Unlike the other groups, this one has no ActionName, only availability and a cooldown.
    /// </summary>
    public class ShockwaveActionConfiguration
    {
        public bool Available { get; set; }
        public float Cooldown { get; set; }
    }

    public class WallActionConfiguration
    {
        public string ActionName { get; set; }
        public bool Available { get; set; }
        public int BuildCost { get; set; }
    }

    public class ExplosiveBarrelActionConfiguration : WallActionConfiguration
    {
    }

    public class TowerActionConfiguration : WallActionConfiguration
    {
    }

    public class RecycleActionConfiguration
    {
        public string ActionName { get; set; }
        public bool Available { get; set; }
    }

    /// <summary>
    /// It inherits from the recycle settings, so it carries only a name and availability, with no
    /// cooldown, ammunition or cost.
    /// </summary>
    public class FlameThrowerActionConfiguration : RecycleActionConfiguration
    {
    }
}
