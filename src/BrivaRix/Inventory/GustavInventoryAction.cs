/*
 * Fires a Gustav projectile from the player toward the cursor, limited by a cooldown whose length
 * comes from the stats configuration. Initialize builds the cooldown and skips its first wait so
 * the first shot is ready immediately. Trigger fires only when the cooldown allows it.
 * UpdateCooldown runs the cooldown down by elapsed seconds and must be called every frame. Both
 * the firing and in-flight sounds are passed to the archetype instead of being created here.
 */
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using static BrivaRix.Inventory.InventoryActionConfiguration;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace BrivaRix.Inventory {
    public class GustavInventoryAction : InventoryAction, InventoryCooldown, Loadable {
        private WorldProvider wp;
        private Texture2D _sprite;
        /// <summary>
        /// Never assigned here, so Type() returns the enum's default value.
        /// </summary>
        private InventoryActionType _type;
        private Cooldown _actionCooldown;
        private GustavActionConfiguration _config => wp.StateManager.State.Stats.GustavActionConfiguration;
        public Texture2D Sprite => _sprite;
        public SoundEffectEnum TriggerSound => SoundEffectEnum.GustavShot;
        public Keys? Shortcut { get; set; }
        /// <summary>
        /// Not set anywhere in this class.
        /// </summary>
        public string Description { get; set; }
        public bool Available => _config.Available;
        public Microsoft.Xna.Framework.Color CursorColor { get; set; } = Microsoft.Xna.Framework.Color.Red;
        public BrivaRix.Components.Rendering.NamedMesh CursorMesh { get; set; } = BrivaRix.Components.Rendering.NamedMesh.AimCircle;

        public GustavInventoryAction(WorldProvider wp) {
            this.wp = wp;
            // wp is set first because Initialize reads the cooldown length through _config.
            Initialize();
        }
        /// <summary>
        /// Unlike the grenade action, this does not copy a shortcut from the configuration, so
        /// Shortcut stays null unless assigned from outside.
        /// </summary>
        public void Initialize() {
            _actionCooldown = new(_config.Cooldown);
            _actionCooldown.Skip();
        }
        Cooldown InventoryCooldown.ActionCooldown {
            get {
                return _actionCooldown;
            }
        }

        public string Name() {
            return _config.ActionName;
        }
        public void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition) {
            if (_actionCooldown.TryReset()) {
                // Hits enemies and props. TriggerSound is handed over as the firing sound and
                // MissileFlying as the flight sound.
                wp.Archetype.Gustav.Create(playerPosition, cursorPosition, DamageTargetType.EnemyAndProp, TriggerSound, SoundEffectEnum.MissileFlying);
            }
        }
        public void OnPress(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince) {
        }
        public InventoryActionType Type() {
            return _type;
        }
        public void UpdateCooldown(GameTime gameTime) {
            // Elapsed seconds of this frame are subtracted from the cooldown.
            var totalSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _actionCooldown.Reduce(totalSeconds);
        }
        public void LoadContent(ContentManager cm) {
            _sprite = cm.Load<Texture2D>("Models/Inventory/rocketlauncher");
        }
    }
}
