using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// A Rare, non-repeatable unlock that makes the slime grenade action available. Its Unlock writes
/// to SlimeNadeActionConfiguration.
/// </summary>
public class SlimeGrenadegunInventoryUpgrade: BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "SlimeGrenadeInventoryUpgrade";

    public override UnlockableRarity Rarity => UnlockableRarity.Rare;

    public string Description => $"Throw sticky goo grenades.";

    public void Unlock(Stats stats)
    {
        stats.SlimeNadeActionConfiguration.Available = true;
    }

    /// <summary>
    /// It shares its prerequisite with the pome grenade upgrade. Both wait for
    /// "GrenadeInventoryUpgrade" to be unlocked first.
    /// </summary>
    public override List<string> Prerequisites()
    {
        return ["GrenadeInventoryUpgrade"];
    }
    
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/forbiddenmartini");
    }
}
