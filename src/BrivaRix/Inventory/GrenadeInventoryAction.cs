/*
 * Throws a grenade from the player toward the cursor, limited by a cooldown. The action fires on
 * release and shows a trajectory while held. Construction runs Initialize, which takes the
 * shortcut and cooldown length from the stats configuration and skips the first wait so the first
 * throw is ready at once. OnPress draws the predicted arc while the button is held. Trigger throws
 * only when the cooldown allows it, and UpdateCooldown must be called each frame with elapsed time
 * for the cooldown to run down.
 */
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Time;
using BrivaRix.Components.Weapons;
using static BrivaRix.Inventory.InventoryActionConfiguration;
using BrivaRix.Systems;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Arch.Core.Extensions;

namespace BrivaRix.Inventory {
    public class GrenadeInventoryAction : InventoryAction, InventoryCooldown, Loadable {

        private WorldProvider wp;
        private Cooldown _actionCooldown;
        /// <summary>
        /// Never assigned here, so Type() returns the enum's default value.
        /// </summary>
        private InventoryActionType _type;
        private Texture2D _sprite;
        private GrenadeActionConfiguration _config => wp.StateManager.State.Stats.GrenadeActionConfiguration;
        public Texture2D Sprite => _sprite;
        public SoundEffectEnum TriggerSound => SoundEffectEnum.AnanadeThrow;
        public Keys? Shortcut { get; set; }
        /// <summary>
        /// Always true, so this action is meant to fire when the input is released rather than when
        /// it is pressed.
        /// </summary>
        public bool TriggerOnRelease() {
            return true;
        }
        public bool ShowTrajectory() {
            return true;
        }
        public bool Available => _config.Available;
        public Microsoft.Xna.Framework.Color CursorColor { get; set; } = Microsoft.Xna.Framework.Color.Red;
        public BrivaRix.Components.Rendering.NamedMesh CursorMesh { get; set; } = BrivaRix.Components.Rendering.NamedMesh.AimCircle;
        public GrenadeInventoryAction(WorldProvider wp) {
            this.wp = wp;
            // wp must be assigned first because Initialize reads _config through it.
            Initialize();
        }

        public void Initialize() {
            // Copies the configured shortcut, so calling Initialize again picks up a changed
            // configuration.
            Shortcut = _config.Shortcut;
            _actionCooldown = new(_config.Cooldown);
            // Skipping the initial wait lets a grenade be thrown immediately after
            // (re)initialisation.
            _actionCooldown.Skip();
        }
        /// <summary>
        /// Explicit interface property, reachable only through an InventoryCooldown reference.
        /// </summary>
        Cooldown InventoryCooldown.ActionCooldown {
            get {
                return _actionCooldown;
            }
        }

        public string Name() {
            return _config.ActionName;
        }
        public void Trigger(GameTime gameTime, Microsoft.Xna.Framework.Vector3 playerPosition, Microsoft.Xna.Framework.Vector3 cursorPosition) {
            // Nothing happens, not even a sound, while TryReset returns false.
            if (_actionCooldown.TryReset()) {
                GrenadeSettings grenadeSettings = new GrenadeSettings(playerPosition) {
                    DamageTargetType = DamageTargetType.EnemyAndProp
                };
                wp.World.Create(new Sound() {
                    SoundEffect = TriggerSound,
                    PlayEffect = true,
                    Is3D = true,
                    SourcePosition = grenadeSettings.SpawnPosition
                });
                wp.Archetype.Grenade.CreateByTargetPosition(playerPosition, cursorPosition, grenadeSettings);
            }
        }
        public void OnPress(GameTime gameTime, Microsoft.Xna.Framework.Vector3 playerPosition, Microsoft.Xna.Framework.Vector3 cursorPosition, float pressedSince) {
            // The remaining cooldown is passed along with how long the button has been held, so
            // the helper can take both into account when drawing.
            TrajectoryHelper.DisplayTrajectory(gameTime, wp, playerPosition, cursorPosition, pressedSince, _actionCooldown.TimeRemaining);
        }
        public void UpdateCooldown(GameTime gameTime) {
            // Elapsed frame time in seconds, e.g. about 0.0167 at 60 frames per second, is
            // subtracted from the cooldown.
            var totalSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _actionCooldown.Reduce(totalSeconds);
        }

        public InventoryActionType Type() {
            return _type;
        }
        public void LoadContent(ContentManager cm) {
            _sprite = cm.Load<Texture2D>("Models/Inventory/ananade");
        }
    }
}
