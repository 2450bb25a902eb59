/*
 * Caches the grid cell of the player and of the base core each frame, by querying entities with a
 * Transform and the matching tag and projecting their X and Z coordinates onto the grid.
 */
using Arch.Core;
using Microsoft.Xna.Framework;
using BrivaRix.Components;

namespace BrivaRix.Systems;

public class Positions : Updateable
{
    private WorldProvider wp;
    public Positions(WorldProvider wp)
    {
        this.wp = wp;
    }

    public GridPosition Player
    {
        get;
        private set;
    }

    public GridPosition Core
    {
        get;
        private set;
    }

    public void Update(GameTime gt)
    {
        var playerQuery = new QueryDescription().WithAll<Transform, Player>();
        // If several entities match, the last one visited wins; if none match, the property keeps
        // its earlier value.
        wp.World.Query(playerQuery, (Entity e, ref Transform tf, ref Player pl) => {
            Player = new GridPosition(new Vector2(tf.Position.X, tf.Position.Z));
        });

        var baseCoreQuery = new QueryDescription().WithAll<Transform, BaseCore>();
        wp.World.Query(baseCoreQuery, (Entity e, ref Transform tf, ref BaseCore bc) =>
        {
            Core = new GridPosition(new Vector2(tf.Position.X, tf.Position.Z));
        });
    }
}
