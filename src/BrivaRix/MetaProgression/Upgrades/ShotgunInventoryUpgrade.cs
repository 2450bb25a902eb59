using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// An Epic, non-repeatable unlock with no prerequisites that makes the shotgun action available.
/// Its key is the prerequisite for RifleInventoryUpgrade.
/// </summary>
public class ShotgunInventoryUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "ShotgunInventoryUpgrade";

    public override UnlockableRarity Rarity => UnlockableRarity.Epic;

    public string Description => $"Powerful shotgun.";

    public void Unlock(Stats stats)
    {
        stats.ShotgunActionConfiguration.Available = true;
    }
    
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/bambooblaster");
    }
}
