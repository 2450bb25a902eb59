/*
 * Handles inventory input each frame. It picks the active slot from the scroll wheel or number
 * keys, matches cursor entities to the active action's color and mesh, and fires actions from the
 * left mouse button and keyboard shortcuts. It compares the current inventory and active index
 * with those of the previous frame. From that it resets TimeSinceSwap, plays a selection sound,
 * and blocks a mouse press that began before an inventory switch.
 */
using System;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Scripts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace BrivaRix.Systems;

public class InventorySystem : Updateable, Drawable
{
    private WorldProvider wp;
    private CommandBuffer _cmd;

    /// <summary>
    /// Holds the inventory seen when the last full Update ended; it is compared with the current
    /// one to detect a switch.
    /// </summary>
    private Inventory previousInventory;
    /// <summary>
    /// True while a left press that was already down at an inventory switch is still held; mouse
    /// triggers are skipped until the button is released.
    /// </summary>
    private bool stillPressingSinceLastInventory;
    public InventorySystem(WorldProvider wp)
    {
        this.wp = wp;
        _cmd = new CommandBuffer(Core.BufferSize);
    }

    public void Draw(GameTime gameTime)
    {
    }

    public void Update(GameTime gameTime)
    {
        // Taken before the scroll wheel and number keys can change it, so the end of Update can
        // tell whether the slot moved.
        int prevActiveIndex = wp.StateManager.CurrentInventory().activeIndex;
        MouseState currentMouseState = wp.InputManager.GetViewportMouseState();
        MouseState previousMouseState = wp.InputManager.GetPreviousViewportMouseState();
        
        if (currentMouseState.LeftButton == ButtonState.Released)
        {
            stillPressingSinceLastInventory = false;
        }

        // Runs after the release check, so a button held across a switch is blocked even on the
        // frame of the switch.
        if (wp.StateManager.CurrentInventory() != previousInventory && previousMouseState.LeftButton == ButtonState.Pressed)
        {
            stillPressingSinceLastInventory = true;
        }

        // With no actions, the rest of Update does not run, so previousInventory and TimeSinceSwap
        // keep their values this frame.
        if (wp.StateManager.CurrentInventory().actions.Count == 0)
            return;

        // Over the inventory UI element, the global mouse state drives scrolling and clicks
        // instead of the viewport state.
        if(wp.IngameUI.isMouseOverUI && wp.IngameUI.IsMouseOverUiEntity(wp.IngameUI.Inventory))
        {
            currentMouseState = wp.InputManager.GetGlobalMouseState();
            previousMouseState = wp.InputManager.GetPreviousGlobalMouseState();
        }
        var scroll = currentMouseState.ScrollWheelValue - previousMouseState.ScrollWheelValue;
        // One wheel notch is 120 units. The sign is flipped and the result truncated, so +120
        // gives -1, -240 gives 2 and +60 gives 0.
        scroll = (int) (-scroll/120.0f);
        
        var currentKeyboardState = wp.InputManager.GetViewportKeyboardState();
        var previousKeyboardState = wp.InputManager.GetPreviousViewportKeyboardState();
        
        if(!currentKeyboardState.IsKeyDown(Keys.LeftShift))
            wp.StateManager.CurrentInventory().ShiftActive(scroll);

        // D1 to D9 map to indices 0 to 8. If several keys are held, the highest wins because it is
        // written last.
        for (var key = Keys.D1; key < Keys.D9 + 1; key++)
        {
            if(currentKeyboardState.IsKeyDown(key))
                wp.StateManager.CurrentInventory().activeIndex = key - Keys.D1;
        }

        // Both inventories advance every frame, whichever one is current.
        wp.StateManager.State.AttackInventory.Update(gameTime);
        wp.StateManager.State.BuildInventory.Update(gameTime);
        var query = new QueryDescription().WithAll<NamedMesh, MeshColor, Cursor>();
        wp.World.Query(query, (Entity e, ref NamedMesh mesh, ref MeshColor color, ref BrivaRix.Components.Cursor c) =>
        {
            var activeAction = wp.StateManager.CurrentInventory().ActiveAction();
            color.Color = activeAction.CursorColor;

            // The mesh swap is queued and applied by the playback below, while the color is
            // written in place.
            if (activeAction.CursorMesh != mesh)
            {
                _cmd.Set(e, activeAction.CursorMesh);
            }
        });
        _cmd.Playback(wp.World);

        // Mouse and shortcut triggers need the pointer off the UI, one of the two inventories
        // shown and one of them enabled.
        if(!wp.IngameUI.isMouseOverUI)
        if(wp.ShowBuildInventory || wp.ShowFightInventory)
        if(wp.BuildInventoryEnabled || wp.FightInventoryEnabled){
            var activeAction = wp.StateManager.CurrentInventory().ActiveAction();

            if (!stillPressingSinceLastInventory)
            {
                // Hold-type actions (TriggerOnRelease false) fire on every frame the button is
                // down and are untriggered on the release edge. Release-type actions get
                // TriggerOnPressAction on every held frame and fire once on the release edge.
                if (!activeAction.TriggerOnRelease() && currentMouseState.LeftButton == ButtonState.Pressed)
                {
                    wp.StateManager.CurrentInventory().TriggerAction(gameTime, wp);
                }
                else if(activeAction.TriggerOnRelease() && currentMouseState.LeftButton == ButtonState.Released && previousMouseState.LeftButton == ButtonState.Pressed)
                {
                    wp.StateManager.CurrentInventory().TriggerAction(gameTime, wp);
                }
                else if(!activeAction.TriggerOnRelease() && currentMouseState.LeftButton == ButtonState.Released && previousMouseState.LeftButton == ButtonState.Pressed)
                {
                    wp.StateManager.CurrentInventory().UntriggerAction(gameTime, wp);
                }
                else if(activeAction.TriggerOnRelease() && currentMouseState.LeftButton == ButtonState.Pressed)
                {
                    wp.StateManager.CurrentInventory().TriggerOnPressAction(gameTime, wp);
                }
            }
            // Shortcuts
            foreach (var (key, action) in wp.StateManager.CurrentInventory().Shortcuts)
            {
                foreach (var inventoryAction in action)
                {
                    if (!inventoryAction.TriggerOnRelease() && currentKeyboardState.IsKeyDown(key))
                    {
                        wp.StateManager.CurrentInventory().TriggerAction(gameTime, wp, inventoryAction, shortcut: true);
                    }else if(inventoryAction.TriggerOnRelease() && currentKeyboardState.IsKeyUp(key) && previousKeyboardState.IsKeyDown(key))
                    {
                        wp.StateManager.CurrentInventory().TriggerAction(gameTime, wp, inventoryAction);
                    }else if(inventoryAction.TriggerOnRelease() && currentKeyboardState.IsKeyDown(key))
                    {
                        wp.StateManager.CurrentInventory().TriggerOnPressAction(gameTime, wp, inventoryAction);
                    }
                }
            }
        }

        // A slot change restarts TimeSinceSwap and spawns a one-off, non-3D selection Sound
        // entity; otherwise the timer adds the frame time.
        if (wp.StateManager.CurrentInventory().activeIndex != prevActiveIndex)
        {
            wp.StateManager.CurrentInventory().TimeSinceSwap =  0;
            wp.World.Create(new Sound
            {
                SoundEffect = SoundEffectEnum.InventorySelect,
                PitchRandomVariation = new Tuple<float, float>(-0.1f, 0.1f),  // Random pitch variation
                PlayEffect = true,
                Is3D = false
            });
        }
        else
        {
            if(wp.StateManager.CurrentInventory() != null)
                wp.StateManager.CurrentInventory().TimeSinceSwap += gameTime.GetDeltaTime();
        }

        // Switching inventories also zeroes the timer of the inventory that was left.
        if (previousInventory != null && previousInventory != wp.StateManager.CurrentInventory())
        {
            previousInventory.TimeSinceSwap = 0;
        }
        
        previousInventory = wp.StateManager.CurrentInventory();
    }
}
