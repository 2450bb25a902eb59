using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// Makes the flame tower action available. It keeps BaseUpgrade's defaults of Basic rarity, not
/// repeatable and no prerequisites, and replaces only the sprite.
/// </summary>
public class FlameTowerInventoryUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "FlameTowerInventoryUpgrade";
    public string Description => $"Place flamethrowers to defend your core.";
    public void Unlock(Stats stats)
    {
        stats.FlameTowerActionConfiguration.Available = true;
    }

    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/pyropoletower");
    }
}
