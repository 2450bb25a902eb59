/*
 * Configures the shared main-weapon behaviour as a revolver. Magazine size, reload time, cooldown
 * and availability are read from the shot stats in the game state on each access, and firing and
 * reloading use revolver sounds.
 */
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Inventory;
public class ShotInventoryAction : MainWeapon, Loadable, InventoryAction
{
    private InventoryActionConfiguration.ShotActionConfiguration _config =>
        wp.StateManager.State.Stats.ShotActionConfiguration;

    protected override int MagazineSize => _config.MagazineSize;

    public override float ReloadCooldown => _config.ReloadCooldown;

    public override SoundEffectEnum? TriggerSound => SoundEffectEnum.RevolverShot;

    public override SoundEffectEnum ReloadSound => SoundEffectEnum.RevolverReload;

    public override float Cooldown => _config.Cooldown;
    public override bool Available => _config.Available;

    public ShotInventoryAction(WorldProvider wp)
    {
        this.wp = wp;
        // Initialize reads Cooldown through wp, so wp is set first.
        Initialize();
    }

    public void Initialize()
    {
        // Unlike the rifle and shotgun, Initialize sets no spread, so _inaccuracy keeps whatever
        // value the base class holds.
        _actionCooldown = new Cooldown(Cooldown);
        _actionCooldown.Skip();
    }

    public override string Name()
    {
        return _config.ActionName;
    }

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/revolver");
    }
}
