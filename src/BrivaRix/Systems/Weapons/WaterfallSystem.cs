/*
 * Keeps waterfalls and rivers animated by spawning short-lived cube particles on every update for
 * each Waterfall and River entity, in a number set by its flow rate. Waterfall particles fall
 * under gravity from points along the waterfall's line, with a smaller set of white mist cubes
 * spreading sideways below. River particles drift horizontally from one edge toward the other,
 * with a lifetime of distance over speed. Every sixteenth update, tagged particles that have
 * dropped to Y -3 or below are queued for removal and the command buffer is played back.
 */
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Components.Physics;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;

namespace BrivaRix.Systems.Weapons;

public partial class WaterfallSystem : Updateable {
	private WorldProvider wp;
	private CommandBuffer cmd;
	private bool[] waterGrid = new bool[10000]; // will never have a grid that is bigger like 1 + 100 * 20 -> area = 100 * 100

	private int counter = 0;
	public WaterfallSystem(WorldProvider wp) {
		this.wp = wp;
		cmd = new CommandBuffer(Core.BufferSize);
	}

	public void Update(GameTime gt) {
		var query = new QueryDescription().WithAll<Waterfall>();
		wp.World.Query<Waterfall>(in query, SpawnWaterfallParticles);

		var query2 = new QueryDescription().WithAll<River>();
		wp.World.Query<River>(in query2, SpawnRiverParticles);

		cmd.Playback(wp.World, true);

		// Post-increment makes the first update (counter 0) and every sixteenth after it run the
		// cleanup.
		if (counter++ % 16 == 0) {
			// remove dead
			var query3 = new QueryDescription().WithAll<Transform, WaterfallParticle>();
			wp.World.Query<Transform, WaterfallParticle>(in query3, RemoveFallenParticle);

			cmd.Playback(wp.World, true);
		}
	}

	// assume local space sub-grid without actual obstacles in the grid
	private void SpawnWaterfallParticles(Entity entity, ref Waterfall wf) {
		Random r = new Random();
		int particles = wp.NumberOfParticles(wf.WaterFlowRate);
		for (int i = 0; i < particles; i++) {
			float t = (float)r.NextDouble();
			
			Vector3 tempVector3 = Vector3.Lerp(wf.To, wf.From, t);

			Color EndColor = new Color(255, 255, 255);
			Color StartColor = new Color(200, 255, 255);

			int ScaleMin = 1;
			int ScaleMax = 3;
			float SizeFactor = 0.1f;
			
			float randomRadiusX =(float)(r.NextDouble() * 0.5 - 0.25);
			float randomRadiusY = (float)(r.NextDouble() * 0.5 - 0.25);
			float randomRadiusZ = (float)(r.NextDouble() * 0.5 - 0.25);

			// Random.Next excludes its upper bound, so the scale is 0.1 or 0.2.
			float randomScaleFactor = r.Next(ScaleMin, ScaleMax) * SizeFactor;

			float randomSpeed =(float) (r.NextDouble() * 0.5 - 0.25);
			// Smaller cubes move faster along +Z: speed 4 for scale 0.1 and 3.5 for scale 0.2.
			randomSpeed = 0.1f / randomScaleFactor + 3;
			
			
			wp.World.Create(NamedMesh.UntexturedCube, 
				new Transform() {Scale=Vector3.One*randomScaleFactor, 
					Position = tempVector3 + new Vector3(randomRadiusX, randomRadiusY, randomRadiusZ)},
				new MeshColor(){Color = new Color(r.Next(StartColor.R, EndColor.R), //R 
					r.Next(StartColor.G, EndColor.G), //G
					r.Next(StartColor.B, EndColor.B)) //B
				},
				new Gravity(),
				new Inertia(){Velocity=new Vector3(0,0,randomSpeed)},
				new Forces(),
				new Damp(0.92f),
				new TimeOfDeath(){DeadAt = 3500},
				new WaterfallParticle());

		}

		// from towards
		for (int p=0; p<particles*0.8f ;p++) {
			Color EndColor = new Color(255, 255, 255);
			Color StartColor = new Color(255, 255, 255);
			
			int ScaleMin = 1;
			int ScaleMax = 3;
			float SizeFactor = 0.05f;

			float t = (float)r.NextDouble();
			Vector3 position = Vector3.Lerp(wf.To, wf.From, t);
			Vector3 sourceP = new Vector3(position.X, -1, position.Z);
			sourceP.Z += 2;
			
			float randomScaleFactor = r.Next(ScaleMin, ScaleMax) * SizeFactor;
			
			float randomPhi = MathHelper.ToRadians(r.Next(0, 360));
			double stdAngle = Math.PI / 2;
			
			float distance = 5;

			// With a polar angle of pi/2 the vector is a horizontal unit direction at random angle
			// phi, times 5; after zeroing Y and halving, each mist cube moves outward at 2.5.
			Vector3 stdVector = new Vector3(
				(float)(Math.Sin(stdAngle) * Math.Cos(randomPhi)),
				(float)(Math.Cos(stdAngle)), 
				(float)(Math.Sin(stdAngle) * Math.Sin(randomPhi))) * distance;
			
			stdVector.Y = 0;
			stdVector *= 0.5f;

			wp.World.Create(NamedMesh.UntexturedCube, 
				new Transform() {Scale=Vector3.One*randomScaleFactor, 
					Position = sourceP},
				new MeshColor(){Color = new Color(r.Next(StartColor.R, EndColor.R), //R 
					r.Next(StartColor.G, EndColor.G), //G
					r.Next(StartColor.B, EndColor.B)) //B
				},
				new Inertia(){Velocity=stdVector},
				new Forces(),
				new Unlit(),
				new TimeOfDeath(){DeadAt = r.Next(750, 1500)},
				new Damp(0.2f)
			);
		}
	}

	private void SpawnRiverParticles(Entity entity, ref River river) {
		Random r = new();
		int particles = wp.NumberOfParticles(river.WaterFlowRate);
		for (int i = 0; i < particles; i++) {
			float t = (float)r.NextDouble();

			// The same t is used on both edges, so a particle starts at a fraction of the way
			// along FromA-FromB and heads for the same fraction of ToA-ToB.
			Vector3 tempVector3 = Vector3.Lerp(river.FromA, river.FromB, t);
			Vector3 f = Vector3.Lerp(river.ToA, river.ToB, t);

			Color EndColor = new Color(255, 255, 255);
			Color StartColor = new Color(200, 255, 255);

			int ScaleMin = 1;
			int ScaleMax = 3;
			float SizeFactor = 0.1f;
			
			float randomRadiusX =(float)(r.NextDouble() * 0.5 - 0.25);
			float randomRadiusY = (float)(r.NextDouble() * 0.5 - 0.25);
			float randomRadiusZ = (float)(r.NextDouble() * 0.5 - 0.25);

			float randomScaleFactor = r.Next(ScaleMin, ScaleMax) * SizeFactor;
			float randomOffset = (float)r.NextDouble();
			var (distance, stdVelocity) = Helper.GetDistanceAndVelocity(tempVector3, f, MathF.PI / 4);
			
			stdVelocity.Y = 0;
			stdVelocity *= 0.2f;
			var magnitude = stdVelocity.Length();
			// Lifetime in milliseconds is distance over speed; for a distance of 4 and speed 2 the
			// particle lives 2000 ms.
			var deadAt = distance / magnitude * 1000; // milliseconds
			
			wp.World.Create(NamedMesh.UntexturedCube, 
				new Transform() {Scale=Vector3.One*randomScaleFactor, 
					Position = tempVector3 + new Vector3(randomRadiusX, randomRadiusY, randomRadiusZ)},
				new MeshColor(){Color = new Color(r.Next(StartColor.R, EndColor.R), //R 
					r.Next(StartColor.G, EndColor.G), //G
					r.Next(StartColor.B, EndColor.B)) //B
				},
				new Inertia(){Velocity = stdVelocity },
				new Forces(),
				new TimeOfDeath(){DeadAt = (int)deadAt},
				new WaterfallParticle());
		}
	}

	private void  RemoveFallenParticle(Entity e, ref Transform tf, ref WaterfallParticle a) {
		// Only entities tagged WaterfallParticle reach here, which covers falling waterfall cubes
		// and river cubes but not the mist.
		if (tf.Position.Y <= -3) {
			cmd.Destroy(e);
		}
	}
}
