/*
 * Holds an ordered list of inventory actions, a map from keys to the actions bound to them, and a
 * wrapping active index. The trigger methods find the cursor and player positions by querying the
 * world, clamp the cursor to within interactionRadius of the player, and pass both positions to an
 * action. Update forwards the frame time to every action's cooldown, label and update hooks.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrivaRix.Systems;

public class Inventory
{
    public float TimeSinceSwap { get; set; }
    public List<InventoryAction> actions = new List<InventoryAction>();
    /// <summary>
    /// One key can map to several actions, in the order they were added.
    /// </summary>
    public Dictionary<Keys, List<InventoryAction>> Shortcuts = new();
    private int _activeIndex;

    public int activeIndex
    {
        // Falls back to 0 when the stored index is past the end, for example after Clear.
        get => _activeIndex < actions.Count ? _activeIndex : 0;
        //This is to allow for proper wraparound
        set => _activeIndex = actions.Count == 0 ? 0 : (value % actions.Count + actions.Count) % actions.Count;
    }

    private float interactionRadius;

    /// <summary>
    /// interactionRadius is the furthest the cursor position passed to actions may be from the
    /// player.
    /// </summary>
    public Inventory(float interactionRadius)
    {
        this.interactionRadius = interactionRadius;
    }

    public void Clear()
    {
        actions.Clear();
        Shortcuts.Clear();
    }
    
    /// <summary>
    /// Ignores an action already in the list and throws ArgumentException for objects that are not
    /// InventoryAction. A non-null Shortcut appends the action to that key's list, creating the
    /// list if needed.
    /// </summary>
    public void AddItem(object obj)
    {
        if (obj is InventoryAction action)
        {
            if (actions.Contains(action))
            {
                return;
            }
            actions.Add(action);
            if (action.Shortcut != null)
            {
                if(Shortcuts.ContainsKey(action.Shortcut.Value))
                {
                    Shortcuts[action.Shortcut.Value].Add(action);
                }
                else
                {
                    Shortcuts.Add(action.Shortcut.Value, new(){action});
                }
            }
        }
        else
        {
            throw new ArgumentException("Passed item does not implement the InventoryAction interface");
        }
    }

    /// <summary>
    /// Returns null when there are no actions.
    /// </summary>
    public InventoryAction ActiveAction()
    {
        if (actions.Count == 0)
        {
            return null;
        }

        return actions[activeIndex];
    }

    /// <summary>
    /// Taking amount % Count first keeps the sum non-negative. With 4 actions, index 0 and amount
    /// -5: -5 % 4 = -1, and (0 − 1 + 4) % 4 = 3. With 0 or 1 action it does nothing.
    /// </summary>
    public void ShiftActive(int amount)
    {
        if (actions.Count > 1)
        {
            _activeIndex = (_activeIndex + amount % actions.Count + actions.Count) % actions.Count;
        }
    }

    public void TriggerAction(GameTime gameTime, WorldProvider wp, InventoryAction action, bool shortcut = false)
    {
        var dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        var roundedWorldPos = wp.Camera.GetMouseWorldGridPosition().ToVector2();
        
        Vector3 cursorPosition = new Vector3(0,0,0);
        Vector3 playerPosition = new Vector3(0,0,0);
        // When several entities match, the last one visited wins. With none, the position stays at
        // the origin.
        wp.World.Query(new QueryDescription().WithAll<Transform, Cursor>(), (Entity e, ref Transform tf, ref Cursor c) =>
        {
            cursorPosition = tf.Position;
        });
        wp.World.Query(new QueryDescription().WithAll<Transform, Player>(), (Entity me, ref Transform tf, ref Player p) =>
        {
            playerPosition = tf.Position;
        });
        
        // Pulls the cursor back onto the radius along the player–cursor direction. With radius 2,
        // the player at the origin and the cursor at (3,0,4), distance 5 becomes (1.2,0,1.6).
        if (Vector3.Distance(cursorPosition, playerPosition) > interactionRadius)
        {
            cursorPosition = playerPosition + interactionRadius * (cursorPosition - playerPosition).Normalized();
        }

        // Shortcut use calls TriggerShortcut instead of Trigger.
        if (shortcut)
        {
            action.TriggerShortcut(gameTime, playerPosition, cursorPosition);
            return;
        }
        action.Trigger(gameTime, playerPosition, cursorPosition);
    }
    
    /// <summary>
    /// Uses the same lookup and clamp as TriggerAction, then calls OnPress with a fixed 0.5f.
    /// </summary>
    public void TriggerOnPressAction(GameTime gameTime, WorldProvider wp, InventoryAction action)
    {
        var dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        var roundedWorldPos = wp.Camera.GetMouseWorldGridPosition().ToVector2();
        
        Vector3 cursorPosition = new Vector3(0,0,0);
        Vector3 playerPosition = new Vector3(0,0,0);
        wp.World.Query(new QueryDescription().WithAll<Transform, Cursor>(), (Entity e, ref Transform tf, ref Cursor c) =>
        {
            cursorPosition = tf.Position;
        });
        wp.World.Query(new QueryDescription().WithAll<Transform, Player>(), (Entity me, ref Transform tf, ref Player p) =>
        {
            playerPosition = tf.Position;
        });
        
        if (Vector3.Distance(cursorPosition, playerPosition) > interactionRadius)
        {
            cursorPosition = playerPosition + interactionRadius * (cursorPosition - playerPosition).Normalized();
        }

        action.OnPress(gameTime, playerPosition, cursorPosition, 0.5f);
    }

    public void TriggerAction(GameTime gameTime, WorldProvider wp)
    {        
        if (ActiveAction() is not null)
        {
            TriggerAction(gameTime, wp, ActiveAction());
        }
    }
    
    public void TriggerOnPressAction(GameTime gameTime, WorldProvider wp)
    {        
        if (ActiveAction() is not null)
        {
            TriggerOnPressAction(gameTime, wp, ActiveAction());
        }
    }
    
    /// <summary>
    /// Runs only for revokable actions. It moves the cursor entity toward the mouse grid cell, with
    /// the grid's Y on world Z and height 0, and does not clamp to the radius.
    /// </summary>
    public void UntriggerAction(GameTime gameTime, WorldProvider wp)
    {
        if (ActiveAction() is RevokableInventoryAction)
        {
            var dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            var roundedWorldPos = wp.Camera.GetMouseWorldGridPosition().ToVector2();
            
            Vector3 cursorPosition = new Vector3(0,0,0);
            Vector3 playerPosition = new Vector3(0,0,0);
            wp.World.Query(new QueryDescription().WithAll<Transform, Cursor>(), (Entity e, ref Transform tf, ref Cursor c) =>
            {
                // Moves 10·dt of the remaining distance per update, about one sixth at 60 updates
                // per second.
                tf.Position = Vector3.Lerp(tf.Position, new Vector3() { X = roundedWorldPos.X, Y = 0, Z = roundedWorldPos.Y }, 10f * dt);
                cursorPosition = tf.Position;
            });
            wp.World.Query(new QueryDescription().WithAll<Transform, Player>(), (Entity me, ref Transform tf, ref Player p) =>
            {
                playerPosition = tf.Position;
            });

            ((RevokableInventoryAction)ActiveAction()).Untrigger(gameTime, playerPosition, cursorPosition);

        }
    }

    public void Update(GameTime gameTime)
    {
        // An action may implement several of these interfaces. Its hooks then run in the order
        // cooldown, label, update.
        foreach (InventoryAction action in actions)
        {
            if (action is InventoryCooldown inventoryCooldown)
            {
                inventoryCooldown.UpdateCooldown(gameTime);
            }

            if (action is InventoryLabel inventoryLabel)
            {
                inventoryLabel.UpdateLabel(gameTime);
            }

            if (action is Updateable updateable)
            {
                updateable.Update(gameTime);
            }
        }
    }
}
