/*
 * Defines what a meta-progression unlock provides: a unique key, whether it is repeatable, its
 * rarity, a description, prerequisite keys, a sprite, and Unlock, which changes the given Stats.
 * BaseUpgrade supplies defaults: not repeatable, Basic rarity, no prerequisites and a generic card
 * sprite.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

public interface IUnlockable
{
    string Key { get; }
    bool Repeatable { get; }
    UnlockableRarity Rarity { get; }
    string Description { get; }

    List<string> Prerequisites();

    Texture2D Sprite { get; }

    void Unlock(Stats stats);

    /// <summary>
    /// The empty default body lets implementers without assets skip this method.
    /// </summary>
    void LoadContent(ContentManager cm) {}

}

public abstract class BaseUpgrade
{
    public virtual bool Repeatable => false;

    public virtual UnlockableRarity Rarity => UnlockableRarity.Basic;
    protected Texture2D _sprite;
    public Texture2D Sprite => _sprite;
    public virtual List<string> Prerequisites()
    {
        return [];
    }
    
    public virtual void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("GeonBit.UI/themes/holdatbay/UI/upgradecard/++");
    }
}
