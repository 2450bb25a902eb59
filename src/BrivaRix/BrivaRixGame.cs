/*
 * Sets up and runs the game loop on MonoGame's Game class around one shared WorldProvider that
 * every manager and system receives. The constructor loads layered JSON settings and fills the
 * provider with its managers. Initialize registers dozens of systems through AddSystem, which
 * files each one into fast-update, update, draw and load lists by the interfaces it implements,
 * and then picks a camera. LoadContent gives every loadable the content manager and opens the main
 * menu. Each Update scales game time for slow motion, runs fast updates in two half-steps and then
 * normal updates; Draw runs the draw systems, adds a bloom pass and draws the UI on top.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Weapons;
using BrivaRix.Inventory;
using BrivaRix.Scripts;
using BrivaRix.Systems;
using BrivaRix.Systems.Camera;
using BrivaRix.Systems.Draw;
using BrivaRix.Systems.Drawing;
using BrivaRix.Systems.Enemies;
using BrivaRix.Systems.Enemies.Intents.Intermediate;
using BrivaRix.Systems.Hitpoints;
using BrivaRix.Systems.Physics;
using BrivaRix.Systems.Turrets;
using BrivaRix.Systems.Weapons;
using BrivaRix.UI;
using BrivaRix.Upgrade;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Microsoft.Xna.Framework.Media;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector4 = Microsoft.Xna.Framework.Vector4;
using Quaternion = Microsoft.Xna.Framework.Quaternion;

using Bloom_Sample;
using Arch.Core;

namespace BrivaRix
{
	public class BrivaRixGame : Game
	{
		private GraphicsDeviceManager _graphics;
		private SpriteBatch _spriteBatch;
		private WorldProvider worldProvider;

		/// <summary>
		/// These only forward to lists held on worldProvider, so they are null until the
		/// constructor creates those lists, and AddSystem cannot run before that.
		/// </summary>
		private SystemTimeMeasure<Updateable> updateables => worldProvider.UpdateSystems;
		private SystemTimeMeasure<FastUpdateable> fastUpdateables => worldProvider.FastUpdateSystems;
		private SystemTimeMeasure<Drawable> drawables => worldProvider.DrawSystems;

		public Stopwatch FrameStopwatch { get; set; } = new Stopwatch();

		public ICamera camera;
		private int MapWidth;
		private int MapHeight;

		private BloomFilter bloom;
		private IConfiguration Configuration { get; set; }

		/// <summary>
		/// Each interface is checked on its own, so a system that implements several of them goes
		/// into every matching list, and one that implements none is ignored. The loadables field
		/// is filled by its initializer before any constructor body runs, so calling this from the
		/// constructor is fine.
		/// </summary>
		private void AddSystem(object system)
		{
			if (system is FastUpdateable fastUpdateableSystem)
			{
				fastUpdateables.Add(fastUpdateableSystem);
			}
			if (system is Updateable updateableSystem)
			{
				updateables.Add(updateableSystem);
			}
			if (system is Drawable drawableSystem)
			{
				drawables.Add(drawableSystem);
			}
			if (system is Loadable loadableSystem)
			{
				loadables.Add(loadableSystem);
			}
		}

		private void SettingsSetup()
		{
			// Only the user file is created from the defaults, and only when it is missing. Both
			// paths are relative to the working directory, the same base that SetBasePath uses
			// below.
			if (!File.Exists("appsettings.json")) {
				Console.WriteLine("appsettings.json not found. Copying appsettings.Defaults.json to appsettings.json");
				File.Copy("appsettings.Defaults.json", "appsettings.json");
			}

			// Build configuration from multiple sources
			var builder = new ConfigurationBuilder()
				.SetBasePath(Directory.GetCurrentDirectory())
				.AddJsonFile("appsettings.Defaults.json", optional: false, reloadOnChange: false)
				.AddJsonFile("appsettings.json", optional: false, reloadOnChange: false);

			// Sources added later win, so a key in appsettings.json overrides the same key in the
			// defaults, and keys it leaves out fall back to the defaults. Both files are required,
			// so Build throws if either is absent.
			Configuration = builder.Build();

			Console.WriteLine("Configuration:");

			// Only two levels are printed: top-level section names and their direct children. A
			// child that is itself a section has a null Value and prints with nothing after the
			// colon.
			foreach (var section in Configuration.GetChildren())
			{
				Console.WriteLine("Section: " + section.Key);
				foreach (var subsection in section.GetChildren())
				{
					Console.WriteLine("  " + subsection.Key + ": " + subsection.Value);
				}
			}
		}

		public BrivaRixGame()
		{
			// This must come first because Configuration is handed to the WorldProvider and the
			// StateManager right below.
			SettingsSetup();

			worldProvider = new WorldProvider();
			worldProvider.Config = Configuration;
			worldProvider.Archetype = new Archetypes(worldProvider);
			// This is the same ContentManager object whose RootDirectory is set further down, so
			// that later setting still applies here.
			worldProvider.Content = Content;
			worldProvider.StateManager = new StateManager(Configuration, worldProvider, MapWidth, MapHeight);
			worldProvider.InventoryActions = new InventoryActions(worldProvider);
			worldProvider.Upgrades = new Upgrades();
			worldProvider.IngameUI = new IngameUI();
			worldProvider.InputManager = new InputManager();
			worldProvider.SoundSystem = new SoundSystem(worldProvider);
			// All three timed lists must exist before the AddSystem call below, because AddSystem
			// writes into them.
			worldProvider.FastUpdateSystems = new SystemTimeMeasure<FastUpdateable>(worldProvider, "FastUpdate", 5);
			worldProvider.UpdateSystems = new SystemTimeMeasure<Updateable>(worldProvider, "Update", 5);
			worldProvider.DrawSystems = new SystemTimeMeasure<Drawable>(worldProvider, "Draw", 5);
			AddSystem(worldProvider.DijkstraContinued = new DijkstraContinued(worldProvider));

			_graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";
			IsMouseVisible = true;
		}

		protected override void Initialize()
		{
			Window.Title = "Hold at Bay 2";

			FrameStopwatch.Start();

			worldProvider.InputManager.Initialize(worldProvider);

			// GetValue returns 0 or false when a key is missing. ToggleFullScreen flips the
			// current mode, so it is called only when the setting differs from the present state.
			// ApplyChanges then commits all of these settings together.
			_graphics.PreferredBackBufferWidth = Configuration.GetValue<int>("Game:WindowWidth");
			_graphics.PreferredBackBufferHeight = Configuration.GetValue<int>("Game:WindowHeight");
			_graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
			if (Configuration.GetValue<bool>("Game:FullScreen") != _graphics.IsFullScreen)
			{
				_graphics.ToggleFullScreen();
			}
			_graphics.ApplyChanges();


			worldProvider.SpriteFont = Content.Load<SpriteFont>("GeonBit.UI/themes/holdatbay/fonts/Regular");


			GraphicsDevice.DepthStencilState = DepthStencilState.Default;

			// These helpers are registered first and also stored on worldProvider.Util, so later
			// systems can reach them through the provider.
			AddSystem(worldProvider.Util.Positions = new Positions(worldProvider));
			AddSystem(worldProvider.Util.Walkable = new Walkable(worldProvider));
			AddSystem(worldProvider.Util.WallHealth = new WallHealth(worldProvider));

			// These flags are read once here to choose the camera. Update reads the same keys
			// again on every frame.
			bool FPSMODE = Configuration.GetValue<bool>("Debug:FPS");
			bool CINEMATICMODE = Configuration.GetValue<bool>("Debug:Cinematic");

			AddSystem(new TimeAliveSystem(worldProvider));
			AddSystem(new TimeToDieSystem(worldProvider));
			AddSystem(new TemperatureCooldownSystem(worldProvider));
			AddSystem(new VoxelExplosion(worldProvider));
			AddSystem(new InventorySystem(worldProvider));
			AddSystem(new CloudSystem(worldProvider));
			AddSystem(new GameOverSystem(worldProvider));
			AddSystem(new PomegrenadeSystem(worldProvider));
			AddSystem(new MissileSystem(worldProvider));
			AddSystem(new BombSystem(worldProvider));
			AddSystem(new ProjectileSystem(worldProvider));
			AddSystem(new SplashSystem(worldProvider));
			AddSystem(new WaterfallSystem(worldProvider));
			AddSystem(new HoverSystem(worldProvider));
			AddSystem(new AliveDeadMeshSwapper(worldProvider));
			AddSystem(worldProvider.MeshManager = new MeshManager(worldProvider));
			AddSystem(new AnimationManager(worldProvider));
			AddSystem(worldProvider.SoundSystem);
			AddSystem(new ElectricArcSystem(worldProvider));

			AddSystem(new HighLevelIntentSystem(worldProvider));
			AddSystem(new SimpleEnemySystem(worldProvider));
			AddSystem(new GunEnemySystem(worldProvider));
			AddSystem(new BallEnemySystem(worldProvider));
			AddSystem(new JumpiEnemySystem(worldProvider));
			AddSystem(new CavemanEnemySystem(worldProvider));
			AddSystem(new GiorgioLaBombaSystem(worldProvider));
			AddSystem(new CrabLegSystem(worldProvider));

			AddSystem(new LowLevelIntentSystem(worldProvider));
			AddSystem(new SharkFinSystem(worldProvider));
			AddSystem(new BobSystem(worldProvider));
			AddSystem(new TurretSystem(worldProvider));
			AddSystem(new DrawHitpoints(worldProvider));
			AddSystem(new DrawLine(worldProvider));
      AddSystem(new DrawEnemyLocation(worldProvider));

			// Debug systems are added only when their flag is set, so changing the flag takes
			// effect only on the next start.
			if (Configuration.GetValue<bool>("Debug:DrawDebugInfo"))
				AddSystem(new DebugSystem(worldProvider));
			if (Configuration.GetValue<bool>("Debug:DrawColliders"))
				AddSystem(new Systems.Drawing.DebugCollider(worldProvider));

			AddSystem(new WallMeshSystem(worldProvider));
			AddSystem(new BuildSystem(worldProvider));
			AddSystem(new PlayerSystem(worldProvider));
			AddSystem(new PlayerStructureRevive(worldProvider));
			AddSystem(new ImplosionSystem(worldProvider));
			AddSystem(new FlameThrowerSystem(worldProvider));
			AddSystem(new FlameSystem(worldProvider));
			AddSystem(new SplitterEnemySystem(worldProvider));
			AddSystem(new DeathSystem(worldProvider));
			AddSystem(new DamageHandlerSystem(worldProvider));
			AddSystem(new VanishSystem(worldProvider));
			AddSystem(new BaseCoreSystem(worldProvider));
			AddSystem(new HealthBarSystem(worldProvider));
			AddSystem(new GravitySystem(worldProvider));
			AddSystem(new BounceSystem(worldProvider));
			AddSystem(new CollisionSystem(worldProvider));
			AddSystem(new ForceSystem(worldProvider));
			AddSystem(new InertiaSystem(worldProvider));
			AddSystem(new WallCollisionSystem(worldProvider));
			AddSystem(new DampSystem(worldProvider));
			AddSystem(new StupidDuckTapeBugFixSystem(worldProvider));
			AddSystem(new PointLightFadeSystem(worldProvider));
			AddSystem(new ImpactSystem(worldProvider));
			AddSystem(new HealEffectSystem(worldProvider));
			AddSystem(new BlinkSystem(worldProvider));
			AddSystem(new TransformSystem(worldProvider));

			
			// This is stored on the provider because Draw passes its backBuffer to the bloom pass
			// and UnloadContent disposes it.
			AddSystem(worldProvider.RenderTargetStorage = new RenderTargetStorage(worldProvider));
			AddSystem(new Systems.Drawing.DrawDepth(worldProvider));
			AddSystem(new DrawPointlight(worldProvider));
			AddSystem(new DrawShadow(worldProvider));
			AddSystem(new DrawWater(worldProvider));
			AddSystem(new DrawMesh(worldProvider));
			AddSystem(new Necromancer(worldProvider));
			AddSystem(new Coroner(worldProvider));

			// Cinematic wins when both flags are set, and the top-down camera is the fallback.
			// Each camera gets the same lookup, which runs the query on every call and returns the
			// last living Player it visits, or Entity.Null if there is none.
			if (CINEMATICMODE)
			{
				Console.WriteLine("Cinematic camera SETUP");
				camera = new CinematicCamera(worldProvider, () =>
				{
					Entity player = Entity.Null;
					worldProvider.World.Query(
						new QueryDescription()
							.WithAll<Player>()
							.WithNone<Dead>(),
						(Entity e, ref Player p) =>
						{
							player = e;
						});
					return player;
				});
			}
			else if (FPSMODE)
			{
				camera = new FPSCamera(worldProvider, () =>
				{
					Entity player = Entity.Null;
					worldProvider.World.Query(
						new QueryDescription()
							.WithAll<Player>()
							.WithNone<Dead>(),
						(Entity e, ref Player p) =>
						{
							player = e;
						});
					return player;
				});
			}
			else
			{
				camera = new TopDownCamera(worldProvider, () =>
				{
					Entity player = Entity.Null;
					worldProvider.World.Query(
						new QueryDescription()
							.WithAll<Player>()
							.WithNone<Dead>(),
						(Entity e, ref Player p) =>
						{
							player = e;
						});
					return player;
				});
			}

			// The camera is both registered as a system and published on the provider. ScreenShake
			// is registered after it.
			AddSystem(camera);
			worldProvider.Camera = camera;
			AddSystem(worldProvider.ScreenShake = new ScreenShake(worldProvider));

			// base.Initialize calls LoadContent, so every loadable has to be registered before
			// this point.
			worldProvider.IngameUI.Initialize(this, worldProvider);

			base.Initialize();
		}

		/// <summary>
		/// Filled by AddSystem and read only in LoadContent.
		/// </summary>
		List<Loadable> loadables = new List<Loadable>();

		protected override void LoadContent()
		{
			// The SpriteBatch and GraphicsDevice are published before the loadables run, so their
			// LoadContent can use them.
			_spriteBatch = new SpriteBatch(GraphicsDevice);
			worldProvider.SpriteBatch = _spriteBatch;
			worldProvider.GraphicsDevice = GraphicsDevice;

			foreach (var loadable in loadables)
			{
				loadable.LoadContent(Content);
			}

			worldProvider.Archetype.LoadContent(Content);
			worldProvider.InventoryActions.LoadContent(Content);
			worldProvider.Upgrades.LoadContent(Content);


			bloom = new BloomFilter();
			// The bloom buffers are created at a fixed 1920×1080 in half-float format, whatever
			// window size is configured.
			bloom.Load(GraphicsDevice, Content, 1920, 1080, SurfaceFormat.HalfVector4, null);

			// reset world like this
			worldProvider.StateManager.GoToMainMenu();
		}

		/// <summary>
		/// SlowMotionSubtract builds up the time removed by scaling, so that TotalGameTime stays
		/// equal to the sum of the scaled elapsed times. ElapsedSinceSlowMotion counts unscaled
		/// time since game-over slow motion began. The menu resets both.
		/// </summary>
		private TimeSpan SlowMotionSubtract = TimeSpan.Zero;
		private TimeSpan ElapsedSinceSlowMotion = TimeSpan.Zero;

		protected override void Update(GameTime gameTime)
		{
			// The GameTime is copied so that the scaling below does not change the instance
			// MonoGame passes in.
			gameTime = new GameTime(gameTime.TotalGameTime, gameTime.ElapsedGameTime);
			var keyboard = worldProvider.InputManager.GetViewportKeyboardState();
			var oldKeyboard = worldProvider.InputManager.GetPreviousViewportKeyboardState();
			Point? mouseCenter = null;

			if (worldProvider.StateManager.State.UIState == UIState.Paused)
			{
				if (Configuration.GetValue<bool>("Debug:FPS") || Configuration.GetValue<bool>("Debug:Cinematic"))
				{
					IsMouseVisible = true;
				}
			}
			else if (worldProvider.StateManager.State.UIState == UIState.Menu)
			{
				SlowMotionSubtract = TimeSpan.Zero;
				ElapsedSinceSlowMotion = TimeSpan.Zero;

				if (Configuration.GetValue<bool>("Debug:FPS") || Configuration.GetValue<bool>("Debug:Cinematic"))
				{
					IsMouseVisible = true;
				}
			}
			else
			{
				// The scale eases from 0.6 down to 0.15 over two seconds: at 1 s, min(1, 0.5)
				// gives a scale of 0.375. A 16 ms frame then becomes 6 ms, and SlowMotionSubtract
				// grows by 10 ms.
				if (worldProvider.Level is WaveLevel level && level.State == LevelState.GameOver)
				{
					ElapsedSinceSlowMotion += gameTime.ElapsedGameTime;

					float slowMotionMin = 0.15f;
					float slowMotionMax = 0.6f;
					float slowMotionAmount = MathHelper.Lerp(slowMotionMax, slowMotionMin, MathF.Min(1.0f, 0.5f * (float)ElapsedSinceSlowMotion.TotalSeconds));

					SlowMotionSubtract += gameTime.ElapsedGameTime * (1.0f - slowMotionAmount);
					gameTime.ElapsedGameTime *= slowMotionAmount;
					gameTime.TotalGameTime -= SlowMotionSubtract;
				}
				else
				{
					// FPS mode hides the cursor and re-centres the mouse after the update systems
					// have run, so they see this frame's movement first. Pausing or holding Tab
					// keeps the cursor free.
					if (Configuration.GetValue<bool>("Debug:FPS"))
					{
						IsMouseVisible = false;
						Viewport viewPort = worldProvider.GraphicsDevice.Viewport;
						if (worldProvider.StateManager.IsPaused() || keyboard.IsKeyDown(Keys.Tab))
						{
							IsMouseVisible = true;
						}
						else
						{
							mouseCenter = new Point(viewPort.Width / 2, viewPort.Height / 2);
						}
					}

					if (Configuration.GetValue<bool>("Debug:Cinematic"))
					{
						// This uses the same accounting as game-over slow motion, but with the
						// level's own TimeScale. A scale of 1 leaves time unchanged.
						if (worldProvider.Level != null && worldProvider.Level is CinematicLevel cinematicLevel)
						{
							IsMouseVisible = false;
							var targetTimeScale = cinematicLevel.TimeScale;

							SlowMotionSubtract += gameTime.ElapsedGameTime * (1.0f - targetTimeScale);
							gameTime.ElapsedGameTime *= targetTimeScale;
							gameTime.TotalGameTime -= SlowMotionSubtract;
						}
					}
				}
			}

			// This comes after every other visibility choice, so it overrides them.
			if (Configuration.GetValue<bool>("Debug:DisableDistractions"))
			{
				IsMouseVisible = false;
			}

			worldProvider.IsActive = IsActive;

			worldProvider.IngameUI.Update(gameTime);

			// The escape check comes before the pause check, so escape is handled while the game
			// is paused too.
			if (worldProvider.InputManager.GetViewportGamePadState(0).Buttons.Back == ButtonState.Pressed 
			|| keyboard.GetKeyPressed(Keys.Escape))
			{
				worldProvider.IngameUI.HandleEscape();
			}

			// While paused, only sound advances, and the input end-of-frame calls still run
			// exactly as in a normal frame.
			if (worldProvider.StateManager.IsPaused())
			{
				worldProvider.SoundSystem.Update(gameTime);
				KeyboardStateExtension.EndUpdate(worldProvider.InputManager);
				worldProvider.InputManager.EndUpdate();
				return;
			}

			worldProvider.Level?.Update(gameTime);

			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			// Fast systems run twice, each over half the scaled frame. With a total of 1.000 s and
			// 16 ms elapsed, the steps start at 0.984 s and 0.992 s, each lasting 8 ms.
			TimeSpan start = (gameTime.TotalGameTime - gameTime.ElapsedGameTime);
			TimeSpan delta = (gameTime.ElapsedGameTime / 2);
			for (int i = 0; i < 2; i++)
			{
				var currentTime = start + (i * delta);
				GameTime fastGameTime = new GameTime(currentTime, delta);
				fastUpdateables.PerformAction(sys => sys.FastUpdate(fastGameTime));
			}

			updateables.PerformAction(sys => sys.Update(gameTime));
			if (mouseCenter is Point center)
				Mouse.SetPosition(center.X, center.Y);
			stopwatch.Stop();
			// Logs any frame whose fast and normal updates together take longer than 30 ms of real
			// time.
			if (stopwatch.ElapsedMilliseconds > 30)
			{
				Console.WriteLine($"Update took {stopwatch.ElapsedMilliseconds} ms");
			}

			KeyboardStateExtension.EndUpdate(worldProvider.InputManager);
			worldProvider.InputManager.EndUpdate();
			base.Update(gameTime);
		}
		/// <summary>
		/// Both rates come from the timing lists, so UPS counts frames that ran the update systems
		/// and FPS counts draw passes.
		/// </summary>
		public int UPS => updateables.UpdatesPerSecond();
		public int FPS => drawables.UpdatesPerSecond();

		protected override void Draw(GameTime gameTime)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			worldProvider.GraphicsDevice = GraphicsDevice;

			// All draw systems share one SpriteBatch Begin/End pair. Bloom then takes
			// RenderTargetStorage.backBuffer as its input.
			_spriteBatch.Begin();
			drawables.PerformAction(d => d.Draw(gameTime));
			_spriteBatch.End();

			int width = _graphics.PreferredBackBufferWidth;
			int height = _graphics.PreferredBackBufferHeight;
#region Bloom Draw
			Texture2D final = bloom.Draw(worldProvider.RenderTargetStorage.backBuffer, width, height);

			// Drawing switches back to the screen. The scene and the bloom image are drawn with
			// additive blending, so the glow brightens the scene rather than replacing it, and
			// both are stretched to the preferred back-buffer size.
			GraphicsDevice.SetRenderTarget(null);
			GraphicsDevice.Clear(Color.Black);

			_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
			_spriteBatch.Draw(worldProvider.RenderTargetStorage.backBuffer, new Rectangle(0, 0, width, height), Color.White);
			_spriteBatch.Draw(final, new Rectangle(0, 0, width, height), Color.White);
			_spriteBatch.End();
			#endregion

			// The UI is drawn after compositing, so it gets no bloom.
			worldProvider.IngameUI.Draw(_spriteBatch);
			base.Draw(gameTime);

			stopwatch.Stop();
		}

		protected override void UnloadContent()
		{
			// Releases the bloom buffers made in LoadContent and the render targets registered in
			// Initialize.
			bloom.Dispose();
			worldProvider.RenderTargetStorage.Dispose();
			base.UnloadContent();
		}
	}
}
