/*
 * Runs a scripted tutorial as an ordered list of sections, each with a description and
 * instructions that are polled every frame against the world, keyboard or mouse. Load builds a 100
 * by 100 sand map with the player in the middle and rebuilds the section list. Update then polls
 * the current section's cached instructions and, once all have latched as done, unloads that
 * section, advances progress and loads the next. Fight sections set and clear the shared fight
 * flag, and the first section that enables the inventory turns on showInventory; together these
 * two drive the inventory properties. CurrentText renders the current section's description and
 * its pending instructions.
 */
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Archetype;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Scripts;
using BrivaRix.Systems;
using BrivaRix.UI;
using BrivaRix.Upgrade;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BrivaRix
{
    public partial class TutorialLevel : ILevel, Updateable
    {
        /// <summary>
        /// sections and instructions run in parallel: instructions[i] holds the cached instructions
        /// of sections[i], and progress indexes both. progress equal to the length means the
        /// tutorial is finished.
        /// </summary>
        private ISection[] sections;
        private CachedInstruction[][] instructions;
        private int progress;
        private WorldProvider wp;

        /// <summary>
        /// fight is set and cleared only by Fight sections, and showInventory only by Update when a
        /// section enables the inventory. The inventory properties combine the two.
        /// </summary>
        private bool fight;
        private bool showInventory;

        /// <summary>
        /// Sections override only the hooks they need. The empty default bodies let Welcome and
        /// WASD supply just their text and instructions.
        /// </summary>
        private interface ISection
        {
            string Description { get; }

            /// <summary>
            /// Each read of Instructions builds a new array, so ResetState reads it once per
            /// section and keeps the result.
            /// </summary>
            IInstruction[] Instructions { get; }

            void Load() { }
            void Unload() { }
            void Update() { }

            bool EnablesInventory => false;
        }

        private interface IInstruction
        {
            string Text { get; }
            bool IsDone(WorldProvider wp);
        }

        /// <summary>
        /// Latches completion: once IsDone has returned true it keeps returning true without
        /// polling again. A one-off event like a single key press therefore counts even after it is
        /// over.
        /// </summary>
        private class CachedInstruction
        {
            public IInstruction Instruction;
            public bool AlreadyDone;

            public bool IsDone(WorldProvider wp)
            {
                if (AlreadyDone)
                    return true;
                return AlreadyDone = Instruction.IsDone(wp);
            }

        }

        private class SimpleInstruction : IInstruction
        {
            public string text;
            public Func<bool> done;

            public string Text => text;

            public bool IsDone(WorldProvider wp) => done();
        }

        private static IInstruction Instruct(string text, Func<bool> done)
        {
            return new SimpleInstruction() { text = text, done = done };
        }

        /// <summary>
        /// The key name goes into the text; for example Keys.E with "to start!" gives "Press [E] to
        /// start!".
        /// </summary>
        private static IInstruction Press(Keys key, string reason = "") => Instruct($"Press [{key}] {reason}", () => Keyboard.GetState().GetKeyPressed(key));

        /// <summary>
        /// Counts every entity with a Wall component, whatever placed it. PlaceWall and RecycleWall
        /// compare against this count.
        /// </summary>
        private static int CountWalls(WorldProvider wp) =>
            wp.World.CountEntities(new QueryDescription().WithAll<Wall>());

        private class Welcome : ISection
        {
            public string Description => "Welcome to the tutorial!";

            public IInstruction[] Instructions => [Press(Keys.E, "to start!")];
        }
        private class WASD : ISection
        {
            public string Description => "You can control the characters movement with the WASD keys";

            public IInstruction[] Instructions => [
                Press(Keys.W, "to walk up"), 
                Press(Keys.A, "to walk left"), 
                Press(Keys.S, "to walk down"), 
                Press(Keys.D, "to walk right")
                ];
        }
        /// <summary>
        /// Each instance spawns its own circle on Load and removes it on Unload, so the three
        /// consecutive instances in CreateSections give three separate targets.
        /// </summary>
        private class GoToCircle : ISection
        {
            WorldProvider wp;
            Vector3 circlePosition;

            public GoToCircle(WorldProvider wp)
            {
                this.wp = wp;
            }

            string ISection.Description => "";

            /// <summary>
            /// The lambda reads circlePosition when it is polled, not when the array is built, so
            /// it sees the value set in Load. If no player exists, the position stays at the
            /// origin.
            /// </summary>
            IInstruction[] ISection.Instructions => [Instruct("Move to the circle", () =>
            {
                Vector3 playerPosition = Vector3.Zero;
                // If several entities match, the last one visited wins.
                new QueryDescription().WithAll<Player, Transform>().Query(wp.World, (Entity e, ref Player _, ref Transform tf) =>
                {
                    playerPosition = tf.Position;
                });
                return Vector3.Distance(playerPosition, circlePosition) < 1.0f;
            })];

            public void Load()
            {
                Vector2 playerPosition = wp.Util.Positions.Player.ToVector2();
                // The target lies 5 units from the player in a random direction and is clamped to
                // the map. For example, a player at (98, 50) with angle π/2 gets offset (5, 0),
                // and target X 103 is clamped to 99.
                float angle = (float)new Random().NextDouble() * (float)Math.PI * 2.0f;

                Vector2 d = 5 * new Vector2(MathF.Sin(angle), MathF.Cos(angle));
                Vector2 target = playerPosition + d;
                target.X = MathF.Max(0.0f, MathF.Min(wp.StateManager.State.MapDimensions.Width - 1, target.X));
                target.Y = MathF.Max(0.0f, MathF.Min(wp.StateManager.State.MapDimensions.Height - 1, target.Y));
                Entity target_circle = wp.Archetype.Misc.CreateCircle(target, 1.0f, Color.DeepPink);

                wp.World.Add(target_circle, new TutorialCircle() { });
                // Map X/Y become world X/Z with height zero, matching the player Transform
                // compared in the instruction. The check passes under distance 1.0.
                circlePosition = new Vector3(target.X, 0.0f, target.Y);
            }

            public void Unload()
            {
                // Destroys every TutorialCircle entity, not only the one this section created.
                wp.World.Destroy(new QueryDescription().WithAll<TutorialCircle>());
            }
        }

        private class ShowToolbar : ISection
        {
            /// <summary>
            /// Any change of the wheel value from the one read in Load, in either direction,
            /// completes the instruction.
            /// </summary>
            int scrollAtStart;

            public string Description => "At the bottom of the screen you have an inventory toolbar";

            public IInstruction[] Instructions => [
                Instruct("Scroll through your inventory", () => Mouse.GetState().ScrollWheelValue != scrollAtStart)
                ];

            public void Load()
            {
                scrollAtStart = Mouse.GetState().ScrollWheelValue;
            }

            /// <summary>
            /// Reaching this section makes Update turn on showInventory, and it stays on for all
            /// later sections.
            /// </summary>
            bool ISection.EnablesInventory => true;
        }
        private class PlaceWall : ISection
        {
            WorldProvider wp;

            public PlaceWall(WorldProvider wp)
            {
                this.wp = wp;
            }

            string ISection.Description => "Walls can be used to make certain areas inaccessible";

            IInstruction[] ISection.Instructions => [
                Instruct("Place five walls", () => CountWalls(wp) >= 5)
                ];

            public void Load()
            {
                // Resources are raised so wall placement isn't limited; Update also sets 999 every
                // frame.
                wp.StateManager.State.BuildResources = 999;
            }
        }

        private class RecycleWall : ISection
        {
            WorldProvider wp;
            /// <summary>
            /// initialWalls is the highest wall count seen since Load. Update runs before the
            /// instructions are polled each frame, so walls placed during this section raise the
            /// target. For example, 7 walls at Load plus two more placed gives 9, and the
            /// instruction then needs 4 or fewer.
            /// </summary>
            int initialWalls;

            public RecycleWall(WorldProvider wp)
            {
                this.wp = wp;
            }

            string ISection.Description => "The recycle tool can be used to remove placed structures again.";

            IInstruction[] ISection.Instructions => [
                Instruct("Remove walls", () => CountWalls(wp) <= initialWalls - 5)
                ];

            public void Load()
            {
                initialWalls = CountWalls(wp);
            }

            public void Unload()
            {
                // Removes every wall so the following sections start without any.
                wp.World.Destroy(new QueryDescription().WithAll<Wall>());
            }


            public void Update()
            {
                initialWalls = Math.Max(initialWalls, CountWalls(wp));
            }
        }

        private class Fight : ISection
        {
            WorldProvider wp;
            TutorialLevel tl;

            /// <summary>
            /// Number of crabs spawned on Load. A count above one adds an "s" to the text;
            /// otherwise a trailing space is added.
            /// </summary>
            int count;

            public Fight(WorldProvider wp, TutorialLevel tl, int count = 1)
            {
                this.wp = wp;
                this.tl = tl;
                this.count = count;
            }

            string ISection.Description => "";

            IInstruction[] ISection.Instructions => [
                Instruct(
                        $"Kill the crab{(count > 1 ? 's' : ' ')}", 
                        () => wp.World.CountEntities(new QueryDescription().WithAll<Enemy>()) == 0)
                ];

            public void Load()
            {
                // Setting fight switches the inventory properties from build to fight while this
                // section is active.
                tl.fight = true;

                // Spawn the enemy as close as the beginning of the fight, such that there
                // is no reaction time.

                Random random = new Random();

                Vector3 player_position = wp.Util.Positions.Player.ToVector3();

                int distance = 10;

                for (int i = 0; i < count; i++)
                {
                    float phi = (float)random.NextDouble() * MathF.PI * 2.0f;

                    // Each crab is placed 10 units from the player in the X/Z plane at its own
                    // random angle, so the crabs form a ring around the player.
                    Vector3 offset = distance * new Vector3(MathF.Sin(phi), 0, MathF.Cos(phi));

                    wp.Archetype.Enemy.CreateCrabEnemy(player_position + offset);
                }
            }

            public void Unload()
            {
                tl.fight = false;
            }
        }

        private class BuildTurret : ISection
        {
            WorldProvider wp;

            public BuildTurret(WorldProvider wp)
            {
                this.wp = wp;
            }

            string ISection.Description => "Phew, that was quite stressful.\nYou can also defend yourself with the help of turrets";

            IInstruction[] ISection.Instructions => [
                Instruct("Place down a turret", () => wp.World.CountEntities(new QueryDescription().WithAll<Turret>()) > 0)
                ];

            public void Load()
            {
                // Unlocks the tower inventory, then repeats the range, health and damage upgrade
                // unlocks ten times each.
                wp.StateManager.UnlockUpgrade( new TowerInventoryUpgrade().Key, true);
                for (int i = 0; i < 10; i++ )
                {
                    wp.StateManager.UnlockUpgrade( new TowerRangeUprade().Key, true);
                    wp.StateManager.UnlockUpgrade( new TowerHealthUprade().Key, true);
                    wp.StateManager.UnlockUpgrade( new TowerDamageUprade().Key, true);
                }
            }

            public void Unload()
            {
                // Empties the whole unlocked upgrade collection, including anything unlocked
                // before this section.
                wp.StateManager.State.UnlockedUpgrades.Clear();
            }
        }


        public TutorialLevel(WorldProvider _wp)
        {
            wp = _wp;
        }

        /// <summary>
        /// The order here is the tutorial order; progress walks this array from index 0.
        /// </summary>
        private ISection[] CreateSections()
        {
            return
                [
                new Welcome(),
                new WASD(),
                new GoToCircle(wp),
                new GoToCircle(wp),
                new GoToCircle(wp),
                new ShowToolbar(),
                new PlaceWall(wp),
                new RecycleWall(wp),
                new Fight(wp, this),
                new BuildTurret(wp),
                new Fight(wp, this, count: 10)
                ];
        }

        private void ResetState()
        {
            sections = CreateSections();
            instructions = new CachedInstruction[sections.Length][];
            for (int i = 0; i < sections.Length; i++)
            {
                // Reading Instructions once here fixes the instruction objects for the whole run,
                // and every cache starts as not done.
                IInstruction[] section_instructions = sections[i].Instructions;
                instructions[i] = new CachedInstruction[section_instructions.Length];

                for (int k = 0; k < section_instructions.Length; k++)
                {
                    instructions[i][k] = new CachedInstruction() { Instruction = section_instructions[k], AlreadyDone = false };
                }
            }
            progress = 0;
            fight = false;
        }

        public virtual string Name => "Tutorial";

        public void Load()
        {
            int width = 100, height = 100;
            // ResetState runs first so sections exist before the first Update. The first section's
            // Load is not called here; Update calls Load only on sections it advances to.
            ResetState();

            wp.Archetype.Misc.CreateCheckerboardFloor();

            // The player starts at the center tile, (50, 50) for the 100 by 100 map.
            wp.Archetype.Player.Create(new GridPosition(width / 2, height / 2));
            wp.Archetype.Cursor.Create(GridPosition.Zero);
            // FloorTiles is cleared, then filled with sand for every tile of the grid, so every
            // map coordinate has an entry.
            wp.FloorTiles.Clear();
            wp.StateManager.State.MapDimensions = new MapDimensions(width, height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    wp.FloorTiles.Add(new(x, y), FloorType.Sand);
                }
            }
        }
        public void Unload() { }

        public void Update(GameTime gameTime)
        {
            // Forced every frame, even after the tutorial is done, so building never runs out of
            // resources.
            wp.StateManager.State.BuildResources = 999;
            if (Done)
                return;

            // The section's Update runs before the completion check, so RecycleWall's wall target
            // is current when its instruction is polled.
            sections[progress].Update();

            // All stops at the first instruction not yet done, so later instructions are polled
            // only once every earlier one has latched. The WASD keys are therefore taken in order.
            if (instructions[progress].All(i => i.IsDone(wp)))
            {
                // The finished section is unloaded before the next one is loaded, so cleanup such
                // as destroying circles or walls happens before the next section spawns anything.
                sections[progress].Unload();
                progress++;
                if (!Done)
                {
                    // The next section is loaded only while progress still indexes a section.
                    // After the last one, Done is true and Update stops at the early return.
                    sections[progress].Load();
                    if (sections[progress].EnablesInventory)
                    {
                        showInventory = true;
                    }
                }
            }
        }

        public List<GeonBit.UI.Entities.Entity> SpecificUI()
        {
            return [new TutorialUI(this)];
        }

        public float GetTimeOfDay()
        {
            return 0.25f;
        }

        /// <summary>
        /// The fight inventory shows only during a Fight section after the inventory was enabled;
        /// ActiveBattle follows the same condition.
        /// </summary>
        public bool ShowFightInventory => fight && showInventory;
        public bool FightInventoryEnabled => ShowFightInventory;

        public bool ShowBuildInventory => !fight && showInventory;
        public bool BuildInventoryEnabled => ShowBuildInventory;
        public bool ActiveBattle => ShowFightInventory;
        public bool Done => progress >= sections.Length;
        public bool ShowBuildingRanges => false;

        /// <summary>
        /// Returns the description followed by each instruction not yet latched, one per line, so
        /// done instructions drop out of the text. A section with an empty description yields text
        /// that starts with a newline.
        /// </summary>
        public string CurrentText
        {
            get
            {
                if (Done)
                    return "All Done!";
                string text = sections[progress].Description;
                foreach (CachedInstruction i in instructions[progress])
                {
                    if(!i.AlreadyDone)
                        text += '\n' + i.Instruction.Text;
                }
                return text;
            }
        }
    }
}
