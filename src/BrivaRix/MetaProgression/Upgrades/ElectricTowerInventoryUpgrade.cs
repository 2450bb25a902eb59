/*
 * An Epic, non-repeatable unlock that makes the electric turret action available. It implements
 * IUnlockable directly instead of deriving from BaseUpgrade, so it declares its own sprite field
 * and defaults.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

public class ElectricTowerInventoryUpgrade : IUnlockable, Loadable
{
    protected Texture2D _sprite;
    public string Key => "ElectricTowerInventoryUpgrade";
    public string Description => $"an electric turret that electrifies the enemies.";
    public void Unlock(Stats stats)
    {
        stats.ElectricTowerActionConfiguration.Available = true;
    }

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/electrictower");
    }

    public virtual bool Repeatable => false;
    public virtual UnlockableRarity Rarity => UnlockableRarity.Epic;
    /// <summary>
    /// This is null until LoadContent has run.
    /// </summary>
    public Texture2D Sprite => _sprite;

    /// <summary>
    /// It becomes eligible only once TowerInventoryUpgrade is among the unlocked keys.
    /// </summary>
    public virtual List<string> Prerequisites()
    {
        return ["TowerInventoryUpgrade"];
    }
}
