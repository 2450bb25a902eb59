/*
 * Describes a level as an index and its ordered list of waves.
 */
using System;
namespace BrivaRix.Scripts;
public class Level
{
    public int Index;
    public List<Wave> Waves;
}
