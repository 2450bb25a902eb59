/*
 * A line component with two 2D endpoints and a thickness. CreateTracer fills it with the shooter
 * and target points.
 */
using BrivaRix.Components.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Components;

public struct Line
{
    public Vector2 Start;
    public Vector2 End;
    public float Thickness;

    public Line(Vector2 start, Vector2 end, float thickness)
    {
        Start = start;
        End = end;
        Thickness = thickness;
    }
}
