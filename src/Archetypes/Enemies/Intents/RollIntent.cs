using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Archetype.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Player;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using BrivaRix.Systems.Particles;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Enemies.Intents;

public struct RollIntent
{
    public Vector3 TargetPosition;
    public bool Ready;
    public float Speed;
}
