/*
 * Drives a flamethrower on player entities through Arch ECS queries. Trigger first gives every
 * Player entity that lacks one a FlameThrower component. It then aims every player's flamethrower
 * at the cursor, capped at 20 units away, and sets RemainingFiringMillis to 100. Untrigger sets
 * that value to 0, and Update calls Untrigger whenever the fight inventory is hidden, so leaving
 * that inventory stops the flame. The positions passed in are used only by Trigger.
 */
using BrivaRix.Components;
using Microsoft.Extensions.Configuration;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Weapons;
using BrivaRix.Systems;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static BrivaRix.Inventory.InventoryActionConfiguration;
using Arch.Buffer;
using Arch.Core.Extensions;
using Arch.Core;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace BrivaRix.Inventory {
    public class FlameThrowerInventoryAction : InventoryAction, RevokableInventoryAction, Updateable, Loadable {
        private WorldProvider wp;
        CommandBuffer cmd;
        /// <summary>
        /// Never assigned here, so Type() returns the enum's default value.
        /// </summary>
        private InventoryActionType _type;
        private Texture2D _sprite;
        private FlameThrowerActionConfiguration _config => wp.StateManager.State.Stats.FlameThrowerActionConfiguration;
        public FlameThrowerInventoryAction(WorldProvider wp) {
            this.wp = wp;
            cmd = new(Core.BufferSize);
        }

        public Texture2D Sprite => _sprite;
        public SoundEffectEnum TriggerSound => SoundEffectEnum.RevolverShot;
        public Keys? Shortcut { get; set; }
        public bool Available => _config.Available;
        public string Name() {
            return _config.ActionName;
        }

        public void Update(GameTime gameTime) {
            // Runs on every update in which the fight inventory is hidden, not only once when it
            // closes.
            if (!wp.ShowFightInventory) {
                // Untrigger ignores its position arguments, so zero vectors are passed.
                Untrigger(gameTime, Vector3.Zero, Vector3.Zero);
            }
        }

        public Microsoft.Xna.Framework.Color CursorColor { get; set; } = Microsoft.Xna.Framework.Color.Red;
        public BrivaRix.Components.Rendering.NamedMesh CursorMesh { get; set; } = BrivaRix.Components.Rendering.NamedMesh.AimCircle;

        public void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition) {
            // Maximum distance of the aim point from the player.
            const float range = 20f;
            void StartFiring(Entity me, ref Player p, ref FlameThrower ft) {
                var direction = (cursorPosition - playerPosition);
                // Example: player at (0,0,0) and cursor at (30,0,40) give length 50, which is at
                // least 20. The direction normalizes to (0.6,0,0.8) and scales to (12,0,16), so
                // the target becomes (12,0,16). A cursor closer than 20 units is used as is.
                if (direction.Length() >= range) {
                    direction.Normalize();
                    direction = direction * range;
                }
                ft.Target = playerPosition + direction;
                // Each Trigger sets this back to 100.
                ft.RemainingFiringMillis = 100;
            }
            // WithNone<FlameThrower> restricts the add to players that have no component yet, so
            // repeated triggers never add it twice. The query below then finds every player.
            wp.World.Add<FlameThrower>(new QueryDescription().WithAll<Player>().WithNone<FlameThrower>(), new FlameThrower());
            // Applies to every entity with both Player and FlameThrower, so all such players get
            // the same target.
            wp.World.Query(new QueryDescription().WithAll<Player, FlameThrower>(), (Entity me, ref Player p, ref FlameThrower ft) => StartFiring(me, ref p, ref ft));
        }

        public void OnPress(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince) {
        }

        public InventoryActionType Type() {
            return _type;
        }

        public void Untrigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition) {
            // Static local function; it captures nothing and only zeroes the remaining firing
            // time.
            static void StopFiring(Entity me, ref Player p, ref FlameThrower ft) {
                ft.RemainingFiringMillis = 0;
            }
            wp.World.Query(new QueryDescription().WithAll<Player, FlameThrower>(), (Entity me, ref Player p, ref FlameThrower ft) => StopFiring(me, ref p, ref ft));
        }

        public void LoadContent(ContentManager cm) {
            _sprite = cm.Load<Texture2D>("Models/Inventory/pyropole");
        }
    }
}
