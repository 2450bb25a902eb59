/*
 * Per-leg crab state: a 2D foot target, an angle, a front or back phase, a side flag and a stored
 * squared distance.
 */
using Arch.Core.Extensions;
using BrivaRix.Components.Enemies.Intents;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Enemies;

public enum CrabLegState
{
  MovingFront,
  MovingBack
}
public struct CrabLeg
{
  public Vector2 FootTarget;
  public float Angle;
  public CrabLegState State;
  public bool Right;
  public float LastDist2;

}
