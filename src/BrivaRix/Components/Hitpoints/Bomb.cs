/*
 * Explosive settings: a radius, damage, an explosion time, and flags for impact detonation,
 * particles and sound.
 */
using Arch.Core;

namespace BrivaRix.Components.Hitpoints;

public struct Bomb
{
  public int Radius;
  public int Damage;
  public int TimeOfExplosion;
  public bool ExplodeOnImpact;
  public bool NoParticles;
  public bool NoSound;
}
