/*
 * Lets the player place an explosive barrel on the grid cell under the mouse, paid for from the
 * shared build resources. Cost, name and availability come from the state's stats configuration
 * each time they are read, so changes there take effect without rebuilding the action. Trigger
 * first checks funds, or a debug flag that allows debt. It then rejects unbuildable or occupied
 * tiles, and only after that deducts the cost, spawns a 3D sound at the player and has the barrel
 * archetype create the barrel. LoadContent must run before Sprite returns a texture.
 */
using BrivaRix.Components;
using Microsoft.Extensions.Configuration;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static BrivaRix.Inventory.InventoryActionConfiguration;
using Arch.Core.Extensions;
using Arch.Core;

namespace BrivaRix.Inventory {
    public class ExplosiveBarrelInventoryAction : InventoryAction, InventoryLabel, Loadable {
        private WorldProvider wp;
        private Texture2D _sprite;
        /// <summary>
        /// Computed on every access rather than cached, so it always reflects the current state's
        /// stats.
        /// </summary>
        private ExplosiveBarrelActionConfiguration _config => wp.StateManager.State.Stats.ExplosiveBarrelActionConfiguration;
        public Keys? Shortcut { get; set; }
        public SoundEffectEnum TriggerSound => SoundEffectEnum.Brick;
        protected virtual string SpriteFile => "Models/Inventory/barrelus_explodus";
        public bool Available => _config.Available;
        public Microsoft.Xna.Framework.Color CursorColor { get; set; } = Microsoft.Xna.Framework.Color.AliceBlue;
        public BrivaRix.Components.Rendering.NamedMesh CursorMesh { get; set; } = BrivaRix.Components.Rendering.NamedMesh.UntexturedCube;
        /// <summary>
        /// The slot label is just the build cost as text, e.g. a cost of 25 shows "25".
        /// </summary>
        public string Label => $"{_config.BuildCost}";
        public Texture2D Sprite => _sprite;
        /// <summary>
        /// Public field defaulting to Build; Type() returns it unchanged.
        /// </summary>
        public InventoryActionType _type = InventoryActionType.Build;

        /// <summary>
        /// wp is assigned before Initialize is called because the members read through _config
        /// dereference wp.
        /// </summary>
        public ExplosiveBarrelInventoryAction(WorldProvider wp) {
            this.wp = wp;
            ((InventoryAction)this).Initialize();
        }

        public string Name() {
            return _config.ActionName;
        }

        public InventoryActionType Type() {
            return _type;
        }

        public void Trigger(GameTime gameTime, Microsoft.Xna.Framework.Vector3 playerPosition, Microsoft.Xna.Framework.Vector3 cursorPosition) {
            // Read once so the funds check, the deduction and the value handed to the archetype
            // all use the same number within one call.
            int buildCost = _config.BuildCost;
            // With "Debug:AllowResourceDebt" set to true, placement goes ahead even when it drives
            // BuildResources below zero.
            if (wp.StateManager.State.BuildResources >= buildCost || wp.Config.GetValue<bool>("Debug:AllowResourceDebt")) {
                // The target cell comes from the camera's mouse position; the cursorPosition
                // argument is not used.
                GridPosition position = wp.Camera.GetMouseWorldGridPosition();
                // A cell missing from FloorTiles counts as FloorType.None and goes through the
                // same buildable check.
                var floorType = wp.FloorTiles.GetValueOrDefault(position, FloorType.None);
                if (!floorType.IsBuildable()) {
                    return;
                }
                if (wp.OccupiedByPlayerStructure(position)) {
                    return;
                }
                // Deduction happens only after both tile checks pass, so a rejected placement
                // costs nothing.
                wp.StateManager.State.BuildResources -= buildCost;
                wp.World.Create(new Sound() {
                    SoundEffect = TriggerSound,
                    PitchRandomVariation = new Tuple<float, float>(-.5f, .4f),
                    PlayEffect = true,
                    Is3D = true,
                    SourcePosition = playerPosition
                });
                // The build cost is passed along to the archetype together with the cell.
                wp.Archetype.ExplosiveBarrel.CreateBarrel(position, buildCost);
            }
        }

        public void LoadContent(ContentManager cm) {
            _sprite = cm.Load<Texture2D>(SpriteFile);
        }

        public void OnPress(GameTime gameTime, Microsoft.Xna.Framework.Vector3 playerPosition, Microsoft.Xna.Framework.Vector3 cursorPosition, float pressedSince) {
        }

        public void UpdateLabel(GameTime gameTime) {
        }
    }
}
