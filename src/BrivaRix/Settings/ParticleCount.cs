/*
 * A settings choice among three particle amounts, listed from fewest to most.
 */
namespace BrivaRix.Settings;

public enum ParticleCount
{
    Low,
    Medium,
    High,
}
