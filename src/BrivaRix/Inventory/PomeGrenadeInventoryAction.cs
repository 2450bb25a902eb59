/*
 * Throws a pomegranate grenade. While the button is held, OnPress has TrajectoryHelper draw the
 * arc and the remaining cooldown. When the cooldown allows, Trigger spawns a 3D throw sound at the
 * player and a grenade from the player toward the cursor, targeting enemies and props. Settings
 * are read from the game state's stats on every access, but the cooldown object is built once in
 * Initialize and advanced by UpdateCooldown.
 */
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.Inventory;
public class PomeGrenadeInventoryAction : InventoryAction, InventoryCooldown, Loadable
{
    private WorldProvider wp;

    /// <summary>
    /// Re-read from the state on each access, so Available and Name follow stat changes at once;
    /// the cooldown length is read only when Initialize runs.
    /// </summary>
    private InventoryActionConfiguration.PomeGrenadeActionConfiguration _config =>
        wp.StateManager.State.Stats.PomeGrenadeActionConfiguration;

    public NamedMesh CursorMesh { get; set; } = NamedMesh.AimCircle;

    public Color CursorColor { get; set; } = Color.Red;
    private Cooldown _actionCooldown;
    Cooldown InventoryCooldown.ActionCooldown => _actionCooldown;

    private Texture2D _sprite;
    public Texture2D Sprite => _sprite;

    private InventoryActionType _type;
    public SoundEffectEnum TriggerSound => SoundEffectEnum.PomegrenadeThrow;

    public Keys? Shortcut { get; set; } = Keys.F;

    public bool Available => _config.Available;

    public PomeGrenadeInventoryAction(WorldProvider wp)
    {
        this.wp = wp;
        // Initialize reads _config through wp, so wp must be assigned first.
        Initialize();
    }

    public void Initialize()
    {
        _actionCooldown = new Cooldown(_config.Cooldown);
        _actionCooldown.Skip();
    }

    public string Name()
    {
        return _config.ActionName;
    }

    public void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition)
    {
        // TryReset decides whether the throw happens; when it returns false, neither the sound nor
        // the grenade is created.
        if (_actionCooldown.TryReset())
        {
            wp.World.Create(new Sound { SoundEffect = TriggerSound, PlayEffect = true, Is3D = true, SourcePosition = playerPosition });
            wp.Archetype.PomeGrenade.Create(playerPosition, cursorPosition, DamageTargetType.EnemyAndProp);
        }
    }

    public bool TriggerOnRelease() => true;
    public bool ShowTrajectory() => true;
    public void OnPress(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince)
    {
        TrajectoryHelper.DisplayTrajectory(gameTime, wp, playerPosition, cursorPosition, pressedSince, _actionCooldown.TimeRemaining);
    }

    public void UpdateCooldown(GameTime gameTime)
    {
        // Frame time in seconds, for example about 0.0167 at 60 frames per second.
        var delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
        _actionCooldown.Reduce(delta);
    }

    public InventoryActionType Type()
    {
        return _type;
    }

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/pomegrenade");
    }
}
