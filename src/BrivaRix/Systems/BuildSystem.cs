/*
 * Runs once per update while the build inventory is both shown and enabled. It reads the mouse's
 * world grid cell and checks whether that cell lies inside the map dimensions.
 */
namespace BrivaRix.Systems;

using Arch.Buffer;
using Arch.Core.Extensions;
using Microsoft.Xna.Framework;

public class BuildSystem : Updateable
{
    private WorldProvider wp;
    private CommandBuffer cmd;
    public BuildSystem(WorldProvider wp)
    {
        this.wp = wp;
        // Command buffer sized by Core.BufferSize.
        this.cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Update(GameTime gameTime)
    {
        // Both flags must be true, or nothing else runs.
        if (!wp.ShowBuildInventory || !wp.BuildInventoryEnabled)
        {
            return;
        }

        var dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        var cursorPosition = wp.Camera.GetMouseWorldGridPosition();

        var isValidPlacement = wp.StateManager.State.MapDimensions.Contains(cursorPosition);
    }
}
