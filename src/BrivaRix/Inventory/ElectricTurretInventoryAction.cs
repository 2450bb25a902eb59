/*
 * Offers the electric turret as a placeable inventory action. Its turret-building hook creates the
 * turret through the tower archetype. Its availability is read from the current game state's stats
 * on every access.
 */
using System;
using BrivaRix.Components;
using BrivaRix.Systems;

namespace BrivaRix.Inventory
{
    public class ElectricTurretInventoryAction : TurretInventoryAction
    {
        private WorldProvider wp;
        public override string Name()
        {
            return "Electric Turret";
        }

        public ElectricTurretInventoryAction(WorldProvider wp) : base(wp)
        {
            this.wp = wp;
        }

        protected override void BuildTurret(GridPosition position, int buildCost)
        {
            Console.WriteLine("Building Electric Turret");
            // The build cost chosen by the caller is passed through unchanged, together with a
            // fixed third argument of 2f.
            wp.Archetype.Tower.CreateElectricTurret(position, buildCost, 2f);
        }

        protected override string SpriteFile => "Models/Inventory/electrictower";
        /// <summary>
        /// This is an expression-bodied property, so it looks up the state and stats again on each
        /// read and reflects any stats change right away.
        /// </summary>
        private InventoryActionConfiguration.TowerActionConfiguration _config => wp.StateManager.State.Stats.ElectricTowerActionConfiguration;
        public override bool Available => _config.Available;
    }
}
