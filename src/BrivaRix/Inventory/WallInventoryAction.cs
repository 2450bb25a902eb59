/*
 * Places a wall on the grid cell under the mouse and pays for it from the shared build resources.
 * Cost, availability and name come live from the wall configuration in the game state. Trigger
 * checks funds, or the debug debt setting, then checks that the floor is buildable and the cell is
 * free. It then deducts the cost, spawns a 3D sound entity at the player and asks the wall
 * archetype to create the wall. Sprite stays null until LoadContent has run.
 */
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.Inventory;

public class WallInventoryAction : InventoryAction, InventoryLabel, Loadable
{
    private WorldProvider wp;

    private string _label;
    private InventoryActionConfiguration.WallActionConfiguration _config => wp.StateManager.State.Stats.WallActionConfiguration;

    private Texture2D _sprite;
    public Texture2D Sprite => _sprite;
    public SoundEffectEnum TriggerSound => SoundEffectEnum.Brick;

    public WallInventoryAction(WorldProvider wp)
    {
        this.wp = wp;
        ((InventoryAction)this).Initialize();
    }
            
    public Keys? Shortcut { get; set; }
    public bool Available => _config.Available;

    public string Label => $"{_config.BuildCost}";

    public string Name()
    {
        return _config.ActionName;
    }

    private InventoryActionType _type = InventoryActionType.Build;
            
    public NamedMesh CursorMesh { get; set; } = NamedMesh.UntexturedCube;

    public Color CursorColor { get; set; } = Color.AliceBlue;

    public void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition)
    {
        // The cost is read once into a local, so the funds check, the deduction and the cost
        // passed to the archetype all use the same number.
        int buildCost = _config.BuildCost;
        if (buildCost <= wp.StateManager.State.BuildResources || 
            wp.Config.GetValue<bool>("Debug:AllowResourceDebt"))
        {
            GridPosition gridPosition = wp.Camera.GetMouseWorldGridPosition();

            // With no explicit fallback, a missing cell yields default(FloorType), which then goes
            // through the buildability check.
            FloorType floorType = wp.FloorTiles.GetValueOrDefault(gridPosition);
            if (!FloorTypeHelper.IsBuildable(floorType))
            {
                return;
            }

            // Check for existing defenses and do nothing if there is one there
            if (wp.OccupiedByPlayerStructure(gridPosition))
            {
                return;
            }

            // This runs only after both placement checks pass, so rejected clicks neither cost
            // resources nor play a sound.
            wp.StateManager.State.BuildResources -= buildCost;
            // Playing the sound means creating an ECS entity that a sound system consumes. The
            // pitch is varied at random between -0.5 and +0.4, and the sound is placed at the
            // player's position.
            wp.World.Create(new Sound
            {
                SoundEffect = TriggerSound,
                PitchRandomVariation = new Tuple<float, float>(-0.5f, 0.4f),
                PlayEffect = true,
                Is3D = true,
                SourcePosition = playerPosition
            });
            // The wall receives the player's position as well as the target cell and its cost.
            wp.Archetype.Wall.Create(playerPosition, gridPosition, buildCost);
        }
    }

    public void OnPress(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince)
    {
    }

    public InventoryActionType Type()
    {
        return _type;
    }

    public void UpdateLabel(GameTime gameTime)
    {
    }

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/wall");
    }
}
