/*
 * Builds a full-window overlay menu whose size comes from the configured window dimensions. It
 * holds a see-through background panel and a left column with a scaled banner followed by the
 * entities the caller passes in, stacked top to bottom. Initialize creates and attaches all of
 * these, so a Menu shows nothing until it runs. PauseMenu wraps a Menu with resume, main-menu and
 * hidden third buttons, and each frame it shows itself only while the state manager reports a
 * pause outside the main menu.
 */
using System.Numerics;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Systems;
using GeonBit.UI.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace BrivaRix.UI;

public class Menu : Entity
{
    private WorldProvider _wp;
    private BrivaRixGame _game;
    private Panel _itemsPanel;
    public Image Header { get; set; }
    public ImageButton ExitButton { get; set; }
    public ImageButton PlayButton { get; set; }
    public Panel Panel { get; set; }

    /// <summary>
    /// The menu entity itself has zero size and no padding; the visible area is the absolutely
    /// sized Panel that Initialize adds as its child.
    /// </summary>
    public Menu(BrivaRixGame game, WorldProvider wp) : base(null, Anchor.Auto, null)
    {
        _game = game;
        _wp = wp;
        Padding = System.Numerics.Vector2.Zero;
        Anchor = Anchor.TopLeft;
        Size = new Vector2(0f, 0f);
    }

    public void Initialize(params Entity[] menuItems)
    {
        // GetValue returns 0 for a missing key, which would give both panels zero width or height.
        int windowHeight = _wp.Config.GetValue<int>("Game:WindowHeight");
        int windowWidth = _wp.Config.GetValue<int>("Game:WindowWidth");

        Panel = new Panel(
            new Vector2(windowWidth, windowHeight),
            PanelSkin.None,
            Anchor.Center,
            new Vector2(0, 0)
        );
        Panel.Padding = Microsoft.Xna.Framework.Vector2.Zero;

        // The item column is 30% of the window wide, full height, and inset 2% from the left: a
        // 1280 px wide window gives a 384 px column offset by 25.6 px.
        _itemsPanel = new Panel(
            new Vector2(0.30f * windowWidth, windowHeight),
            PanelSkin.None,
            Anchor.TopLeft,
            new Vector2(0.02f * windowWidth, 0)
        );

        Header = new Image("UI/bannerlogo/bannerlogo", null, ImageDrawMode.Stretch, Anchor.TopLeft, new(0, 50));
        // Scales the banner so its height is 45% of the window, and applies the same factor to
        // width to keep its aspect ratio. For example, a 720 px window and a 240 px tall texture
        // give scale 1.35 and a 324 px tall header.
        var scale = windowHeight * 0.45f / Header.Texture.Height;
        Header.Size = new Vector2(Header.Texture.Width, Header.Texture.Height) * scale;
        _itemsPanel.AddChild(Header);

        for (int i = 0; i < menuItems.Length; i++)
        {
            Entity menuItem = menuItems[i];
            menuItem.Anchor = Anchor.Auto;
            // Values below 1 are read by GeonBit as fractions of the parent, so each item takes
            // 70% of the column width and 7% of its height.
            Vector2 sizeVector = new Vector2(0.7f, 0.07f);
            if (menuItem is ImageButton btn)
            {
                btn.SetImageSize(sizeVector);
                menuItem.Size = sizeVector;
                // Only image buttons get vertical spacing, equal to 3% of the window height (21.6
                // px at 720 px), so other items sit directly against the next one.
                menuItem.SpaceAfter = new(0, 0.03f * windowHeight);
            }
            else
            {
                menuItem.Size = sizeVector;
            }

            _itemsPanel.AddChild(menuItem);
        }

        var backgroundPanel = new BackgroundPanel(opacity: 120);
        Panel.AddChild(backgroundPanel);
        Panel.AddChild(_itemsPanel);
        // The background is pushed behind the item column so the column draws over it.
        backgroundPanel.SendToBack();

        AddChild(Panel);
    }
}
public class PauseMenu : Entity
{
    WorldProvider _wp;
    private BrivaRixGame _game;
    public Menu Menu;

    public PauseMenu(BrivaRixGame game, WorldProvider wp) : base(null, Anchor.Auto, null)
    {
        _wp = wp;
        _game = game;
        Anchor = Anchor.TopLeft;
        Padding = Microsoft.Xna.Framework.Vector2.Zero;

        Menu = new(_game, _wp);

        var playButton = new ImageButton(_wp,
                                        "UI/resumebutton/resumebutton",
                                        "UI/resumebutton/resumebutton_highlighted",
                                        "UI/resumebutton/resumebutton_down",
                                        1f, enterSound: SoundEffectEnum.ButtonEnter, pressedSound: SoundEffectEnum.ButtonPressed, releasedSound: SoundEffectEnum.ButtonReleased);
        // Resuming toggles the pause state; the Update below then hides this menu because IsPaused
        // no longer holds.
        playButton.OnClick = (Entity) =>
        {
            _wp.StateManager.TogglePauseMenu();
        };

        var mainMenuButton = new ImageButton(_wp,
                                            "UI/mainmenubutton/mainmenubutton",
                                            "UI/mainmenubutton/mainmenubutton_highlighted",
                                            "UI/mainmenubutton/mainmenubutton_down",
                                            1f, enterSound: SoundEffectEnum.ButtonEnter, pressedSound: SoundEffectEnum.ButtonPressed, releasedSound: SoundEffectEnum.ButtonReleased);
        mainMenuButton.OnClick = (Entity) =>
        {
            _wp.StateManager.GoToMainMenu();
        };

        var controlsButton = new ImageButton(_wp,
                                            "UI/mainmenubutton/mainmenubutton",
                                            "UI/mainmenubutton/mainmenubutton_highlighted",
                                            "UI/mainmenubutton/mainmenubutton_down",
                                            1f, enterSound: SoundEffectEnum.ButtonEnter, pressedSound: SoundEffectEnum.ButtonPressed, releasedSound: SoundEffectEnum.ButtonReleased);
        // Although hidden, this button is still passed to Initialize and added to the column.
        controlsButton.Visible = false;

        Menu.Initialize([playButton, mainMenuButton, controlsButton]);
        AddChild(Menu);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Microsoft.Xna.Framework.Point scrollVal)
    {
        // Visibility is recomputed every frame from the state manager before the base update, so
        // pausing and unpausing need no extra wiring.
        Visible = _wp.StateManager.IsPaused() && !_wp.StateManager.InMainMenu();
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
    }
}
