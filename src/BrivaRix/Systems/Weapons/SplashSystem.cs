/*
 * Turns falling particles that reach water tiles into small splashes of bouncing cubes. On the
 * first update where floor tiles exist, it builds a flat water lookup indexed x + y * map width;
 * until then it does nothing. Each later update checks every particle near ground level and queues
 * removal of those outside the map or over water. For some of those over water it records deferred
 * cube creations. Removals play back first, then the recorded creations run and the list is
 * cleared.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Weapons;

public class SplashSystem : Updateable {
	private WorldProvider wp;
	private CommandBuffer cmd;
	/// <summary>
	/// Null until floor tiles are loaded; it is built in the same step that creates cmd, so cmd
	/// exists whenever this is set.
	/// </summary>
	private bool[] waterGrid = null;
	/// <summary>
	/// Entity creations recorded during the particle query and run after it, so the world isn't
	/// changed while the query iterates.
	/// </summary>
	private List<Action> splashes = new();

	public SplashSystem(WorldProvider wp) {
		this.wp = wp;
	}

	public void Update(GameTime gt) {
		if (waterGrid is null && wp.FloorTiles != null && wp.FloorTiles.Count > 0) {
			waterGrid = new bool[wp.StateManager.State.MapDimensions.Width * wp.StateManager.State.MapDimensions.Height];
			cmd = new(Core.BufferSize); 

			var queue = wp.FloorTiles
				.Where(i => i.Value == FloorType.Water)
				.Select(i => i.Key).ToList();
			while (queue.Count > 0) {
				GridPosition gp = queue[0];
				queue.RemoveAt(0);

				var tempGP = new GridPosition(gp.X, gp.Y);
				int xx = tempGP.X;
				int yy = tempGP.Y * wp.StateManager.State.MapDimensions.Width;
				int ix = xx + yy;
				waterGrid[ix] = true;
			}
		}

		if (waterGrid is null) {
			return;
		}

		var query = new QueryDescription().WithAll<Transform, ParticleEffect>();
		wp.World.Query<Transform, ParticleEffect>(in query, HandleParticle);

		cmd.Playback(wp.World, true);
		splashes.ForEach(create => create());
		splashes.Clear();
	}

	private void HandleParticle(Entity entity, ref Transform tf, ref ParticleEffect pe) {
		if (tf.Position.Y < 0.01f) {
			int gridX = (int)tf.Position.X;
			// Z picks the row: a particle at (3.7, 0, 2.2) on a width-10 map lands at index 3 +
			// 2*10 = 23.
			int gridY = (int)tf.Position.Z * wp.StateManager.State.MapDimensions.Width;
			int index = gridX + gridY;
			if (gridX < 0 || gridX >= wp.StateManager.State.MapDimensions.Width || index < 0 || index >= waterGrid.Length) {
				cmd.Destroy(entity);
				return;
			} else if (waterGrid[gridX + gridY]) {
				cmd.Destroy(entity);
				
				// dont splash too small particle
				if (tf.Scale.Y < 0.05f) {
					return;
				}

				// Particles below scale 0.05 never splash, those below 0.1 splash about one time
				// in ten, and larger ones about half the time.
				if (tf.Scale.Y < 0.1f && wp.Random.NextDouble() > 0.1f) {
					return;
				}

				if (tf.Scale.Y >= 0.1f && wp.Random.NextDouble() > 0.5f) {
					return;
				}

				float displaceR = tf.Scale.Y * 2;
				float scale = tf.Scale.Y;
				
				const float waveHeight = 0.1f * 3;
				const float displaceMaxR = 0.3f;
				float amplitude = (float)wp.Random.NextDouble() * 0.39999998f + 0.1f * 3;
				float frequency = (float)wp.Random.NextDouble() * (10.0f * 0.4f) + 3.0f;
				float displaceMinR = (float)wp.Random.NextDouble() * displaceMaxR + 0.1f * 2;
				float phase = (float)wp.Random.NextDouble() * (10.0f * 0.4f) + 6.0f;
				 const float margin = 1.0f;
				int count = 0;
				// Generate x, z for spawn location
				for (float x = tf.Position.X - displaceR - margin; x < tf.Position.X + displaceR + margin; x+= scale) {
					for (float z = tf.Position.Z - displaceR - margin; z < tf.Position.Z + displaceR + margin; z += scale) {
						float minSampleRate = 8.0f;
						float maxSampleRate = 10.0f;
						float rndSampleRate = (float)wp.Random.NextDouble() * (maxSampleRate - minSampleRate) + minSampleRate;
						float angularFrequency = MathF.PI / rndSampleRate;

						Color color = new Color(wp.Random.Next(50, 100), wp.Random.Next(150, 200), wp.Random.Next(200, 255));
						// get the distance from center of splash
						float d = Vector3.Distance(new Vector3(x, 0, z), tf.Position);
						
						// get the angle of the center of splash to surrounding particle 
						float theta = MathF.Atan2(z - tf.Position.Z, x - tf.Position.X);
						
						// get time series of wave 1
						float waveOne = MathF.Sin(theta * frequency) * amplitude;
						float waveTwo = MathF.Cos(theta * phase) * displaceMinR;
						
						// superposition of two wave
						float ySpace = waveOne + waveTwo;
						// Keeps samples inside a radius that wobbles with the angle; ySpace ranges
						// over roughly -1.2 to 1.2 given amplitude in [0.3, 0.7) and displaceMinR
						// in [0.2, 0.5), so some directions get no droplets.
						if (d < displaceR + ySpace) {
							Vector3 center = tf.Position;
							center.Y = waveHeight;
							Vector3 splashAround = new Vector3(x, waveHeight, z);
							center.Y = MathF.Max(waveHeight, center.Y);
							
							count += 1;
							// Every droplet starts at the splash center raised to waveHeight, with
							// a velocity computed by Helper from the center, its sample point and
							// a random angular frequency.
							Vector3 velocity = Helper.GetDistanceAndVelocity(center, splashAround, angularFrequency).Item2;
							splashes.Add(() => wp.World.Create(NamedMesh.UntexturedCube, 
								new Transform() {Scale = new Vector3(scale, scale, scale), Position = center},
								new MeshColor() { Color = color },
								new TimeAlive(),
								new TimeOfDeath(1000),
								new Bouncy() { AllowFallThrough = true },
								new Forces(),
								new Gravity(),
								new Inertia() { Velocity = velocity }));
						}
					}
				}
			}
		}

	}

}
