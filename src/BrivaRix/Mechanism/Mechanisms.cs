/*
 * Declares an inventory action that can be reverted. Untrigger receives the game time along with
 * the player position and the cursor position as 3D vectors.
 */
using System;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.FSM;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Components.Weapons;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Environment = System.Environment;

namespace BrivaRix
{
    public interface RevokableInventoryAction
    {
        public void Untrigger(GameTime gameTime, Vector3 playerPosition, Vector3 cursorPosition);
    }
}
