using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// A repeatable Rare upgrade that adds 5 to the turret's attack range on each unlock. Two unlocks
/// add 10.
/// </summary>
public class TowerRangeUprade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "TowerRangeUpgrade";

    public override bool Repeatable => true;

    public override UnlockableRarity Rarity => UnlockableRarity.Rare;

    public string Description => $"Increases turret range by {INCREASE} tiles.";

    const int INCREASE = 5;

    public void Unlock(Stats stats)
    {
        // Single throws if no turret configuration exists or if more than one does.
        stats.DefensiveStructuresSettings.Configurations.Single(i => i.TypeId == (int)StructureData.Type.Turret).AttackRange += INCREASE;
    }

    /// <summary>
    /// It is only offered once "TowerInventoryUpgrade" appears in the unlocked keys.
    /// </summary>
    public override List<string> Prerequisites()
    {
        return ["TowerInventoryUpgrade"];
    }

    /// <summary>
    /// This reuses the tower inventory texture for the card.
    /// </summary>
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/tower");
    }
}
