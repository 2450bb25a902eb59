using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// An Epic, non-repeatable unlock that makes the Tene turret action available. Like the electric
/// turret unlock, it implements IUnlockable without BaseUpgrade, so it keeps its own sprite field.
/// </summary>
public class TeneTowerInventoryUpgrade : IUnlockable, Loadable
{
    protected Texture2D _sprite;
    public string Key => "TeneTowerInventoryUpgrade";
    public string Description => $"A modern turret that can shoot backwards in time. " +
                                 $"Scientists wonder how that's useful.";
    public void Unlock(Stats stats)
    {
        stats.TeneTowerActionConfiguration.Available = true;
    }

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/tenetower");
    }

    public virtual bool Repeatable => false;
    public virtual UnlockableRarity Rarity => UnlockableRarity.Epic;
    /// <summary>
    /// This stays null until LoadContent has run.
    /// </summary>
    public Texture2D Sprite => _sprite;

    /// <summary>
    /// It is offered only after the basic tower unlock, "TowerInventoryUpgrade", is owned.
    /// </summary>
    public virtual List<string> Prerequisites()
    {
        return ["TowerInventoryUpgrade"];
    }
}
