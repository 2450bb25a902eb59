/*
 * Creates bullet-style shots and short-lived tracer lines in the ECS world. CreateShot does the
 * main work: it limits the aim to the attacker's range, optionally turns it by a random error,
 * adds a sound entity if one is asked for, and spawns a red emissive projectile moving at speed 30
 * on the XZ plane. The tenet, enemy and cinema variants call it with a fixed range of 999 and a
 * chosen target group. The tenet variant also edits the returned entity afterwards. 2D positions
 * map X to world X and Y to world Z.
 */
using System;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Info;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BrivaRix.Archetype.Weapons;

public class ShotArchetype : Loadable
{
    private readonly WorldProvider wp;

    public ShotArchetype(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void LoadContent(ContentManager cm)
    {
    }


    public Entity CreateTracer(Vector2 from, Vector2 to,
                               Color color = default(Color))
    {
        // default(Color) is the all-zero colour, so it stands for "no colour given" and is
        // replaced with orange; a caller cannot ask for that colour itself.
        if (color == default(Color))
        {
            color = Color.Orange;
        }

        var entity = wp.World.Create(
            new Line
            {
                Start = from,
                End = to,
                Thickness = 2.5f,
            },
            new MeshColor()
            {
                Color = color,
            },
            new TimeAlive(),
            new TimeOfDeath(30)


        );

        return entity;
    }

    public void CreateTenetShot(Vector3 from,
                               Vector3 to,
                               int millisAlive,
                               int attackerStrength)
    {
        // Get returns a reference to the stored component, so these assignments change the shot in
        // place: its lifetime becomes millisAlive, its colour blue and its piercing 999.
        Entity shot = CreateShot(new Vector2(from.X, from.Z), 999, attackerStrength,
                  new Vector2(to.X, to.Z), null, DamageTargetType.EnemyAndProp, 0, null);
        shot.Get<TimeOfDeath>().DeadAt = millisAlive;
        shot.Get<MeshColor>().Color = Color.Blue;
        shot.Get<Projectile>().PiercingFactor = 999;
    }
    public void CreateEnemyShot(Vector3 from, Vector3 to)
    {
        CreateShot(new Vector2(from.X, from.Z), 999, 2,
          new Vector2(to.X, to.Z), null, DamageTargetType.Player, 0, SoundEffectEnum.RifleShot);
    }

    public void CreateCinemaShot(Vector3 from, Vector3 to)
    {
        CreateShot(new Vector2(from.X, from.Z), 999, 2,
          new Vector2(to.X, to.Z), null, DamageTargetType.All, 0, SoundEffectEnum.RifleShot);
    }

    public Entity CreateShot(Vector2 attackerPos, float attackerRange, int attackerStrength,
                               Vector2 targetPos, Entity? target,
                               DamageTargetType targetType = DamageTargetType.EnemyAndProp, float inaccuracy = 0, SoundEffectEnum? shot_sfx = SoundEffectEnum.RifleShot)
    {
        Vector2 temp = targetPos - attackerPos;
        // Clamps the aim to the attacker's range. For example, attacker (0,0), target (10,0) and
        // range 4 give 100 ≥ 16, so targetPos becomes (4,0).
        if (temp.LengthSquared() >= attackerRange * attackerRange)
        {
            temp = targetPos - attackerPos;
            temp.Normalize();
            targetPos = attackerPos + attackerRange * temp;
        }


        if (inaccuracy > 0)
        {
            Vector2 dir = targetPos - attackerPos;
            Vector3 newDir = new Vector3(dir.X, 0f, dir.Y);
            // The random error is within ±inaccuracy/2 radians, applied as a rotation about the
            // world up axis after the 2D aim is lifted into XZ.
            double angle = inaccuracy * (new Random().NextDouble() - 0.5);
            Quaternion angleQ =
                  Quaternion.CreateFromAxisAngle(Vector3.Up, (float)angle);
            newDir = Vector3.Transform(newDir, angleQ);
            temp = Vector2.Normalize(new Vector2(newDir.X, newDir.Z));
            // temp is normalised, so LengthSquared is 1 and the new aim point lies one unit from
            // the attacker. Only its direction is used below.
            targetPos = attackerPos + temp.LengthSquared() * temp;

        }


        // The sound is its own entity at the attacker's ground position, with pitch varied by up
        // to 0.3; passing null creates no sound.
        if (shot_sfx != null)
        {
            wp.World.Create(new Sound
            {
                SoundEffect = (SoundEffectEnum)shot_sfx,
                PitchRandomVariation = new Tuple<float, float>(0, 0.3f),
                PlayEffect = true,
                Is3D = true,
                SourcePosition = new Vector3(attackerPos.X, 0, attackerPos.Y)
            });
        }

        Vector3 from = new Vector3(attackerPos.X, 0, attackerPos.Y);
        Vector3 to = new Vector3(targetPos.X, 0, targetPos.Y);
        float speed = 30f;

        Vector3 direction = to - from;
        direction.Y = 0;
        direction.Normalize();
        direction = direction * speed;
        direction.Y = 0;

        // The spawn is raised to 0.65 and moved half a unit forward, since the direction has
        // length 30 and is scaled by 0.5/30. targetPos must differ from attackerPos, or the
        // heading cannot be normalised.
        from.Y = 0.65f;
        from += 0.5f/speed * direction;

        Quaternion rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.PiOver2 - (float)Math.Atan2(to.Z - from.Z, to.X - from.X), 0, 0);

        // The entity is returned so callers can adjust its components. Its lifetime is
        // TimeOfDeath(30 * 1000), and DirectDamage carries attackerStrength.
        var entity = wp.World.Create(
            // Transform is needed for all meshes
            NamedMesh.UntexturedCube,
            new Transform
            {
                Position = from,
                Scale = new Vector3(0.2f, 0.2f, 0.35f),
                Rotation = rotation,
            },

            new MeshColor(Color.IndianRed)
            {
                EmissiveColor = Color.IndianRed,
                EmissiveIntensity = 1.75f,
            },
            new Collider(0.45f),
            new PositionIndicator
            {
            },

            new Projectile
            {
                DirectDamage = attackerStrength,
                Type = ProjectileType.Bullet
            },
            new Forces
            {
            },
            new Inertia
            {
                Velocity = direction,
            },
            new TimeAlive
            {
            },
            new TimeOfDeath(30 * 1000),
             new Damage
             {
                TargetType = targetType
             }

        );
        return entity;
    }
}
