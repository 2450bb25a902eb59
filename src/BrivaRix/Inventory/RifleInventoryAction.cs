/*
 * Configures the shared main-weapon behaviour as a rifle. Magazine size, reload time, cooldown and
 * availability come from the rifle stats in the game state, with rifle sounds and a small fixed
 * spread.
 */
using Arch.Core;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Inventory;
public class RifleInventoryAction : MainWeapon, Loadable, InventoryAction
{
    private InventoryActionConfiguration.RifleActionConfiguration _config =>
    wp.StateManager.State.Stats.RifleActionConfiguration;

    protected override int MagazineSize => _config.MagazineSize;

    public override float ReloadCooldown => _config.ReloadCooldown;

    public override SoundEffectEnum? TriggerSound => SoundEffectEnum.RifleShot;

    public override SoundEffectEnum ReloadSound => SoundEffectEnum.RifleReload;

    public override float Cooldown => _config.Cooldown;

    public override bool Available => _config.Available;

    public RifleInventoryAction(WorldProvider wp)
    {
        this.wp = wp;
        // Initialize reads Cooldown through wp, so wp is assigned first.
        Initialize();
    }

    public override string Name()
    {
        return _config.ActionName;
    }

    public void Initialize()
    {
        // A fixed 0.05, against about 0.26 for the shotgun.
        _inaccuracy = 0.05f;
        // The cooldown length is captured here; later changes to the configured Cooldown do not
        // reach this object.
        _actionCooldown = new Cooldown(Cooldown);
        _actionCooldown.Skip();
    }

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/tropitracer");
    }
}
