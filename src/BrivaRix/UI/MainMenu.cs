/*
 * The main menu screen passes three image buttons for play, tutorial and exit to a Menu entity,
 * and it is shown only while the state manager reports the main menu. Play and tutorial load a
 * level from the world provider and, when the camera is top-down, start a zoom animation.
 */
using BrivaRix.Components;
using BrivaRix.Systems;
using BrivaRix.Systems.Camera;
using GeonBit.UI.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.UI
{
    public class MainMenu : Entity
    {
        WorldProvider _wp;
        BrivaRixGame _game;
        public Menu Menu;

        public MainMenu(BrivaRixGame game, WorldProvider wp)
        {
            _wp = wp;
            _game = game;
            this.Anchor = Anchor.TopLeft;

            Padding = Vector2.Zero;
            Size = new Vector2(0, 0);
            Menu = new Menu(_game, _wp);
            
            Entity playBtn = new ImageButton(_wp, "playbutton", SoundEffectEnum.PlayButtonReleased) { OnClick = handlePlayButtonClick };
            Entity tutorialBtn = new ImageButton(_wp, "tutorialbutton", SoundEffectEnum.PlayButtonReleased) { OnClick = handleTutorialButtonClick };
            Entity exitBtn = new ImageButton(_wp, "exitbutton") { OnClick = (Entity _) => { game.Exit(); } };

            Menu.Initialize(playBtn, tutorialBtn, exitBtn);

            this.AddChild(Menu);
        }

        public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
        {
            // Rechecked on every update, so leaving the main-menu state hides the screen on the
            // next frame.
            Visible = _wp.StateManager.InMainMenu();

            base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
        }

        private void handlePlayButtonClick (Entity btn)
        {
            // With Debug:Cinematic set, a fresh cinematic level is loaded instead of the first
            // level, and no zoom runs.
            if (_wp.Config.GetValue<bool>("Debug:Cinematic"))
            {
                _wp.LoadLevel(new CinematicLevel(_wp));
                return;
            }

            _wp.LoadLevel(_wp.Levels[0]);

            if (_wp.Camera is TopDownCamera topdown)
            {
                topdown.AnimateZoom(30);
            }

        }

        private void handleTutorialButtonClick (Entity btn)
        {
            // The tutorial is the second entry of the level list; the main game is the first.
            _wp.LoadLevel(_wp.Levels[1]);

            if (_wp.Camera is TopDownCamera topdown)
                topdown.AnimateZoom(30);
        }
    }
}
