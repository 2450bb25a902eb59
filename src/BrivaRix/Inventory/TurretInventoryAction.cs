/*
 * Places a turret on the grid cell under the mouse and pays for it from the shared build
 * resources. Cost, availability and name are read from the tower configuration in the game state
 * on every access, so upgrades that change it apply at once. Trigger checks funds, or a debug
 * setting that allows debt. It then checks that the floor is buildable and free, deducts the cost
 * and calls BuildTurret. Subclasses can override BuildTurret, Available, Name and SpriteFile to
 * reuse this flow for other structures.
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

public class TurretInventoryAction : InventoryAction, InventoryLabel, Loadable
{
    private WorldProvider wp;

    private string _label;
    /// <summary>
    /// This is a computed property rather than a cached copy, so it always reflects the current
    /// Stats object held by the state manager.
    /// </summary>
    private InventoryActionConfiguration.TowerActionConfiguration _config => wp.StateManager.State.Stats.TowerActionConfiguration;

    private Texture2D _sprite;
    public SoundEffectEnum TriggerSound => SoundEffectEnum.AnanadeThrow;
    public Texture2D Sprite => _sprite;

    public TurretInventoryAction(WorldProvider wp)
    {
        this.wp = wp;
        ((InventoryAction)this).Initialize();
    }
            
    public Keys? Shortcut { get; set; }
    public virtual bool Available => _config.Available;

    public string Label => $"{_config.BuildCost}";

    public virtual string Name()
    {
        return _config.ActionName;
    }

    public InventoryActionType _type = InventoryActionType.Build;
            
    public NamedMesh CursorMesh { get; set; } = NamedMesh.UntexturedCube;

    public Color CursorColor { get; set; } = Color.AliceBlue;

    /// <summary>
    /// This is the hook subclasses override to spawn a different structure. It runs only after the
    /// cost has already been deducted.
    /// </summary>
    protected virtual void BuildTurret(GridPosition position, int buildCost)
    {
        wp.Archetype.Tower.CreateTurret(position, buildCost);
    }

    public void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition)
    {
        // With the debt setting on, a cost of 50 against 40 resources still passes and leaves the
        // resources at -10.
        if (_config.BuildCost <= wp.StateManager.State.BuildResources ||
            wp.Config.GetValue<bool>("Debug:AllowResourceDebt"))
        {
            // Place turret in cursor position on the grid
            var gridPosition = wp.Camera.GetMouseWorldGridPosition();

            // A cell missing from FloorTiles counts as FloorType.None, and that value then goes
            // through the buildability check.
            var floorType = wp.FloorTiles.GetValueOrDefault(gridPosition, FloorType.None);
            if (!FloorTypeHelper.IsBuildable(floorType))
            {
                return;
            }

            // Check for existing defenses and do nothing if there is one there
            if (wp.OccupiedByPlayerStructure(gridPosition))
            {
                return;
            }

            // The cost is deducted only after both placement checks pass, so a rejected cell costs
            // nothing.
            wp.StateManager.State.BuildResources -= _config.BuildCost;

            BuildTurret(gridPosition, _config.BuildCost);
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

    /// <summary>
    /// LoadContent reads this path, so an override changes which texture the inventory slot shows.
    /// </summary>
    protected virtual string SpriteFile => "Models/Inventory/tower";

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>(SpriteFile);
    }
}
