/*
 * Holds a test case: a map file, an enemy smartness setting, and expected versus actual core
 * health.
 */
namespace BrivaRix.Scripts;

public class Test
{

    public string MapFile;
    public int EnemySmartness;
    public int ExpectedCoreHealth;
    public int ActualCoreHealth;
}
