using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// Makes the basic turret action available. It keeps BaseUpgrade's defaults, and its key is the
/// prerequisite for every turret stat upgrade and for the Tene and electric turret unlocks.
/// </summary>
public class TowerInventoryUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "TowerInventoryUpgrade";
    public string Description => $"Place turrets to defend your core.";
    public void Unlock(Stats stats)
    {
        stats.TowerActionConfiguration.Available = true;
    }

    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/tower");
    }
}
