/*
 * Keeps every base core's maximum health equal to the configured base-core health in the current
 * stats. It rewrites the value on each Update, so a change in stats takes effect on the next
 * frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;

namespace BrivaRix.Systems.Hitpoints
{
    public class BaseCoreSystem : Updateable
    {
        private WorldProvider _wp;

        public BaseCoreSystem(WorldProvider wp)
        {
            _wp = wp;
        }

        public void Update(GameTime gameTime)
        {
            QueryDescription queryDescription = new QueryDescription().WithAll<Health, BaseCore>();
            _wp.World.Query(in queryDescription,
                (Entity e, ref Health health, ref BaseCore baseCore) =>
                {
                    // Only Max is overwritten. Current health is left as it is, even if it is now
                    // above the new maximum.
                    health.Max = _wp.StateManager.State.Stats.BaseCoreConfiguration.Health;
                }
            );
        }
    }
}
