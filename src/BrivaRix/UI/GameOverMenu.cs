/*
 * Game-over screen: a splash image scaled to a share of the window height, with "try again" and
 * "exit" buttons stacked under it. It is visible only while the level is in its GameOver state.
 * Update recomputes the button spacing from the current pixel height. Try again reloads the first
 * level, and exit returns to the main menu.
 */
using System.Diagnostics.CodeAnalysis;
using BrivaRix.Components.Hitpoints;
using GeonBit.UI.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace BrivaRix.UI;

public class GameOverMenu: Entity
{
    private Systems.WorldProvider _wp;
    private WaveLevel _level;
    
    ImageButton ExitButton;
    ImageButton TryAgainButton;
    
    Image SplashScreen;
    
    /// <summary>
    /// Fractions of the available height: the splash takes 45%, the buttons' space 30%, and the gap
    /// above the buttons 10%.
    /// </summary>
    private const float HEADER_HEIGHT = 0.450f;
    private const float BUTTON_SPACE_HEIGHT = 0.300f;
    private const float MARGIN_TOP_BUTTONS = 0.100f;

    public GameOverMenu(Systems.WorldProvider wp, WaveLevel level) : base(null, Anchor.Auto, null)
    {
        _wp = wp;
        _level = level;
        Anchor = Anchor.TopLeft;
        Size = Vector2.Zero;
        Padding = Vector2.Zero;

        int windowHeight = _wp.Config.GetValue<int>("Game:WindowHeight");
        SplashScreen = new Image("UI/gameover/gameover", null, ImageDrawMode.Stretch, Anchor.AutoCenter, Vector2.Zero);
        // Scales the image so its height fills HEADER_HEIGHT of the window. For example, a
        // 1080-pixel window gives 486 pixels, and a 243-pixel-tall texture gets scale 2. Width and
        // height are multiplied by the same factor, so the aspect ratio is kept.
        var scale = windowHeight * HEADER_HEIGHT / SplashScreen.Texture.Height;
        SplashScreen.Size = new Vector2(SplashScreen.Texture.Width, SplashScreen.Texture.Height) * scale;
        AddChild(SplashScreen);

        TryAgainButton = new ImageButton(_wp, "tryagainbutton", SoundEffectEnum.PlayButtonReleased);
        TryAgainButton.OnClick = OnTryAgainClick;
        ExitButton = new ImageButton(_wp, "exitbutton");
        ExitButton.OnClick = OnExitClick;
        foreach (var button in new[] { TryAgainButton, ExitButton })
        {
            button.Anchor = Anchor.AutoCenter;
            // The button height is a quarter of BUTTON_SPACE_HEIGHT, which is 0.075.
            button.SetImageSize(new Vector2(0.2f, BUTTON_SPACE_HEIGHT / 4));
            AddChild(button);
        }
    }
    
    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled,
        Point scrollVal)
    {

        Visible = _level.State == Systems.LevelState.GameOver;
        
        var size = CalcActualSizeInPixels(Size);
        
        // Recomputed on every Update from the current pixel height, so the gap above and between
        // the buttons follows size changes.
        TryAgainButton.SpaceBefore = new Vector2(0,size.Y * MARGIN_TOP_BUTTONS);
        TryAgainButton.SpaceAfter = new Vector2(0, 0.03f * size.Y);
        
        
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
    }
    
    void OnTryAgainClick(Entity entity)
    {
        // Restarts from the first entry in Levels, whichever level was lost.
        _wp.LoadLevel(_wp.Levels[0]);
    }
    void OnExitClick(Entity entity)
    {
        _wp.StateManager.GoToMainMenu();
    }
}
