using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// A Legendary, non-repeatable unlock with no prerequisites that makes the Gustav action available.
/// It shows the rocket launcher sprite.
/// </summary>
public class GustavInventoryUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "GustavInventoryUpgrade";

    public override UnlockableRarity Rarity => UnlockableRarity.Legendary;

    public string Description => $"Launch a massive rocket.";

    public void Unlock(Stats stats)
    {
        stats.GustavActionConfiguration.Available = true;
    }
    
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/rocketlauncher");
    }
}
