/*
 * An Epic, non-repeatable unlock that makes the pomegranate grenade action available.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

public class PomeGrenadegunInventoryUpgrade: BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "PomeGrenadeInventoryUpgrade";

    public override UnlockableRarity Rarity => UnlockableRarity.Epic;

    public string Description => $"Throw clustered pomegrenades.";

    public void Unlock(Stats stats)
    {
        stats.PomeGrenadeActionConfiguration.Available = true;
    }

    /// <summary>
    /// It is offered only after the unlock with key "GrenadeInventoryUpgrade", the one
    /// GrenadegunInventoryUpgrade provides, has been taken.
    /// </summary>
    public override List<string> Prerequisites()
    {
        return ["GrenadeInventoryUpgrade"];
    }
    
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/pomegrenade");
    }
}
