using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// An Epic, non-repeatable unlock with no prerequisites that makes the handheld flamethrower action
/// available. Unlike FlameTowerInventoryUpgrade, it changes FlameThrowerActionConfiguration.
/// </summary>
public class FlamethrowerInventoryUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "FlamethrowerInventoryUpgrade";
    public override UnlockableRarity Rarity => UnlockableRarity.Epic;

    public string Description => $"A handheld flamethrower to torch your enemies";
    public void Unlock(Stats stats)
    {
        stats.FlameThrowerActionConfiguration.Available = true;
    }

    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/pyropole");
    }
}
