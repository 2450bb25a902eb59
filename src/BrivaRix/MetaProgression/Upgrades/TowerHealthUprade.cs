using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// A repeatable Rare upgrade that adds 5 health to the turret configuration on each unlock. Three
/// unlocks add 15.
/// </summary>
public class TowerHealthUprade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "TowerHealthUpgrade";

    public override bool Repeatable => true;

    public override UnlockableRarity Rarity => UnlockableRarity.Rare;

    public string Description => $"Increases turret health by {INCREASE} hitpoints.";

    const int INCREASE = 5;

    public void Unlock(Stats stats)
    {
        // Single throws unless exactly one configuration matches the turret type id.
        stats.DefensiveStructuresSettings.Configurations.Single(i => i.TypeId == (int)StructureData.Type.Turret).Health += INCREASE;
    }

    /// <summary>
    /// It requires the basic tower unlock to be owned first.
    /// </summary>
    public override List<string> Prerequisites()
    {
        return ["TowerInventoryUpgrade"];
    }
}
