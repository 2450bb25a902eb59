namespace BrivaRix;

public enum ParticleCount
{
    Low,
    Medium,
    High,
}
