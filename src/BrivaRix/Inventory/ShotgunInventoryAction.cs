/*
 * Configures the shared main-weapon behaviour as a shotgun and overrides Trigger to fire several
 * spread pellets per shot. Trigger also counts shots and starts a reload when the magazine is
 * spent. Otherwise it puts the cooldown back to the shot length after a reload.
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
public class ShotgunInventoryAction : MainWeapon, Loadable, InventoryAction
{
    private InventoryActionConfiguration.ShotgunActionConfiguration _config =>
    wp.StateManager.State.Stats.ShotgunActionConfiguration;

    protected override int MagazineSize => _config.MagazineSize;

    public override float ReloadCooldown => _config.ReloadCooldown;

    public override SoundEffectEnum? TriggerSound => SoundEffectEnum.ShotgunShot;

    public override SoundEffectEnum ReloadSound => SoundEffectEnum.ShotgunReload;

    public override float Cooldown => _config.Cooldown;

    public override bool Available => _config.Available;

    public ShotgunInventoryAction(WorldProvider wp)
    {
        this.wp = wp;
        Initialize();
    }

    public void Initialize()
    {
        // Evaluated left to right: 0.5 / 2 is 0.25, times pi is about 0.785, and divided by 3 is
        // about 0.262.
        _inaccuracy = 0.5f / 2 * (float)System.Math.PI / 3; //Inaccuracy of the shotgun. its spread
        _actionCooldown = new Cooldown(Cooldown);
        _actionCooldown.Skip();
    }

    public override string Name()
    {
        return _config.ActionName;
    }

    public override void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition)
    {
        if (_actionCooldown.TryReset())
        {
            var pSettings = wp.StateManager.State.Stats.PlayerSettings;
            // The target cell and point come from the camera's mouse position; the cursorPosition
            // argument is not used.
            var gridPos = wp.Camera.GetMouseWorldGridPosition();
            var target = wp.Camera.GetMouseWorldPosition();
            for (int i=0; i < _config.BulletsPerShot; i++)
            {
                var enemy = wp.GetEnemy(gridPos);
                // Each pellet starts from the player's X and Z as a 2D point, with the same target
                // and spread value.
                wp.Archetype.Shot.CreateShot(new Vector2(){X=playerPosition.X, Y=playerPosition.Z}, pSettings.AttackRange, pSettings.AttackStrength, target, enemy, Components.Hitpoints.DamageTargetType.EnemyAndProp, _inaccuracy, TriggerSound);
            }
            // Counted once per trigger, not once per pellet; with MagazineSize 2, the second
            // trigger calls Reload.
            _shotsFired++;

            if (_shotsFired >= MagazineSize)
            {
                Reload();
            }
            else
            {
                // An exact float comparison, true while the cooldown still carries the reload
                // length; it is then switched back to the shot length and restarted.
                if (_actionCooldown.TimeTotal == ReloadCooldown)
                {
                    _actionCooldown.TimeTotal = Cooldown;
                    _actionCooldown.Reset();
                }
            }
        }
    }

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/bambooblaster");
    }
}
