/*
 * Draws a hotbar of the current inventory's actions along the bottom of the screen, together with
 * resource and health readouts and the name of the active action. Update rebuilds the bar on every
 * call. It clears the panel and creates a fresh ItemBox per action, filled from the action's
 * sprite, cooldown, shortcut, cost label and ammo. The active box is added last. The entity spans
 * the screen, so its hover state is overridden to mean hovering over a slot, which IngameUI relies
 * on.
 */
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Components.Time;
using BrivaRix.Inventory;
using BrivaRix.Systems;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.UI
{
    public class Inventory : Entity
    {
        WorldProvider _wp;

        /// <summary>
        /// Slot edge length as a fraction of the entity's pixel height.
        /// </summary>
        public static float InventorySlotSize = 0.1f;

        public Panel Panel { get; set; }
        public ResourceCount ResourceCount;
        public HealthBar Health;

        public Label ActionName;

        public Inventory(WorldProvider wp)
        {
            _wp = wp;
            // Set the size of the panel to cover the whole screen space
            Size = Vector2.Zero;
            Padding = new Vector2(13);

            Panel = new Panel(Vector2.Zero, PanelSkin.None, Anchor.TopLeft);
            Panel.Padding = Vector2.Zero;

            ResourceCount = new ResourceCount(_wp, new Vector2(0.2f, 0.05f));
            ResourceCount.SpaceBefore = new Vector2(0, 13);
            ResourceCount.ResourceLabel.Scale = 1f;
            this.AddChild(ResourceCount);

            Health = new HealthBar(_wp, new Vector2(0.2f, 0.05f));
            Health.HealthLabel.Scale = 1f;
            this.AddChild(Health);

            Anchor = Anchor.TopLeft;

            AddChild(Panel);

            ActionName = new Label("", Anchor.BottomCenter);
            ActionName.FillColor = Color.WhiteSmoke;
            ActionName.OutlineColor = Color.Black;
            ActionName.OutlineWidth = 1;
            ActionName.Scale = 1.2f;
            AddChild(ActionName);
        }

        public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
        {

            // Hidden in the main menu or when the world turns the inventory off; a hidden
            // inventory skips both the rebuild and the base update.
            Visible = !_wp.StateManager.InMainMenu() && _wp.ShowInventory;
            if (!Visible)
                return;

            const int borderwidth = 2;

            // Boxes from the previous frame are dropped and rebuilt, so no state set on them
            // carries over between frames.
            Panel.ClearChildren();

            var count = _wp.StateManager.CurrentInventory().actions.Count;
            var activeIndex = _wp.StateManager.CurrentInventory().activeIndex;

            var itemBoxes = new List<ItemBox>();

            var actions = _wp.StateManager.CurrentInventory().actions;

            if (count > 0)
            {
                // For example, an entity 1000 pixels tall gives 100-pixel slots.
                var size = (int)(CalcActualSizeInPixels(Size).Y * InventorySlotSize);

                ActionName.Visible = true;
                ActionName.Text = _wp.StateManager.CurrentInventory().ActiveAction().Name();
                // Offset one slot height upward so the name sits above the bar; it is hidden more
                // than three seconds after the last swap.
                ActionName.Offset = new Vector2(0, size);
                if (_wp.StateManager.CurrentInventory().TimeSinceSwap > 3f)
                    ActionName.Visible = false;

                for (int i = 0; i < count; i++)
                {
                    bool active = i == activeIndex;

                    // Centres the row on the bottom-center anchor. With three actions and
                    // 100-pixel slots, pos is -1.5, -0.5 and 0.5, giving x offsets of -103, -1 and
                    // 101, which are one slot plus the 2-pixel border apart.
                    var pos = i - count / 2f;
                    var x = size / 2 + (int)(pos * (size + borderwidth));
                    var offset = new Vector2(x, 0);

                    var itemBox = new ItemBox(_wp, new Vector2(size), Anchor.BottomCenter, offset);
                    itemBox.OutlineColor = Color.DimGray;
                    itemBox.FillColor = new Color(0, 0, 0, 64);
                    itemBox.BorderWidth = borderwidth;
                    itemBox.Padding = new Vector2(0, 5);

                    Texture2D sprite = actions[i].Sprite;
                    if (sprite == null)
                        itemBox.LabelText = actions[i].GetType().Name.Substring(0, 2);
                    else
                        itemBox.Texture = sprite;

                    if (actions[i] is InventoryCooldown cooldown)
                    {
                        itemBox.Cooldown = cooldown.ActionCooldown;
                        itemBox.CooldownOverlay.Visible = true;

                        if (actions[i] is MainWeapon weapon)
                        {
                            // For a main weapon, the overlay is hidden while the cooldown's total
                            // time equals the weapon's own Cooldown value.
                            if (cooldown.ActionCooldown.TimeTotal == weapon.Cooldown)
                                itemBox.CooldownOverlay.Visible = false;
                        }
                    }

                    if (actions[i].Shortcut.HasValue)
                    {
                        itemBox.ShortcutLabelText = $"{actions[i].Shortcut.Value}";
                        if (actions[i] is MainWeapon)
                            itemBox.ShortcutLabel.Visible = false;
                    }

                    if (actions[i] is InventoryLabel label)
                    {
                        itemBox.CostLabel.StaticLabel = label.Label;
                        itemBox.CostLabel.Size = new Vector2(0, size / 5);
                        itemBox.CostLabel.Visible = true;
                    }

                    if(actions[i] is MainWeapon weapon2)
                    {
                        itemBox.Ammo.Count = weapon2.ShotsRemaining;
                        itemBox.Ammo.Size = new Vector2(0, size / 5);
                        itemBox.Ammo.Visible = true;
                    }

                    // The active box gets a thicker white border and is held back from the panel
                    // at this point.
                    if (active)
                    {
                        itemBox.BorderWidth = borderwidth + 2;
                        itemBox.OutlineColor = Color.White;
                    }
                    else
                    {
                        Panel.AddChild(itemBox);
                    }

                    itemBoxes.Add(itemBox);
                }

                // Adding the active box after the others puts it last in the panel's child order,
                // so its wider border is drawn over its neighbours.
                Panel.AddChild(itemBoxes[activeIndex]);
            }
            else
            {
                ActionName.Visible = false;
            }
            base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
            // Set after the base update so hover means being over a slot, not anywhere on the
            // screen-wide entity.
            _isMouseOver = itemBoxes.Any(box => box.IsMouseOver);
        }
    }
}
