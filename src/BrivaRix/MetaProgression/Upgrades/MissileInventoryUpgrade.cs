using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// An Epic, non-repeatable unlock with no prerequisites that makes the missile action available. It
/// keeps BaseUpgrade's other defaults.
/// </summary>
public class MissileInventoryUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "MissileInventoryUpgrade";

    public override UnlockableRarity Rarity => UnlockableRarity.Epic;
    public string Description => $"Launch ballistic missiles.";

    public void Unlock(Stats stats)
    {
        stats.MissileActionConfiguration.Available = true;
    }
    
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/alohastrike");
    }
}
