/*
 * Stores a line segment between two 2D points and rotates it about the origin in quarter turns.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix.Scripts;

public struct Line2
{
    public Vector2 From;
    public Vector2 To;
    /// <summary>
    /// Maps each point (x, y) to (-y, x), so (0.5, 0) becomes (0, 0.5).
    /// </summary>
    internal Line2 Rotate()
    {
        return new Line2()
        {
            From = new Vector2(-From.Y, From.X),
            To = new Vector2(-To.Y, To.X)
        };
    }
    
    /// <summary>
    /// Repeats the quarter turn n times. Four turns give back the same segment, and n of zero or
    /// less returns it unchanged.
    /// </summary>
    internal Line2 Rotate(int n)
    {
        Line2 result = this;
        for (int i = 0; i < n; i++)
        {
            result = result.Rotate();
        } 
        return result;

    }

}
