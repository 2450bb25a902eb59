/*
 * Throws a slime grenade in the same pattern as the pomegranate grenade. Holding the button shows
 * the arc and the remaining cooldown through TrajectoryHelper. When the cooldown allows, Trigger
 * spawns a 3D throw sound at the player and a purple slime grenade from the player toward the
 * cursor, targeting enemies and props. Stats are read from the game state on each access, while
 * the cooldown length is fixed when Initialize builds it.
 */
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Extensions.Configuration;

namespace BrivaRix.Inventory;
public class SlimeNadeInventoryAction : InventoryAction, InventoryCooldown, Loadable
{
    private WorldProvider wp;
    private InventoryActionType _type;
    private InventoryActionConfiguration.SlimeNadeActionConfiguration _config =>
        wp.StateManager.State.Stats.SlimeNadeActionConfiguration;
    private Cooldown _actionCooldown;

    private Texture2D _sprite;

    public Texture2D Sprite => _sprite;

    public SoundEffectEnum TriggerSound => SoundEffectEnum.SlimenadeThrow;

    public NamedMesh CursorMesh { get; set; } = NamedMesh.AimCircle;
    public Color CursorColor { get; set; } = Color.Red;

    public Keys? Shortcut { get; set; } = Keys.E;

    public bool Available => _config.Available;

    public bool TriggerOnRelease() => true;
    public bool ShowTrajectory() => true;

    public SlimeNadeInventoryAction(WorldProvider wp)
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

    /// <summary>
    /// An explicit implementation, so the cooldown is reachable only through the InventoryCooldown
    /// interface.
    /// </summary>
    Cooldown InventoryCooldown.ActionCooldown => _actionCooldown;
    public string Name()
    {
        return _config.ActionName;
    }

    public void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition)
    {
        if (_actionCooldown.TryReset())
        {
            wp.World.Create(new Sound { SoundEffect = TriggerSound, PlayEffect = true, Is3D = true, SourcePosition = playerPosition });
            // The color and the zero vector are fixed here, not taken from stats.
            wp.Archetype.SlimeNade.Create(playerPosition, cursorPosition, Color.Purple, Vector3.Zero, DamageTargetType.EnemyAndProp);
        }
    }

    public void OnPress(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince)
    {
        // The remaining cooldown is passed on so that, while it is above zero, the arc turns
        // orange-red and the countdown digits are drawn.
        TrajectoryHelper.DisplayTrajectory(gameTime, wp, playerPosition, cursorPosition, pressedSince, _actionCooldown.TimeRemaining);
    }

    public InventoryActionType Type()
    {
        return _type;
    }

    public void UpdateCooldown(GameTime gameTime)
    {
        var delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Advances the cooldown by the frame's elapsed seconds.
        _actionCooldown.Reduce(delta);
    }

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/forbiddenmartini");
    }
}
