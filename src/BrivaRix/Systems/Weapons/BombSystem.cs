/*
 * Turns bombs whose age reaches their fuse time into explosions, then applies distance-scaled
 * damage and spawns effects. Each update first gives bombs without one an age counter, then
 * collects due bombs into a per-update explosion list while queuing their removal, and plays that
 * removal back. It then checks every living Health entity against each collected explosion.
 * Finally it creates particles, a fading light and a 3D sound for each explosion unless the bomb
 * opts out.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Weapons;

public class BombSystem : Updateable {
	private WorldProvider wp;

	/// <summary>
	/// Explosions detonated this update, each holding its position, the bomb data with radius
	/// already squared, and who may be hurt; cleared at the start of each update.
	/// </summary>
	private List<(Vector3, Bomb, DamageTargetType)> explosions;

	private CommandBuffer cmd;

	public BombSystem(WorldProvider wp) {
		this.wp = wp;
		explosions = new();
		cmd = new CommandBuffer(Core.BufferSize);
	}

	/// <summary>
	/// Player targets also include player structures, MovingPlayer covers only players, and an
	/// unknown target type throws.
	/// </summary>
	private bool CanDamage(Entity entity, DamageTargetType targetType) {
		var player = entity.Has<Player>();
		var structure = entity.Has<PlayerStructure>();
		var enemy = entity.Has<Enemy>();
		var prop = entity.Has<Prop>();

		return targetType switch {
			DamageTargetType.Player => player || structure,
			DamageTargetType.EnemyAndProp => enemy || prop,
			DamageTargetType.MovingPlayer => player,
			DamageTargetType.All => player || enemy || prop || structure,
			_ => throw new ArgumentOutOfRangeException(nameof(targetType), targetType, null)
		};
	}
	
	public void Update(GameTime gt) {
		wp.World.Add<TimeAlive>(new QueryDescription().WithAll<Bomb>().WithNone<TimeAlive>());
		
		explosions.Clear();
		QueryDescription query = new QueryDescription().WithAll<Transform, TimeAlive, Bomb>();
		wp.World.Query<Transform, TimeAlive, Bomb>(in query, DetonateBomb);
		
		// Queued bomb destroys run before damage is applied; the explosion list keeps everything
		// the damage pass needs.
		cmd.Playback(wp.World, true);

		query = new QueryDescription().WithAll<Transform, Health>().WithNone<Dead>();
		wp.World.Query<Transform, Health>(in query, ApplyExplosionDamage);

		foreach (var explosion in explosions) {
			var position = explosion.Item1;
			var bomb = explosion.Item2;
			// Skipping particles also skips the light and the sound for this explosion.
			if (bomb.NoParticles) {
				continue;
			}

			wp.Archetype.Particle.CreateExplosion(
				bomb.Damage * 15,
				position, 
				new Color(255, 0, 0), 
				new Color(255, 255, 0),
				2,
				14, 
				1,
				5, 
				5000,
				0.04f
				);
			wp.World.Create(new Transform() {Position = position}, 
				new PointLight(){LightColor =new Color(255, 140, 41), LightIntensity = 0.5f, LightRadius = 6},
				new TimeOfDeath(600),
				new LightFadeIn() {FadeInTime = 50, Radius = 6, AffectRadius = true, Intensity = 0.5f, AffectIntensity = true},
				new LightFadeOut() {FadeOutTime = 200, Radius = 6, AffectRadius = true, Intensity = 0.5f, AffectIntensity = true}
			);
			
			// play sounds
			if (bomb.NoSound) {
				continue;
			}
			wp.World.Create(new Sound() { 
				SoundEffect = SoundEffectEnum.NadeExplosion, 
				PlayEffect = true, 
				Is3D = true, 
				SourcePosition = position
			});
		}
	}

	private void DetonateBomb(Entity entity, ref Transform tf, ref TimeAlive ta, ref Bomb b) {
		if (ta.Millis >= b.TimeOfExplosion) {
			// squared, to compare against squared distances
			b.Radius *= b.Radius;

			// Bombs without a Damage component can hurt every kind of target.
			var targetType = DamageTargetType.All;
			if (entity.Has<Damage>()) {
				targetType = entity.Get<Damage>().TargetType;
			}
			
			explosions.Add((tf.Position, b, targetType));
			cmd.Destroy(entity);
		}
	}

	private void ApplyExplosionDamage(Entity e, ref Transform t, ref Health h) {
		foreach (var explosion in explosions) {
			var position = explosion.Item1;
			var bomb = explosion.Item2;
			var damageTarget = explosion.Item3;

			if (!CanDamage(e, damageTarget)) {
				continue;
			}
			var distanceSqr = Vector3.DistanceSquared(t.Position, position);
			if (distanceSqr < bomb.Radius) {
				// Damage falls off linearly in squared distance: with Damage 10 and radius 4
				// (stored as 16), a target 2 away has distanceSqr 4, so scale = 10 - 4/16*10 =
				// 7.5, dealt as 7.
				var scale = bomb.Damage - (distanceSqr / bomb.Radius) * bomb.Damage;
				// Small explosive barrels take at most 3 damage per explosion.
				if (e.Has<NamedMesh>() && e.Get<NamedMesh>() == NamedMesh.ExplosiveBarrel_Small) {
					h.DoDamage((int)Math.Min(3, scale));
				} else {
					h.DoDamage((int)scale);
				}
			}
		}
	}
}
