using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// A Rare, non-repeatable unlock that makes the grenade action available. Its key
/// "GrenadeInventoryUpgrade" is the prerequisite that both the pome and slime grenade upgrades
/// check for.
/// </summary>
public class GrenadegunInventoryUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "GrenadeInventoryUpgrade";

    public override UnlockableRarity Rarity => UnlockableRarity.Rare;

    public string Description => $"Throw explosive ananades.";

    public void Unlock(Stats stats)
    {
        stats.GrenadeActionConfiguration.Available = true;
    }
    
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/ananade");
    }
}
