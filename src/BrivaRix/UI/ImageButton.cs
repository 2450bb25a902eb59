/*
 * A clickable image button made of three stacked texture children for the regular, hover and
 * pressed looks, with only one visible at a time. An invisible panel is added last and brought to
 * the front, so it receives the mouse events and forwards them to the button. Its handlers switch
 * the visible texture through the state methods. Each state change that makes a noise creates a
 * non-3D Sound component in the world held by the WorldProvider.
 */
using BrivaRix.Components;
using BrivaRix.Systems;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.UI
{
    public class ImageButton : Entity
    {
        WorldProvider _wp;
        Image _regularTexture;
        Image _hoverTexture;
        Image _pressedTexture;
        PanelBase _eventCatcher;
        SoundEffectEnum _enterSound;
        SoundEffectEnum _pressedSound;
        SoundEffectEnum _releasedSound;

        public ImageButton(WorldProvider wp, string regularTexture, string hoverTexture, string pressedTexture, float scale = 1.0f, Anchor anchor = Anchor.Auto, SoundEffectEnum enterSound = SoundEffectEnum.ButtonEnter, SoundEffectEnum pressedSound = SoundEffectEnum.ButtonPressed, SoundEffectEnum releasedSound = SoundEffectEnum.ButtonReleased, Vector2? offset = null) : base(Vector2.Zero, anchor, offset)
        {
            _wp = wp;
            _enterSound = enterSound;
            _pressedSound = pressedSound;
            _releasedSound = releasedSound;

            _regularTexture = new Image(regularTexture, null, ImageDrawMode.Stretch, Anchor.Center, Vector2.Zero);
            _hoverTexture = new Image(hoverTexture, null, ImageDrawMode.Stretch, Anchor.Center, Vector2.Zero);
            _pressedTexture = new Image(pressedTexture, null, ImageDrawMode.Stretch, Anchor.Center, Vector2.Zero);

            // A zero size makes each texture fill the button, so the three images overlap exactly
            // and resizing the button resizes all of them.
            _regularTexture.Size = Vector2.Zero;
            _hoverTexture.Size = Vector2.Zero;
            _pressedTexture.Size = Vector2.Zero;

            this.Size = Vector2.Zero;
            this.Padding = Vector2.Zero;

            _eventCatcher = new PanelBase(this.Size, PanelSkin.None, Anchor.Center, Vector2.Zero);
            _eventCatcher.Size = Vector2.Zero;
            // The catcher covers the whole button and passes its events on to it, so OnClick
            // handlers set on the button fire even though the catcher sits above the images.
            _eventCatcher.PropagateEventsTo(this);

            // Hidden for now
            _hoverTexture.Visible = false;
            _pressedTexture.Visible = false;

            AddChild(_regularTexture);
            AddChild(_hoverTexture);
            AddChild(_pressedTexture);
            AddChild(_eventCatcher);

            // Kept in front so the mouse hits the catcher rather than whichever image is currently
            // visible.
            _eventCatcher.BringToFront();

            // Attach event handlers to the event catcher
            _eventCatcher.OnMouseDown += (en) =>
            {
                // Handle pressed state
                HandlePressedState();
            };

            _eventCatcher.OnMouseReleased += (en) =>
            {
                // Handle release state (to hover or regular state)
                HandleReleasedState();
                // The release step already restored the regular texture and played the release
                // sound. If the cursor is still over the button, it returns to the hover look
                // without replaying the enter sound.
                if (this.IsMouseOver)
                    HandleEnterState(false);
                else
                    HandleRegularState(); // Handle regular state if the mouse is no longer over the button
            };

            _eventCatcher.OnMouseLeave += (en) =>
            {
                // Change to a regular texture when the mouse leaves
                HandleRegularState();
            };

            _eventCatcher.OnMouseEnter += (en) =>
            {
                HandleEnterState();
            };
        }

        /// <summary>
        /// Builds the three texture paths from one name, with scale 1, automatic anchor and the
        /// default enter and press sounds. For example, "playbutton" gives
        /// UI/playbutton/playbutton, UI/playbutton/playbutton_highlighted and
        /// UI/playbutton/playbutton_down.
        /// </summary>
        public ImageButton(WorldProvider wp, string textureName, SoundEffectEnum releasedSound = SoundEffectEnum.ButtonReleased) : this(wp, $"UI/{textureName}/{textureName}", $"UI/{textureName}/{textureName}_highlighted", $"UI/{textureName}/{textureName}_down", 1f, Anchor.Auto, SoundEffectEnum.ButtonEnter,  SoundEffectEnum.ButtonPressed, releasedSound) { }


        // Helper methods to handle different button states
        public void HandleRegularState()
        {
            _regularTexture.Visible = true;
            _hoverTexture.Visible = false;
            _pressedTexture.Visible = false;
        }

        public void HandleEnterState(bool sound = true)
        {
            _hoverTexture.Visible = true;
            _regularTexture.Visible = false;
            _pressedTexture.Visible = false;
            if (sound)
                _wp.World.Create(new Sound { SoundEffect = _enterSound, PlayEffect = true, Is3D = false });
        }

        public void HandlePressedState()
        {
            _pressedTexture.Visible = true;
            _hoverTexture.Visible = false;
            _regularTexture.Visible = false;
            _wp.World.Create(new Sound { SoundEffect = _pressedSound, PlayEffect = true, Is3D = false });

        }

        /// <summary>
        /// Shows the regular texture before the release handler decides whether the hover look
        /// applies.
        /// </summary>
        public void HandleReleasedState()
        {
            HandleRegularState();
            _wp.World.Create(new Sound { SoundEffect = _releasedSound, PlayEffect = true, Is3D = false });

        }

        /// <summary>
        /// The textures and the event catcher have zero size and so follow this size.
        /// </summary>
        public void SetImageSize(Vector2 size)
        {
            Size = size;
        }
    }
}
