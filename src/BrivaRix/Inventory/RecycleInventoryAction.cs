/*
 * Refunds and removes the refundable entities on the grid cell under the mouse, adding each one's
 * refund value to the shared build resources. Unlike the weapons, it has no cooldown and ignores
 * the player and cursor positions it is given.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Core.Extensions.Dangerous;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.Inventory;

public class RecycleInventoryAction : InventoryAction, Loadable
{
    private WorldProvider wp;
    private InventoryActionConfiguration.RecycleActionConfiguration _config =>
        wp.StateManager.State.Stats.RecycleActionConfiguration;

    public NamedMesh CursorMesh { get; set; } = NamedMesh.RecycleCursor;
    public Color CursorColor { get; set; } = Color.White;

    private InventoryActionType _type = InventoryActionType.Build;

    /// <summary>
    /// Reused across triggers to hold destroy commands until the query has finished.
    /// </summary>
    private CommandBuffer cmd = new CommandBuffer(Core.BufferSize);

    private Texture2D _sprite;

    public Texture2D Sprite => _sprite;
    public SoundEffectEnum TriggerSound => SoundEffectEnum.RevolverShot;
    public Keys? Shortcut { get; set; } = null;

    public bool Available => _config.Available;

    public RecycleInventoryAction(WorldProvider wp)
    {
        this.wp = wp;
    }
    public string Name()
    {
        return _config.ActionName;
    }

    public void Trigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition)
    {
        // The cell comes from the camera's mouse position, not from cursorPosition.
        var worldGridPos = wp.Camera.GetMouseWorldGridPosition();
        var query = new QueryDescription().WithAll<GridPosition, Refundable>();
        wp.World.Query(in query, (Entity e, ref GridPosition gridPos, ref Refundable re) =>
        {
            // Every entity on that cell is refunded, so two stacked entities both return their
            // value; an empty cell changes nothing.
            if (gridPos == worldGridPos)
            {
                wp.StateManager.State.BuildResources += re.Value;
                cmd.Destroy(e);
            }
        });
        // Applies the recorded destroys after iteration, so entities are removed only once the
        // query over them is done.
        cmd.Playback(wp.World, true);
    }

    public void OnPress(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition, float pressedSince)
    {

    }

    public InventoryActionType Type()
    {
        return _type;
    }

    public void LoadContent(ContentManager cm)
    {
        _sprite = cm.Load<Texture2D>("Models/Inventory/recycle");
    }

}
