/*
 * A turret build action whose own parts are the Tene turret archetype, its sprite path, a fixed
 * name and an availability flag read from the Tene tower stats in the game state.
 */
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Inventory;
public class TeneTurretInventoryAction : TurretInventoryAction
{

    private WorldProvider wp;
    public override string Name()
    {
        return "Tene-Turret";
    }

    public TeneTurretInventoryAction(WorldProvider wp) : base(wp)
    {
        this.wp = wp;
    }

    protected override void BuildTurret(GridPosition position, int buildCost)
    {
        // Hands the chosen grid cell and build cost straight to the archetype factory.
        wp.Archetype.Tower.CreateTeneTurret(position, buildCost);
    }

    protected override string SpriteFile => "Models/Inventory/tenetower";
    private InventoryActionConfiguration.TowerActionConfiguration _config =>
        wp.StateManager.State.Stats.TeneTowerActionConfiguration;

    public override bool Available => _config.Available;
}
