using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

/// <summary>
/// A repeatable upgrade that adds 10 to the core's spawn protection radius on each unlock. Two
/// unlocks add 20. Its key is "SpawnProtectionUpgrade".
/// </summary>
public class SpawnProtectionUprade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "SpawnProtectionUpgrade";

    public override bool Repeatable => true;

    public string Description => $"Increases Spawn Protection by {INCREASE} meters.";

    const int INCREASE = 10;

    public void Unlock(Stats stats)
    {
        stats.BaseCoreConfiguration.SpawnProtectionRadius += INCREASE;
    }
    
    /// <summary>
    /// This loads the same card texture as the BaseUpgrade default.
    /// </summary>
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("GeonBit.UI/themes/holdatbay/UI/upgradecard/++");
    }
}
