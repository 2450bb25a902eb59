/*
 * Lets the player build a flame tower on the grid cell under the mouse, charged against the shared
 * build resources. Cost and availability are read live from the stats configuration, while the
 * name is fixed to "Flame Tower". Trigger checks funds or the debug debt flag, rejects unbuildable
 * or occupied cells, deducts the cost and asks the tower archetype to create a flamethrower tower.
 * No sound entity is created here, although TriggerSound is defined.
 */
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static BrivaRix.Inventory.InventoryActionConfiguration;
using Arch.Core.Extensions;

namespace BrivaRix.Inventory {
    public class FlameTowerInventoryAction : InventoryAction, InventoryLabel, Loadable {
        private WorldProvider wp;
        private string _label;
        private Texture2D _sprite;
        /// <summary>
        /// Reads the FlameTowerActionConfiguration slot of the current stats on every access.
        /// </summary>
        private TowerActionConfiguration _config => wp.StateManager.State.Stats.FlameTowerActionConfiguration;

        public SoundEffectEnum TriggerSound => SoundEffectEnum.AnanadeThrow;
        public Texture2D Sprite => _sprite;
        public Keys? Shortcut { get; set; }
        public bool Available => _config.Available;
        public Microsoft.Xna.Framework.Color CursorColor { get; set; } = Microsoft.Xna.Framework.Color.AliceBlue;
        public BrivaRix.Components.Rendering.NamedMesh CursorMesh { get; set; } = BrivaRix.Components.Rendering.NamedMesh.UntexturedCube;
        /// <summary>
        /// Shows the current build cost as text.
        /// </summary>
        public string Label => $"{_config.BuildCost}";

        public FlameTowerInventoryAction(WorldProvider wp) {
            // Set before Initialize so the interface member can reach the configuration through
            // wp.
            this.wp = wp;
            ((InventoryAction)this).Initialize();
        }

        public string Name() {
            return "Flame Tower";
        }
        /// <summary>
        /// Public field defaulting to Build, returned as is by Type().
        /// </summary>
        public InventoryActionType _type = InventoryActionType.Build;


        public void Trigger(GameTime gameTime, Microsoft.Xna.Framework.Vector3 playerPosition, Microsoft.Xna.Framework.Vector3 cursorPosition) {
            // BuildCost is read again at each use, so the check, deduction and archetype call each
            // see the configuration as it is at that moment. With the "Debug:AllowResourceDebt"
            // flag on, resources may go negative.
            if (wp.StateManager.State.BuildResources >= _config.BuildCost || wp.Config.GetValue<bool>("Debug:AllowResourceDebt")) {
                GridPosition position = wp.Camera.GetMouseWorldGridPosition();
                // Cells absent from FloorTiles are treated as FloorType.None.
                var floorType = wp.FloorTiles.GetValueOrDefault(position, FloorType.None);
                if (!floorType.IsBuildable()) {
                    return;
                }
                if (wp.OccupiedByPlayerStructure(position)) {
                    return;
                }
                // The cost is only taken after both tile checks have passed.
                wp.StateManager.State.BuildResources -= _config.BuildCost;
                // The build cost is passed on with the cell to the tower archetype.
                wp.Archetype.Tower.CreateFlamethrower(position, _config.BuildCost);
            }
        }

        public void OnPress(GameTime gameTime, Microsoft.Xna.Framework.Vector3 playerPosition, Microsoft.Xna.Framework.Vector3 cursorPosition, float pressedSince) {
        }

        public InventoryActionType Type() {
            return _type;
        }

        public void UpdateLabel(GameTime gameTime) {
        }

        public void LoadContent(ContentManager cm) {
            _sprite = cm.Load<Texture2D>("Models/Inventory/pyropoletower");
        }
    }
}
