/*
 * A jump request with a target position and a Ready flag, stored in IntermediateLevelIntent's
 * JumpIntent slot.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Enemies.Intents;

public struct JumpIntent
{
    public Vector3 TargetPosition;
    public bool Ready;
}
