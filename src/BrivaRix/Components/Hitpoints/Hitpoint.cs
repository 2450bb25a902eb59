/*
 * A hitpoint value with a colour and a core-damage flag.
 */
using System;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Hitpoints;

public struct Hitpoint
{
    public Boolean IsCoreDamage;
    public int Value;
    public Color Color;
}
