/*
 * Keeps the registry of every meta-progression unlock and draws random upgrade offers from it. The
 * constructor builds a fixed list and indexes it by key. UpgradeChoices filters that list by
 * ownership, repeatability and prerequisites, then shuffles it and returns at most three.
 * LoadContent must run before the offered unlocks have sprites.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

public class Upgrades: Loadable
{

    /// <summary>
    /// A single static generator is shared by all instances, so repeated calls draw from one
    /// sequence.
    /// </summary>
    private static Random _rng = new();
    private List<IUnlockable> _availableUpgrades;
    public Dictionary<string, IUnlockable> AvailableUpgrades { get; private set; }
    
    public Upgrades()
    {
        // List order does not matter for eligibility, because prerequisites are checked against
        // the caller's unlocked keys and not against this list.
        _availableUpgrades = [
            new ShotgunInventoryUpgrade(),
            new RifleInventoryUpgrade(),
            new GrenadegunInventoryUpgrade(),
            new PomeGrenadegunInventoryUpgrade(),
            new SlimeGrenadegunInventoryUpgrade(),
            new MissileInventoryUpgrade(),
            new GustavInventoryUpgrade(),
            new TowerInventoryUpgrade(),
            new FlameTowerInventoryUpgrade(),
            new FlamethrowerInventoryUpgrade(),
            new TeneTowerInventoryUpgrade(),
            new ElectricTowerInventoryUpgrade(),
            new SpawnProtectionUprade(),
            new TowerRangeUprade(),
            new TowerHealthUprade(),
            new TowerDamageUprade(),
            new PlayerHealthUpgrade(),
            new CoreHealthUpgrade(),
            new ExplosiveBarrelInventoryUpgrade(),
        ];

        AvailableUpgrades = new();

        foreach (var unlockable in _availableUpgrades)
        {
            // Dictionary.Add throws on a duplicate key, so every unlock's Key must be unique.
            AvailableUpgrades.Add(unlockable.Key, unlockable);
        }
    }
    
      
    public List<IUnlockable> UpgradeChoices(List<string> alreadyUnlocked)
    {
        // We want to return up to 3 unlockables  
        var alreadyUnlockedSet = new HashSet<string>();
        // Duplicate keys in the input collapse here, which is how repeatable unlocks taken several
        // times show up.
        foreach (var key in alreadyUnlocked)
        {
            alreadyUnlockedSet.Add(key);
        }
        
        var eligibleUpgrades = new List<IUnlockable>();

        foreach (var i in _availableUpgrades)
        {
            // An owned unlock is skipped unless it is Repeatable.
            if (alreadyUnlockedSet.Contains(i.Key) && !i.Repeatable)
            {
                continue;
            }
            
            // An empty prerequisite list passes. An unlock whose prerequisite is not yet owned is
            // never offered, even in the same draw as that prerequisite. For example,
            // TowerRangeUprade waits until TowerInventoryUpgrade is already unlocked.
            if (i.Prerequisites().All(t => alreadyUnlocked.Contains(t)))
            {
                eligibleUpgrades.Add(i);
            }
        }

        // Sorting on random keys shuffles the list. With five eligible unlocks three are returned,
        // with two only two, and with none an empty list.
        return eligibleUpgrades.OrderBy(_ => _rng.Next()).Take(3).ToList();
    }

    public void LoadContent(ContentManager cm)
    {
        foreach (var i in _availableUpgrades)
        {
            // Only unlocks that also implement Loadable get their textures loaded here.
            if (i is Loadable loadable)
            {
                loadable.LoadContent(cm);
            }
        }
    }
}
