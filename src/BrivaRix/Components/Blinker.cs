/*
 * Stores the two colours an entity alternates between, the length of one cycle, and the time
 * elapsed in it, which starts at zero.
 */
using Arch.Core;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components;

public struct Blink
{
    public Color Color0;
    public Color Color1;
    
    public float Elapsed = 0f;
    public float Cycle;

    public Blink(Color c0, Color c1, float cycle)
    {
        Color0 = c0;
        Color1 = c1;
        Cycle = cycle;
    }
}
