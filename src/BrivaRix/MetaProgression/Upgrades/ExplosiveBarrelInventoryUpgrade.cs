/*
 * Makes the explosive barrel action available. Apart from its sprite it keeps BaseUpgrade's
 * defaults: Basic rarity, not repeatable, and no prerequisites.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

public class ExplosiveBarrelInventoryUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "ExplosiveBarrelInventoryUpgrade";
    public string Description => $"Place explosive barrels and blow them up.";
    public void Unlock(Stats stats)
    {
        stats.ExplosiveBarrelActionConfiguration.Available = true;
    }

    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/barrelus_explodus");
    }
}
