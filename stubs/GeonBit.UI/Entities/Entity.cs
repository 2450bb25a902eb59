// Stand-in for GeonBit.UI: the entity base class (layout, visibility, children, mouse events), written from this project's callers.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GeonBit.UI.Entities;

/// <summary>
/// Entities are laid out against their parent's padded rectangle; Update runs through the children
/// topmost first to pick the one mouse target, and Draw paints each parent before its children.
/// </summary>
public delegate void EventCallback(Entity entity);

public enum Anchor { Auto, AutoCenter, TopLeft, TopCenter, TopRight, Center, BottomLeft, BottomCenter }

public enum DrawPhase { Base }

public class Entity
{
    internal readonly List<Entity> Children = new();
    internal Entity Parent;
    Entity _propagateTo;
    protected bool _isMouseOver;

    public Anchor Anchor;
    public Vector2 Size, Offset, Padding, SpaceBefore, SpaceAfter;
    public float Scale = 1f;
    public bool Visible = true, InheritParentState;
    public Color FillColor = Color.White, OutlineColor = Color.Black;
    public int OutlineWidth;
    public byte Opacity = 255, OutlineOpacity = 255;
    public EventCallback OnClick, OnMouseDown, OnMouseReleased, OnMouseEnter, OnMouseLeave;

    public Entity(Vector2? size = null, Anchor anchor = Anchor.Auto, Vector2? offset = null)
    {
        Size = size ?? Vector2.Zero;
        Anchor = anchor;
        Offset = offset ?? Vector2.Zero;
    }

    public bool IsMouseOver => _isMouseOver;

    public bool IsVisible() => Visible && (Parent == null || Parent.IsVisible());

    /// <summary>
    /// A child that already has a parent is just re-parented here and stays in its old parent's
    /// list, whereas GeonBit.UI throws in that case. The second argument here puts the child first,
    /// while GeonBit.UI's second argument is inheritParentState.
    /// </summary>
    public void AddChild(Entity child, bool addToBeginning = false)
    {
        child.Parent = this;
        Children.Insert(addToBeginning ? 0 : Children.Count, child);
    }

    internal void RemoveChild(Entity child)
    {
        Children.Remove(child);
        child.Parent = null;
    }

    public void ClearChildren()
    {
        foreach (var child in Children)
            child.Parent = null;
        Children.Clear();
    }

    public void BringToFront()
    {
        Parent?.Children.Remove(this);
        Parent?.Children.Add(this);
    }

    public void SendToBack()
    {
        Parent?.Children.Remove(this);
        Parent?.Children.Insert(0, this);
    }

    public void PropagateEventsTo(Entity other) => _propagateTo = other;

    internal void Raise(Func<Entity, EventCallback> handler)
    {
        handler(this)?.Invoke(this);
        _propagateTo?.Raise(handler);
    }

    bool TakesMouse => OnClick != null || OnMouseDown != null || OnMouseReleased != null || OnMouseEnter != null
        || OnMouseLeave != null || _propagateTo != null;

    internal Entity[] TopDownChildren()
    {
        var children = Children.ToArray();
        Array.Reverse(children);
        return children;
    }

    /// <summary>Updates the visible children, topmost first, then this entity. The mouse goes to the first
    /// entity under it that handles mouse events; entities without handlers let it through.</summary>
    public virtual void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        if (!Visible)
        {
            _isMouseOver = false;
            return;
        }
        foreach (var child in TopDownChildren())
            if (child.Visible)
                child.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);

        _isMouseOver = InheritParentState && Parent != null ? Parent._isMouseOver : IsTouching(GetMousePos(null));
        if (_isMouseOver && targetEntity == null && !InheritParentState && TakesMouse)
        {
            targetEntity = this;
            wasEventHandled = true;
        }
    }

    public Vector2 GetMousePos(Vector2? addVector) => UserInterface.Active.MousePosition + (addVector ?? Vector2.Zero);

    public bool IsTouching(Vector2 point) => CalcDestRect().Contains(point);

    internal Rectangle InnerRect()
    {
        var rect = CalcDestRect();
        rect.Inflate(-(int)Padding.X, -(int)Padding.Y);
        return rect;
    }

    Rectangle ParentRect => Parent?.InnerRect() ?? UserInterface.Active.ScreenRect;

    /// <summary>A size component of 0 (or less) fills the parent's inner size, one in (0,1] is a fraction of it, a larger one is pixels.</summary>
    public Point CalcActualSizeInPixels(Vector2 size)
    {
        var parent = ParentRect;
        return new Point(Pixels(size.X, parent.Width), Pixels(size.Y, parent.Height));
    }

    static int Pixels(float value, int parent) => value <= 0 ? parent : value <= 1 ? (int)(value * parent) : (int)value;

    protected virtual Point ActualSize() => CalcActualSizeInPixels(Size);

    /// <summary>Offsets point inwards from the anchor: bottom anchors move up, right anchors move left.</summary>
    public Rectangle CalcDestRect()
    {
        var parent = ParentRect;
        var size = ActualSize();
        int x = (int)Offset.X, y = (int)Offset.Y;
        int left = parent.X + x, center = parent.Center.X - size.X / 2 + x, right = parent.Right - size.X - x;
        int top = parent.Y + y, bottom = parent.Bottom - size.Y - y;
        var position = Anchor switch
        {
            Anchor.TopLeft => new Point(left, top),
            Anchor.TopCenter => new Point(center, top),
            Anchor.TopRight => new Point(right, top),
            Anchor.Center => new Point(center, parent.Center.Y - size.Y / 2 + y),
            Anchor.BottomLeft => new Point(left, bottom),
            Anchor.BottomCenter => new Point(center, bottom),
            _ => new Point(Anchor == Anchor.AutoCenter ? center : left, AutoTop(parent.Y) + y),
        };
        return new Rectangle(position, size);
    }

    /// <summary>Auto anchors flow below the previous visible sibling.</summary>
    int AutoTop(int parentTop)
    {
        for (int i = (Parent?.Children.IndexOf(this) ?? 0) - 1; i >= 0; i--)
        {
            var previous = Parent.Children[i];
            if (previous.Visible)
                return previous.CalcDestRect().Bottom + (int)previous.SpaceAfter.Y + (int)SpaceBefore.Y;
        }
        return parentTop + (int)SpaceBefore.Y;
    }

    internal void Draw(SpriteBatch spriteBatch)
    {
        if (!Visible)
            return;
        DrawEntity(spriteBatch, DrawPhase.Base);
        foreach (var child in Children)
            child.Draw(spriteBatch);
    }

    protected virtual void DrawEntity(SpriteBatch spriteBatch, DrawPhase phase) { }

    internal static void FillRect(SpriteBatch spriteBatch, Rectangle rect, Color color, byte opacity) =>
        spriteBatch.Draw(Resources.Instance.WhiteTexture, rect, color * (opacity / 255f));

    internal void DrawOutlineRect(SpriteBatch spriteBatch, Rectangle r)
    {
        int w = OutlineWidth;
        if (w <= 0)
            return;
        FillRect(spriteBatch, new Rectangle(r.X - w, r.Y - w, r.Width + 2 * w, w), OutlineColor, OutlineOpacity);
        FillRect(spriteBatch, new Rectangle(r.X - w, r.Bottom, r.Width + 2 * w, w), OutlineColor, OutlineOpacity);
        FillRect(spriteBatch, new Rectangle(r.X - w, r.Y, w, r.Height), OutlineColor, OutlineOpacity);
        FillRect(spriteBatch, new Rectangle(r.Right, r.Y, w, r.Height), OutlineColor, OutlineOpacity);
    }
}
