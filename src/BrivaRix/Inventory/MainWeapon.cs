/*
 * Base class for magazine-fed guns. Subclasses supply shot spacing, reload time, magazine size,
 * availability, name and reload sound. A single Cooldown object times both shots and reloads, and
 * its TimeTotal marks which phase it is in. Reload switches it to ReloadCooldown, and
 * UpdateCooldown switches it back to Cooldown and refills the magazine when that phase ends.
 * Outside the fight phase of a wave level, Update keeps the weapon full and ready. _actionCooldown
 * is not created in this class and must be set before Trigger, Update or UpdateCooldown run.
 */
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Time;
using static BrivaRix.Inventory.InventoryActionConfiguration;
using BrivaRix.Systems;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.Inventory {
    public abstract class MainWeapon : InventoryAction, InventoryCooldown, Loadable, Updateable {
        protected WorldProvider wp;
        protected Cooldown _actionCooldown;
        protected int _shotsFired;
        protected float _inaccuracy;
        protected Texture2D _sprite;
        protected InventoryActionType _type;
        public abstract float Cooldown { get; }
        public abstract float ReloadCooldown { get; }
        /// <summary>
        /// Example: magazine of 6 with 4 fired leaves 2.
        /// </summary>
        public int ShotsRemaining => MagazineSize - _shotsFired;
        protected abstract int MagazineSize { get; }
        public Texture2D Sprite => _sprite;
        public virtual SoundEffectEnum? TriggerSound => SoundEffectEnum.RevolverShot;
        /// <summary>
        /// Defaults to R, which TriggerShortcut uses for a manual reload.
        /// </summary>
        public Keys? Shortcut { get; set; } = Keys.R;
        /// <summary>
        /// Explicit interface property exposing the shared shot and reload cooldown.
        /// </summary>
        Cooldown InventoryCooldown.ActionCooldown => _actionCooldown;
        public abstract bool Available { get; }
        public Microsoft.Xna.Framework.Color CursorColor { get; set; } = Microsoft.Xna.Framework.Color.Red;
        public BrivaRix.Components.Rendering.NamedMesh CursorMesh { get; set; } = BrivaRix.Components.Rendering.NamedMesh.AimCircle;
        public abstract SoundEffectEnum ReloadSound { get; }
        InventoryActionType InventoryAction.Type() {
            return _type;
        }

        public abstract string Name();

        public virtual void Trigger(GameTime gameTime, Microsoft.Xna.Framework.Vector3 playerPosition, Microsoft.Xna.Framework.Vector3 cursorPosition) {
            // While a reload is running the cooldown is not ready, so shots are refused until it
            // ends.
            if (_actionCooldown.TryReset()) {
                PlayerSettings playerSettings = wp.StateManager.State.Stats.PlayerSettings;
                GridPosition position = wp.Camera.GetMouseWorldGridPosition();
                Microsoft.Xna.Framework.Vector2 mousePosition = wp.Camera.GetMouseWorldPosition();
                // Any enemy on the grid cell under the mouse is passed as the shot's target.
                Entity target = wp.GetEnemy(position);
                wp.Archetype.Shot.CreateShot(new() {
                    X = playerPosition.X,
                    Y = playerPosition.Z
                }, playerSettings.AttackRange, playerSettings.AttackStrength, mousePosition, target, DamageTargetType.EnemyAndProp, _inaccuracy, TriggerSound);
                _shotsFired++;
                // Example: with a magazine of 6, the sixth shot brings _shotsFired to 6 and a
                // reload starts at once.
                if (_shotsFired >= MagazineSize) {
                    Reload();
                }
            }
        }

        void InventoryAction.TriggerShortcut(GameTime gameTime, Microsoft.Xna.Framework.Vector3 playerPosition, Microsoft.Xna.Framework.Vector3 cursorPosition) {
            // A manual reload needs a ready cooldown and this weapon being the current inventory's
            // active action. The ready check also means it cannot restart a reload already in
            // progress.
            if (_actionCooldown.Ready() && wp.StateManager.CurrentInventory().ActiveAction() == this) {
                // A full magazine is not reloaded.
                if (_shotsFired == 0) {
                    return;
                }
                Reload();
            }
        }
        protected void Reload() {
            Microsoft.Xna.Framework.Vector3 playerPosition = Microsoft.Xna.Framework.Vector3.Zero;
            // Takes the position of the last Player entity with a Transform; with none found, the
            // sound plays at the origin.
            wp.World.Query(new QueryDescription().WithAll<Transform, Player>(), (Entity me, ref Transform tf, ref Player p) => {
                playerPosition = tf.Position;
            });

            wp.World.Create(new Sound() {
                SoundEffect = ReloadSound,
                PlayEffect = true,
                Is3D = true,
                SourcePosition = playerPosition
            });
            // The end of a reload is recognised only by TimeTotal equalling ReloadCooldown, so
            // this value marks the reload phase.
            _actionCooldown.TimeTotal = ReloadCooldown;
            _actionCooldown.Reset();
        }
        public void OnPress(GameTime gameTime, Microsoft.Xna.Framework.Vector3 playerPosition, Microsoft.Xna.Framework.Vector3 cursorPosition, float pressedSince) {
        }

        public void Update(GameTime gameTime) {
            // Runs on every update while a wave level is outside its fight state. It refills the
            // magazine, restores shot spacing and clears remaining time, which also ends any
            // reload in progress.
            if (wp.Level is WaveLevel level && level.State != LevelState.Fight) {
                _shotsFired = 0;
                _actionCooldown.TimeTotal = Cooldown;
                _actionCooldown.TimeRemaining = 0;
            }
        }

        public void UpdateCooldown(GameTime gameTime) {
            var totalSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _actionCooldown.Reduce(totalSeconds);
            // Example: ReloadCooldown 2 s and Cooldown 0.3 s. Once 2 s have been reduced, the
            // cooldown is ready with TimeTotal 2, so the magazine is refilled and the cooldown
            // switches back to 0.3 s before being reset.
            if (_actionCooldown.Ready() && _actionCooldown.TimeTotal == ReloadCooldown) {
                _shotsFired = 0;
                _actionCooldown.TimeTotal = Cooldown;
                _actionCooldown.Reset();
            }
        }
    }
}
