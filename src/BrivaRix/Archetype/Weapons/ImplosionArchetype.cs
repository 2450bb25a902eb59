/*
 * Spawns an implosion effect at a point: 2000 small grey cube particles, each holding the origin
 * and a random upward unit direction, plus one marker entity at the same point. Every entity
 * created here carries TimeOfDeath(5 * 1000). The particles' motion depends on whichever system
 * reads ImplosionParticle.
 */
using Arch.Core;
using BrivaRix.Components.Time;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using BrivaRix.Systems;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Weapons;
using BrivaRix.Components;

namespace BrivaRix.Archetype.Weapons;

public class ImplosionArchetype : Loadable
{
    private readonly WorldProvider wp;

    public ImplosionArchetype(WorldProvider wp)
    {
        this.wp = wp;
    }

    private float Rand(System.Random r)
    {
        // Maps NextDouble's [0, 1) to [-1, 1) by doubling it and subtracting one.
        return (float)(r.NextDouble() * 2 - 1);
    }

    public void LoadContent(ContentManager cm)
    {
    }

    public void Create(Vector3 pos)
    {
        System.Random r = new System.Random();
        for (int i =0; i < 2000; i++)
        {
            // Taking the absolute value of the Y draw keeps every direction in the upper half,
            // with Y ≥ 0.
            var direction = new Vector3(Rand(r), System.MathF.Abs(Rand(r)), Rand(r));
            direction.Normalize();
            // The grey level is 0 to 127; the scale below ranges from 0.05 to 0.20, since
            // r.Next(1, 5) gives 1 to 4.
            var intensity = r.Next(128);

            var entity = wp.World.Create(
                // Transform is needed for all meshes
                NamedMesh.UntexturedCube,
                new Transform()
                {
                    Scale = Vector3.One * r.Next(1, 5) * 0.05f,
                    Position = pos,
                },
                new Inertia(),
                new ImplosionParticle()
                {
                    Origin = pos,
                    Direction = direction,
                },
                new MeshColor()
                {
                    Color = new Color(intensity, intensity, intensity),
                },
                new TimeOfDeath(5 * 1000)
                );
        }
        wp.World.Create(
            new ImplosionMarker {},                
            new TimeOfDeath(5 * 1000),        
            new Transform()
            {
                Position = pos,
            }
            );
    }
}
