/*
 * Lists the four enemy kinds; an Enemy component stores one of them in its Type field to record
 * which kind an entity is.
 */
using Arch.Core;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.FSM;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BrivaRix.Archetype;

public enum EnemyArchetypeType
{
    Crab,
    Splitter,
    GiorgoLaBomba,
    Seahorse,
}
