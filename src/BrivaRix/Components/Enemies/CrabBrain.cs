/*
 * Crab enemy state holding a single frame counter, FramesSinceLegMove.
 */
using Arch.Core;
using BrivaRix.Components.FSM;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;

namespace BrivaRix.Components.Enemies;

public struct CrabBrain
{
  public int FramesSinceLegMove;
}
