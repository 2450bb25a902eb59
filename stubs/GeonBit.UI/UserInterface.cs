// Stand-in for GeonBit.UI: the UI manager and shared resources, written from this project's callers.
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GeonBit.UI;

public class Resources
{
    public static Resources Instance { get; } = new();
    public Texture2D WhiteTexture;
    public SpriteFont[] Fonts = new SpriteFont[1];
}

public class UserInterface
{
    public static UserInterface Active { get; private set; }
    public static float TimeToShowTooltipText;
    public bool ShowCursor = true;

    internal ContentManager Content;
    internal Vector2 MousePosition;
    readonly GraphicsDevice _device;
    readonly Entity _root = new(null, Anchor.TopLeft, null);
    Entity _hovered, _pressed;
    bool _wasDown;

    UserInterface(ContentManager content, GraphicsDevice device)
    {
        Content = content;
        _device = device;
    }

    internal Rectangle ScreenRect => new(0, 0, _device.PresentationParameters.BackBufferWidth, _device.PresentationParameters.BackBufferHeight);

    /// <summary>
    /// Only the theme's Regular font is loaded here; GeonBit.UI also loads the theme's other fonts,
    /// textures and styles.
    /// </summary>
    public static void Initialize(ContentManager content, string theme)
    {
        var device = ((IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
        Active = new UserInterface(content, device);
        Resources.Instance.Fonts[0] = content.Load<SpriteFont>($"GeonBit.UI/themes/{theme}/fonts/Regular");
        Resources.Instance.WhiteTexture = new Texture2D(device, 1, 1);
        Resources.Instance.WhiteTexture.SetData(new[] { Color.White });
    }

    public void AddEntity(Entity entity) => _root.AddChild(entity);

    public void RemoveEntity(Entity entity) => _root.RemoveChild(entity);

    public void Update(GameTime gameTime)
    {
        var mouse = Mouse.GetState();
        MousePosition = mouse.Position.ToVector2();
        Entity target = null, dragTarget = null;
        bool handled = false;
        // Top-level entities are always updated: their overrides decide their own visibility.
        foreach (var e in _root.TopDownChildren())
            e.Update(ref target, ref dragTarget, ref handled, Point.Zero);

        if (target != _hovered)
        {
            _hovered?.Raise(e => e.OnMouseLeave);
            target?.Raise(e => e.OnMouseEnter);
            _hovered = target;
        }
        bool down = mouse.LeftButton == ButtonState.Pressed;
        if (down && !_wasDown)
        {
            _pressed = target;
            target?.Raise(e => e.OnMouseDown);
        }
        else if (!down && _wasDown && _pressed != null)
        {
            _pressed.Raise(e => e.OnMouseReleased);
            if (_pressed == target)
                target.Raise(e => e.OnClick);
            _pressed = null;
        }
        _wasDown = down;
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        spriteBatch.Begin();
        foreach (var e in _root.Children)
            e.Draw(spriteBatch);
        if (ShowCursor)
            spriteBatch.Draw(Resources.Instance.WhiteTexture, new Rectangle(MousePosition.ToPoint(), new Point(6)), Color.White);
        spriteBatch.End();
    }
}
