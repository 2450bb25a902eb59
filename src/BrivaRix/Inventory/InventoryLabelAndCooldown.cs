/*
 * Interfaces for inventory items: one exposes a text label and the other a Cooldown, each
 * refreshed by an update method that takes a GameTime.
 */
using BrivaRix.Components.FSM;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix;

public interface InventoryLabel
{
    public string Label { get; }
    public void UpdateLabel(GameTime gameTime);
}

public interface InventoryCooldown
{
    public Cooldown ActionCooldown { get; }
    public void UpdateCooldown(GameTime gameTime);
}
