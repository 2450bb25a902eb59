/*
 * Level contract in which most members have defaults: empty load, unload, pause and resume hooks,
 * time of day 0, both inventories hidden and disabled, no active battle, and building ranges
 * shown. Implementers must give only Name and Done, plus whatever Updateable requires.
 */
namespace BrivaRix
{
    using System.Collections.Generic;
    using GeonBit.UI.Entities;
    using Microsoft.Xna.Framework;

    public interface ILevel : Updateable
    {
        string Name { get; }
        void Load()
        {

        }

        void Unload()
        {

        }

        void OnPause() { }
        void OnResume() { }
        float GetTimeOfDay()
        {
            return 0.0f;
        }

        bool ShowBuildInventory => false;
        bool ShowFightInventory => false;

        bool BuildInventoryEnabled => false;
        bool FightInventoryEnabled => false;

        bool ActiveBattle => false;

        bool Done { get; }

        /// <summary>
        /// Builds a new empty list on every call.
        /// </summary>
        List<Entity> SpecificUI() => new List<Entity> { };
        bool ShowBuildingRanges => true;
    }


}
