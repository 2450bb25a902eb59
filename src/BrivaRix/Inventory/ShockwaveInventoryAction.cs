/*
 * Spawns a shockwave at the cursor, gated by a cooldown, with enemies and props as the target
 * type. Unlike the other actions, it reads its settings once from the configuration section
 * InventoryActions:ShockwaveAction rather than from the game state's stats. Available and the
 * cooldown length therefore stay fixed after Initialize.
 */
using Arch.Core;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BrivaRix.Components.Time;

namespace BrivaRix.Inventory;
public class ShockwaveInventoryAction : InventoryAction, InventoryCooldown
{
    private WorldProvider wp;
    /// <summary>
    /// Filled by Initialize and null until then.
    /// </summary>
    private InventoryActionConfiguration.ShockwaveActionConfiguration Config;

    private Cooldown _actionCooldown;
    Cooldown InventoryCooldown.ActionCooldown => _actionCooldown;

    public InventoryActionType _type;
    public Texture2D Sprite => null;
    public SoundEffectEnum TriggerSound => SoundEffectEnum.RevolverShot;

    public NamedMesh CursorMesh { get; set; } = NamedMesh.AimCircle;

    public Color CursorColor { get; set; } = Color.Red;

    public Keys? Shortcut { get; set; } = null;

    public bool Available => Config.Available;

    public ShockwaveInventoryAction(WorldProvider wp)
    {
        this.wp = wp;
        Initialize();
    }

    public void Initialize()
    {
        // If the section is absent, the binder's Get returns null and the next line throws.
        Config = wp.Config.GetSection("InventoryActions").GetSection("ShockwaveAction").Get<InventoryActionConfiguration.ShockwaveActionConfiguration>();
        _actionCooldown = new Cooldown(Config.Cooldown);
        _actionCooldown.Skip();
    }

    public string Name()
    {
        // A literal, unlike the actions that take their name from stats.
        return "Shockwave";
    }

    public void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition)
    {
        if (_actionCooldown.TryReset())
        {
            // Centred on cursorPosition, not on the player; no sound entity is created here.
            wp.Archetype.Shockwave.Create(cursorPosition, DamageTargetType.EnemyAndProp);
        }
    }

    public void OnPress(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince)
    {

    }

    public void UpdateCooldown(GameTime gameTime)
    {
        var delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Advances the cooldown by the frame's elapsed seconds.
        _actionCooldown.Reduce(delta);
    }

    public InventoryActionType Type()
    {
        return _type;
    }
}
