/*
 * Holds the mutable game state reached through the state manager: resources, inventories,
 * upgrades, map size and light direction. It also derives day-night lighting from a time of day
 * whose fractional part runs through night, sunrise, day and sunset. GetLighting picks colours by
 * band, blends across the short transition bands, then asks GetSunlightDirection for the matching
 * light direction.
 */
using Arch.Core;
using Microsoft.Extensions.Configuration;

namespace BrivaRix.Systems;

public class State
{
	public UIState UIState;
	public Stats Stats;
	public int BuildResources { get; set; } = 10;
	public float SecondsSinceLastBurnDamage { get; set; }
	public Inventory AttackInventory { get; set; }
	public Inventory BuildInventory { get; set; }
	public List<string> UnlockedUpgrades = new List<string>();
	public List<string> ActiveUpgrades = new List<string>();

	public MapDimensions MapDimensions { get; set; }

	private Vector3 _lightDirection = new Vector3(-4, -5, -2).Normalized();

	public Vector3 LightDirection
	{
		get => _lightDirection;
		// Normalizes on write, so callers need not pass a unit vector.
		set => _lightDirection = value.Normalized();
	}

	private readonly Color DayLightColor = new Color(0.8f, 0.8f, 0.8f);
	private readonly Color DayAmbientColor = new Color(0.2f, 0.2f, 0.3f);
	private readonly Color NightLightColor = new Color(0.4f, 0.45f, 0.6f);
	private readonly Color NightAmbientColor = new Color(0.05f, 0.07f, 0.15f);
	private readonly Color SunsetLightColor = new Color(0.6f, 0.35f, 0.15f);
	private readonly Color SunsetAmbientColor = new Color(0.1f, 0.1f, 0.08f);

	private readonly Vector3 NoonDirection = new Vector3(-4, -5, -2).Normalized();
	private readonly Vector3 MidnightDirection = new Vector3(4, 5, 2).Normalized();

	public State(IConfiguration config)
	{
		Stats = new Stats(config);
		// The attack inventory's argument comes from Player:AttackRange; the build inventory gets
		// a fixed 9999.
		AttackInventory = new Inventory(config.GetValue<float>("Player:AttackRange"));
		BuildInventory = new Inventory(9999);
	}

	public static string LevelStateName(LevelState state)
	{
		// AfterFightTime and UnlockScreen share one label. Any value not listed throws
		// ArgumentException.
		return state switch
		{
			LevelState.Build => "Build Phase",
			LevelState.GettingReady => "Preparation Phase",
			LevelState.Fight => "Fight Phase",
			LevelState.AfterFightTime or LevelState.UnlockScreen => "Recovery Phase",
			LevelState.GameOver => "Game Over",
			_ => throw new ArgumentException("Unkown level state")
		};
	}

	private float InverseLerp(float a, float b, float value)
	{
		// Equal bounds return 0 instead of dividing by zero.
		if (Math.Abs(b - a) < float.Epsilon)
		{
			return 0f;
		}

		return Math.Clamp((value - a) / (b - a), 0f, 1f);
	}

	private float SmoothStep(float edge0, float edge1, float x)
	{
		// Unlike InverseLerp this has no guard, so the edges must differ. At the midpoint the
		// cubic gives 0.5.
		float t = Math.Clamp((x - edge0) / (edge1 - edge0), 0f, 1f);
		return t * t * (3 - 2 * t);
	}

	public bool IsDay(float timeOfDay)
	{
		// The C# remainder keeps the sign, so a negative time stays negative and counts as night.
		timeOfDay %= 1f;
		if (0.4f <= timeOfDay && timeOfDay < 0.9f)
		{
			return true;
		} else
		{
			return false;
		}
	}

	private Vector3 GetSunlightDirection(float timeOfDay)
	{
		// Before 0.3 the light comes from the fixed midnight direction. From 0.3 to 0.35 the clamp
		// holds it at the dawn direction.
		if (timeOfDay is < 0.3f)
		{
			return MidnightDirection;
		}

		timeOfDay = Math.Clamp(timeOfDay, 0.35f, 0.95f);

		// Maps 0.35 to 0.95 onto an angle from 0 to π. At 0.35 the direction before normalizing is
		// (-1, 0, -0.5), at 0.65 it is (0, -1, -0.5), straight down plus the fixed Z tilt, and at
		// 0.95 it is (1, 0, -0.5).
		float t = (timeOfDay - 0.35f) / 0.6f * MathF.PI;

		float x = MathF.Cos(t);
		float y = MathF.Sin(t);

		float z = 0.5f;

		return Vector3.Normalize(new Vector3(-x, -y, -z));
	}

	public LightingSettings GetLighting(float timeOfDay)
	{
		timeOfDay %= 1f;
		LightingSettings settings;

		// The bands are: night below 0.3, night to sunset up to 0.35, sunset to day up to 0.4, day
		// up to 0.9, day to sunset up to 0.95, and sunset to night up to 1. The final else catches
		// negative remainders.
		if (timeOfDay is >= 0f and < 0.3f)
		{
			settings.LightColor = NightLightColor;
			settings.AmbientColor = NightAmbientColor;
		} else if (timeOfDay is >= 0.3f and < 0.35f)
		{
			// Each blend eases over its 0.05 band, so at 0.325 t is 0.5, halfway between the two
			// colours.
			float t = SmoothStep(0.3f, 0.35f, timeOfDay);
			settings.LightColor = Color.Lerp(NightLightColor, SunsetLightColor, t);
			settings.AmbientColor = Color.Lerp(NightAmbientColor, SunsetAmbientColor, t);
		} else if (timeOfDay is >= 0.35f and < 0.4f)
		{
			float t = SmoothStep(0.35f, 0.4f, timeOfDay);
			settings.LightColor = Color.Lerp(SunsetLightColor, DayLightColor, t);
			settings.AmbientColor = Color.Lerp(SunsetAmbientColor, DayAmbientColor, t);
		} else if (timeOfDay is >= 0.4f and < 0.9f)
		{
			settings.LightColor = DayLightColor;
			settings.AmbientColor = DayAmbientColor;
		} else if (timeOfDay is >= 0.9f and < 0.95f)
		{
			float t = SmoothStep(0.9f, 0.95f, timeOfDay);
			settings.LightColor = Color.Lerp(DayLightColor, SunsetLightColor, t);
			settings.AmbientColor = Color.Lerp(DayAmbientColor, SunsetAmbientColor, t);
		} else if (timeOfDay is >= 0.95f and < 1f)
		{
			float t = SmoothStep(0.95f, 1f, timeOfDay);
			settings.LightColor = Color.Lerp(SunsetLightColor, NightLightColor, t);
			settings.AmbientColor = Color.Lerp(SunsetAmbientColor, NightAmbientColor, t);
		} else
		{
			settings.LightColor = NightLightColor;
			settings.AmbientColor = NightAmbientColor;
		}

		settings.LightDirection = GetSunlightDirection(timeOfDay);

		return settings;
	}
}
