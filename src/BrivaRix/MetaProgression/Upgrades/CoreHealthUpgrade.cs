/*
 * A repeatable upgrade that adds 20 to the core's base health in Stats on each unlock. Three
 * unlocks add 60. Its card shows the heart sprite.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Upgrade;

public class CoreHealthUpgrade : BaseUpgrade, IUnlockable, Loadable
{
    public string Key => "CoreHealthUpgrade";

    public override bool Repeatable => true;

    public string Description => $"Increases health of your core by {INCREASE} hitpoints.";

    const int INCREASE = 20;
    
    public void Unlock(Stats stats)
    {
        stats.BaseCoreConfiguration.Health += INCREASE;
    }
    
    public override void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("GeonBit.UI/themes/holdatbay/UI/heart");
    }
}
