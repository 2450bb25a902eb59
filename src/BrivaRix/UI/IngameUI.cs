/*
 * Owns the game's GeonBit UI. Initialize sets up the library, builds the four shared screens and
 * adds them to the active interface, scales text to the configured window height and swaps in the
 * game font. Level loads insert the level's own UI entities beneath the shared screens, and level
 * unloads remove and dispose them. Update and Draw forward to the active UserInterface, and the
 * hover checks tell whether the mouse is over any visible shared or level entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Systems;
using GeonBit.UI;
using GeonBit.UI.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.UI
{

    public class IngameUI : Loadable
    {

        MainMenu MainMenu;
        public Inventory Inventory;
        PauseMenu PauseMenu;
        DebugInfo DebugInfo;

        BrivaRixGame game;
        WorldProvider wp;

        List<Entity> _interfaces = new List<Entity>();

        List<Entity> levelSpecificEntities = new List<Entity>();

        public SpriteFont Font;

        public SpriteFont DefaultFont;

        public float OffsetScaling;

        /// <summary>
        /// True when any visible entity from either list reports the mouse over it; a hidden screen
        /// never counts.
        /// </summary>
        public bool isMouseOverUI => OverUI(_interfaces) || OverUI(levelSpecificEntities);

        private static bool OverUI(List<Entity> entities)
        {
            return entities.Any(e => e.IsMouseOver && e.IsVisible());
        }

        public void Initialize(BrivaRixGame game, WorldProvider wp)
        {
            GeonBit.UI.UserInterface.Initialize(wp.Content, "holdatbay");
            this.game = game;
            this.wp = wp;

            Font = wp.Content.Load<SpriteFont>("Fonts/Galderglynn");

            _interfaces.Add(this.PauseMenu = new PauseMenu(game, wp));
            _interfaces.Add(this.MainMenu = new MainMenu(game, wp));
            _interfaces.Add(this.DebugInfo = new DebugInfo(wp));
            _interfaces.Add(this.Inventory = new Inventory(wp));

            AddEntities(_interfaces);

            // Only 720, 1080 and 2160 are handled: 720 gives a text base size of about 0.267 and
            // an offset scale of 2/3, 1080 gives 0.4 and 1, and 2160 gives 0.8 and 2. Any other
            // height leaves both untouched, so OffsetScaling stays 0.
            var resolution = wp.Config.GetValue<int>("Game:WindowHeight");
            switch (resolution)
            {
                case 720:
                    Paragraph.BaseSize = 0.15f * 16f / 9;
                    OffsetScaling = 2f / 3;
                    break;
                case 1080:
                    Paragraph.BaseSize = 0.15f * 16f / 9 * 3 / 2;
                    OffsetScaling = 1f;
                    break;
                case 2160:
                    Paragraph.BaseSize = 0.15f * 16f / 9 * 3 / 2 * 2;
                    OffsetScaling = 2f;
                    break;
            }

            UserInterface.Active.ShowCursor = false;
            UserInterface.TimeToShowTooltipText = 0.5f;

            // Keeps the library's original first font in DefaultFont before replacing that slot
            // with the loaded game font.
            DefaultFont = Resources.Instance.Fonts[0];
            Resources.Instance.Fonts[0] = Font;
        }

        private void AddEntities(List<Entity> entities)
        {
            // Walks the list backwards, so the first entry is added last; for the shared list,
            // Inventory goes in first and PauseMenu last.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                UserInterface.Active.AddEntity(entities[i]);
            }
        }

        private void RemoveEntities(List<Entity> entities, bool dispose = false)
        {
            foreach (var e in entities)
            {
                UserInterface.Active.RemoveEntity(e);
                if (dispose && e is IDisposable die)
                    die.Dispose();
            }
        }

        public void OnLevelLoad()
        {
            // Overwrites the stored level list, so OnLevelUnload must have run first to remove and
            // dispose the previous level's entities.
            levelSpecificEntities = wp.Level.SpecificUI();
            // The shared screens are taken out and re-added after the level entities, so they
            // follow them in the UI root's child order.
            RemoveEntities(_interfaces);
            AddEntities(levelSpecificEntities);
            AddEntities(_interfaces);
        }

        public void OnLevelUnload()
        {
            RemoveEntities(levelSpecificEntities, true);
            levelSpecificEntities.Clear();
        }


        public void Update(GameTime gameTime)
        {
            UserInterface.Active.Update(gameTime);
        }

        public void Draw(SpriteBatch spritebatch)
        {
            UserInterface.Active.Draw(spritebatch);
        }

        public void HandleEscape()
        {
            if (wp.StateManager.InMainMenu())
            {
                game.Exit();
            }
            else
            {
                // On a wave level in the game-over state, escape returns to the main menu instead
                // of toggling the pause menu.
                if (wp.Level is WaveLevel { State: LevelState.GameOver })
                    wp.StateManager.GoToMainMenu();
                else
                    wp.StateManager.TogglePauseMenu();
            }
        }

        /// <summary>
        /// Entities outside the shared and level lists always yield false.
        /// </summary>
        public bool IsMouseOverUiEntity(Entity e)
        {
            if (_interfaces.Contains(e) || levelSpecificEntities.Contains(e))
                return e.IsMouseOver && e.IsVisible();
            return false;
        }
    }
}
