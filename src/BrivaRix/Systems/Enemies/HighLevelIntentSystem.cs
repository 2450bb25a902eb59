using System;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using Microsoft.Xna.Framework;
using GameTime = Microsoft.Xna.Framework.GameTime;

namespace BrivaRix.Systems.Enemies;

/// <summary>
/// Takes care of adding an intent component (different from cooldown) to the newly created enemies
/// </summary>
public class HighLevelIntentSystem : Updateable
{
    private WorldProvider wp;

    public HighLevelIntentSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(GameTime gt)
    {
        // Components are queued instead of added inside the queries, because adding one moves the
        // entity to another archetype while it is being iterated.
        var cmd = new CommandBuffer();
        // first add the intent component to all those enemies without it
        var queryDescription = new QueryDescription().WithAll<Enemy>().WithNone<HighLevelIntent>();
        wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy) =>
        {
            cmd.Add(entity, new HighLevelIntent());
            Console.WriteLine("Adding HighLevelIntent to enemy");
        });

        // then add the intermediate intent component to all those enemies without it
        queryDescription = new QueryDescription().WithAll<Enemy>().WithNone<IntermediateLevelIntent>();
        wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy) =>
        {
            cmd.Add(entity, new IntermediateLevelIntent());
            Console.WriteLine("Adding IntermediateLevelIntent to enemy");
        });

        // finally play it back
        cmd.Playback(wp.World, true);
        
        // and make decisions regarding high level intent for those enemies who just have it as none (intent)
        queryDescription = new QueryDescription().WithAll<Enemy, HighLevelIntent>();
        // This runs after playback, so enemies that just got the component are decided in the same
        // frame.
        wp.World.Query(in queryDescription, (Entity entity, ref Enemy enemy, ref HighLevelIntent hli) =>
        {
            if (hli.IntentType != HighLevelIntentType.None) //just to avoid making a decision btwn none and none 
            {
                return;
            }
            
            // Next(1, 100) returns 1 to 99, so 14 of those 99 values choose Player.
            if (wp.Random.Next(1, 100) < 15)
            {
                // 15% chance to sacrifice yourself to the void in hopes of hitting the player
                hli.IntentType = HighLevelIntentType.Player;
            }
            else
            {
                hli.IntentType = HighLevelIntentType.Core;
            }

            // The level checks run after the roll and override it. Leaving None on the menu level
            // means the entity is rolled again next frame.
            if (wp.Level is MainMenuBackgroundLevel)
            {
                hli.IntentType = HighLevelIntentType.None;
            }

            if (wp.Level is CinematicLevel)
            {
                hli.IntentType = HighLevelIntentType.Core;
            }
        });
    }
}
