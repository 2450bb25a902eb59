/*
 * Plain data components: a particle effect record with type, mesh, velocity, and age measured
 * against lifespan in milliseconds, plus small colour or light holders for fire, splatter, slime
 * grenades and sprites.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Components;

public enum ParticleType
{
    None,
    Kill,
    Damage
}

public struct ParticleEffect
{
    public ParticleType Type;
    public ModelMesh Mesh;
    public Vector3 VelocityVector;
    public int LifespanInMs;
    public bool IgnoreGravity;
    public int AgeInMs;
}

public struct LigthtFire
{
    public float BaseLightRadius;
    public float BaseLightIntensity;
    public float FlameRadius;
    public float YOffset;
}

public struct Splatter
{
    public Color color;
}

public struct SlimeNade
{
    public Color Color;
}

public struct Sprite
{
    public Color color;
}
