/*
 * Calls in a missile strike, limited by a cooldown whose length comes from the stats
 * configuration. Both the summon sound and the missile start from the core's position, and the
 * missile is aimed at the fixed point (10,0,10). The player and cursor positions passed to Trigger
 * are not used. Initialize skips the first wait so a strike is ready right away, and
 * UpdateCooldown must run each frame for later strikes to become possible.
 */
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using static BrivaRix.Inventory.InventoryActionConfiguration;
using BrivaRix.Systems;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Arch.Core.Extensions;
using Arch.Core;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace BrivaRix.Inventory {
    public class MissileInventoryAction : InventoryAction, InventoryCooldown, Loadable {
        private WorldProvider wp;
        private Cooldown _actionCooldown;
        /// <summary>
        /// Never assigned here, so Type() returns the enum's default value.
        /// </summary>
        private InventoryActionType _type;
        private Texture2D _sprite;
        private MissileActionConfiguration _config => wp.StateManager.State.Stats.MissileActionConfiguration;
        public string Name() {
            return _config.ActionName;
        }
        /// <summary>
        /// Explicit interface property, reachable only through an InventoryCooldown reference.
        /// </summary>
        Cooldown InventoryCooldown.ActionCooldown {
            get {
                return _actionCooldown;
            }
        }

        public Texture2D Sprite => _sprite;
        public SoundEffectEnum TriggerSound => SoundEffectEnum.MissileSummon;
        public Keys? Shortcut { get; set; }
        public bool Available => _config.Available;
        public Microsoft.Xna.Framework.Color CursorColor { get; set; } = Microsoft.Xna.Framework.Color.AliceBlue;
        public BrivaRix.Components.Rendering.NamedMesh CursorMesh { get; set; } = BrivaRix.Components.Rendering.NamedMesh.UntexturedCube;
        public MissileInventoryAction(WorldProvider wp) {
            this.wp = wp;
            // wp is assigned first because Initialize reads _config through it.
            Initialize();
        }
        public void Initialize() {
            _actionCooldown = new(_config.Cooldown);
            // Skipping the wait makes the first strike available immediately after
            // (re)initialisation.
            _actionCooldown.Skip();
        }

        public void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition) {
            // While TryReset returns false, neither the sound nor the missile is created.
            if (_actionCooldown.TryReset()) {
                wp.World.Create(new Sound() {
                    SoundEffect = TriggerSound,
                    PlayEffect = true,
                    Is3D = true,
                    SourcePosition = wp.Util.Positions.Core.ToVector3()
                });
                // The target is the constant point (10,0,10), independent of where the cursor is.
                // The missile can hurt enemies and props.
                wp.Archetype.Missile.Create(wp.Util.Positions.Core.ToVector3(), new Vector3(10, 0,10), Components.Hitpoints.DamageTargetType.EnemyAndProp);
            }
        }
        public void OnPress(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince) {
        }

        public void UpdateCooldown(GameTime gameTime) {
            // Elapsed frame seconds are subtracted from the cooldown.
            var totalSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _actionCooldown.Reduce(totalSeconds);
        }

        public InventoryActionType Type() {
            return _type;
        }
        public void LoadContent(ContentManager cm) {
            _sprite = cm.Load<Texture2D>("Models/Inventory/alohastrike");
        }
    }
}
