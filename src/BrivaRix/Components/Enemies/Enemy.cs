/*
 * Core enemy component: a name, separate movement and attack cooldowns, an attack strength, a
 * Smort value, and the EnemyArchetypeType that says which of the four kinds it is.
 */
using System;
using Arch.Core;
using BrivaRix.Archetype;
using BrivaRix.Components.Enemies.Intents;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Enemies;

public struct Enemy
{
    public string Name;
    public Cooldown MovementCooldown;
    public Cooldown AttackCooldown;
    public int AttackStrength;
    public int Smort;
    public EnemyArchetypeType Type;
}
