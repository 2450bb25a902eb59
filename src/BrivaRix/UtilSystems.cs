/*
 * Groups Positions, Walkable and WallHealth fields, which the constructor leaves at their
 * defaults.
 */
using BrivaRix.Systems;

namespace BrivaRix;

public class UtilSystems
{
    public Positions Positions;
    public Walkable Walkable;
    public WallHealth WallHealth;

    public UtilSystems()
    { 
    }
}
