/*
 * Builds one instance of every inventory action against the shared WorldProvider and indexes them
 * by their runtime class name, e.g. "GrenadeInventoryAction". Initialize and LoadContent pass
 * through to each action in list order. Only actions that implement Loadable get content.
 */
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace BrivaRix.Inventory {
    public class InventoryActions : Loadable {
        private WorldProvider _wp;
        /// <summary>
        /// Fixed list of every action; it also sets the order in which they are initialised and
        /// loaded.
        /// </summary>
        private readonly List<InventoryAction> _availableActions;
        /// <summary>
        /// Keyed by the concrete class name, so lookups need the exact type name string.
        /// </summary>
        public Dictionary<string, InventoryAction> Actions { get; private set; }

        public InventoryActions(WorldProvider wp)
        {
            _wp = wp;
            _availableActions = [
                new ShotInventoryAction(_wp),
                new RifleInventoryAction(_wp),
                new ShotgunInventoryAction(_wp),
                new GrenadeInventoryAction(_wp),
                new PomeGrenadeInventoryAction(_wp),
                new SlimeNadeInventoryAction(_wp),
                new MissileInventoryAction(_wp),
                new FlameThrowerInventoryAction(_wp),
                new GustavInventoryAction(_wp),
                new WallInventoryAction(_wp),
                new TurretInventoryAction(_wp),
                new TeneTurretInventoryAction(_wp),
                new ElectricTurretInventoryAction(_wp),
                new FlameTowerInventoryAction(_wp),
                new ExplosiveBarrelInventoryAction(_wp),
                new RecycleInventoryAction(_wp),
                ];
            Actions = new();
            foreach (var action in _availableActions) {
                // Dictionary.Add throws ArgumentException on a repeated key, so two instances of
                // the same class in the list make construction fail.
                Actions.Add(action.GetType().Name, action);
            }
        }

        /// <summary>
        /// Re-runs each action's own Initialize, e.g. re-reading cooldowns from the current stats
        /// configuration.
        /// </summary>
        public void Initialize() {
            foreach (var action in _availableActions) {
                action.Initialize();
            }
        }

        public void LoadContent(ContentManager Content) {
            foreach (var action in _availableActions) {
                // Actions that do not implement Loadable are skipped.
                if (action is Loadable loadable) {
                    loadable.LoadContent(Content);
                }
            }
        }
    }
}
