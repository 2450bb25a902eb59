using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// A repeatable Rare upgrade that adds 1 to the turret's attack strength in the shared defensive
/// structure configurations. With INCREASE at 1, the description reads "1 hitpoint".
/// </summary>
public class TowerDamageUprade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "TowerDamageUpgrade";

    public override bool Repeatable => true;

    public override UnlockableRarity Rarity => UnlockableRarity.Rare;

    public string Description => $"Increases turret damage by {INCREASE} hitpoint{(INCREASE > 1 ? "s" : "")}.";

    const int INCREASE = 1;

    public void Unlock(Stats stats)
    {
        // Single throws unless exactly one configuration has the turret type id.
        stats.DefensiveStructuresSettings.Configurations.Single(i => i.TypeId == (int)StructureData.Type.Turret).AttackStrength += INCREASE;
    }

    /// <summary>
    /// It stays hidden until turrets themselves are unlocked.
    /// </summary>
    public override List<string> Prerequisites()
    {
        return ["TowerInventoryUpgrade"];
    }
}
