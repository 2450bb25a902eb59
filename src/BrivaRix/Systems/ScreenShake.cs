/*
 * Keeps a single shake amount that calls add to and Update decays. Update turns it into a random
 * per-axis camera offset, which is read through GetShakeOffset.
 */
using System;
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;

namespace BrivaRix.Systems;

public class ScreenShake : Updateable
{
	WorldProvider wp;


	private const float FALLOFF = 0.02f;
	private float shake;
	private Vector3 offset;
	private float multiplier;
	private Random rand;

	public ScreenShake(WorldProvider wp)
	{
		this.wp = wp;
		offset = Vector3.Zero;
		multiplier = wp.Config.GetValue<float>("Game:ScreenShake");
		rand = new Random();
	}

	public void ShakeIt(Vector3 pos, float strength)
	{
		Vector3 playerPos = wp.Util.Positions.Player.ToVector3();
		float distance = Vector3.Distance(pos, playerPos);
		distance = MathF.Max(3.0f, distance);
		// Shake falls off with distance to the player, clamped to at least 3. Strength 6 from 2
		// units away with multiplier 1 adds 2.
		shake += multiplier * strength / distance;
	}

	public void ShakeItCinematic(float strength)
	{
		float distance = 1.0f;
		// Always divides by 3, as if the source were at the minimum distance.
		distance = MathF.Max(3.0f, distance);
		shake += multiplier * strength / distance;
	}

	public void Update(GameTime gameTime)
	{
		// Shrinks to 2% per unit of delta time, whatever the frame rate. The offset is a fresh
		// random value in [-shake, shake] on each axis.
		shake *= MathF.Pow(FALLOFF, gameTime.GetDeltaTime());
		offset = shake * (2 * new Vector3((float)rand.NextDouble(), (float)rand.NextDouble(), (float)rand.NextDouble()) - Vector3.One);
	}

	public Vector3 GetShakeOffset()
	{
		return offset;
	}
}
