/*
 * A Legendary, non-repeatable unlock that makes the rifle action available.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

public class RifleInventoryUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "RifleInventoryUpgrade";

    public override UnlockableRarity Rarity => UnlockableRarity.Legendary;

    public string Description => $"Fast firing firearm.";

    public void Unlock(Stats stats)
    {
        stats.RifleActionConfiguration.Available = true;
    }

    /// <summary>
    /// This requires the shotgun unlock's key, so the rifle can only appear in a later offer than
    /// the one that granted the shotgun.
    /// </summary>
    public override List<string> Prerequisites()
    {
        return ["ShotgunInventoryUpgrade"];
    }
    
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/tropitracer");
    }
}
