/*
 * One hotbar slot made of a bordered rectangle, a sprite, a fallback text label and a cooldown
 * overlay. It also has a shortcut label in the top-left corner and cost or ammo readouts in the
 * bottom-left. Most public properties forward to one of these children, so setting FillColor,
 * Texture or Cooldown on the box changes the matching child. The box's own fill and outline are
 * transparent, and its hover state comes only from the rectangle.
 */
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.UI
{
    public class ItemBox : Entity
    {
        WorldProvider _wp;

        /// <summary>
        /// Forwards to the rectangle child, not to the box's own fill, which stays transparent.
        /// </summary>
        public Color FillColor
        {
            get => RectangleOutline.FillColor;
            set { RectangleOutline.FillColor = value; }
        }

        public Color OutlineColor
        {
            get => RectangleOutline.OutlineColor;
            set { RectangleOutline.OutlineColor = value; }
        }

        public int BorderWidth
        {
            get => RectangleOutline.BorderWidth;
            set { RectangleOutline.BorderWidth = value; }
        }

        public Texture2D? Texture
        {
            get => Image.Texture;
            set { Image.Texture = value; }
        }

        public string LabelText
        {
            get => Label.Text;
            set { Label.Text = value; }
        }

        public string ShortcutLabelText
        {
            get => ShortcutLabel.Text;
            set { ShortcutLabel.Text = value; }
        }

        public string CostLabelText
        {
            get => CostLabel.StaticLabel;
            set { CostLabel.StaticLabel = value; }
        }

        public Cooldown? Cooldown
        {
            get => CooldownOverlay.Cooldown;
            set { CooldownOverlay.Cooldown = value; }
        }

        public Color CooldownColor
        {
            get => CooldownOverlay.FillColor;
            set { CooldownOverlay.FillColor = value; }
        }

        public RectangleOutline RectangleOutline { get; set; }

        public Image Image { get; set; }
        public Label Label { get; set; }
        public ResourceCount CostLabel { get; set; }

        public CooldownOverlay CooldownOverlay { get; set; }
        public Label ShortcutLabel { get; set; }

        public AmmoCount Ammo { get; set; }

        /// <summary>
        /// The parameters share names with the box's properties, so the constructor writes the
        /// properties through this.
        /// </summary>
        public ItemBox(WorldProvider wp, Vector2 Size, Anchor Anchor, Vector2 Offset, int BorderWidth = 2)
        {
            _wp = wp;
            // The rectangle has zero size, so it fills the box and draws the slot's visible border
            // and background.
            RectangleOutline = new RectangleOutline(Vector2.Zero, Anchor.Center, Vector2.Zero);
            RectangleOutline.OutlineColor = OutlineColor;
            RectangleOutline.FillColor = FillColor;
            RectangleOutline.BorderWidth = BorderWidth;
            RectangleOutline.InheritParentState = false; // Prevent changing the state of the rectangle depending on hover
            AddChild(RectangleOutline);

            this.Anchor = Anchor;
            this.Offset = Offset;
            this.BorderWidth = BorderWidth;

            this.Size = Size;
            // Uses base to reach the entity's own colours, because the box's FillColor and
            // OutlineColor forward to the rectangle.
            base.FillColor = Color.Transparent;
            base.OutlineColor = Color.Transparent;

            Image = new Image();
            Image.Size = Vector2.Zero;
            Image.Anchor = Anchor.Center;
            Image.Scale = 0.9f;
            this.AddChild(Image);

            Label = new Label();
            Label.Anchor = Anchor.Center;
            this.AddChild(Label);

            CooldownOverlay = new CooldownOverlay(Vector2.Zero);
            this.AddChild(CooldownOverlay);

            CostLabel = new ResourceCount(_wp, Vector2.Zero, Anchor.BottomLeft);
            CostLabel.ResourceLabel.Scale = 1f;
            CostLabel.Offset = new Vector2(6, 3);
            // The cost and ammo readouts share the bottom-left corner and the same offset, and
            // both start hidden. Inventory shows them only for actions that carry a label or are a
            // main weapon.
            CostLabel.Visible = false;
            this.AddChild(CostLabel);

            ShortcutLabel = new Label();
            ShortcutLabel.FillColor = Color.White;
            ShortcutLabel.OutlineWidth = 1;
            ShortcutLabel.OutlineColor = Color.Black;
            ShortcutLabel.Size = Vector2.Zero;
            ShortcutLabel.Anchor = Anchor.TopLeft;
            ShortcutLabel.Offset = new Vector2(6, 3);
            this.AddChild(ShortcutLabel);

            Ammo = new AmmoCount(_wp, Vector2.Zero, Anchor.BottomLeft);
            Ammo.Offset = new Vector2(6, 3);
            Ammo.AmmoLabel.Scale = 1f;
            Ammo.Visible = false;
            this.AddChild(Ammo);
        }

        public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
        {
            // A box without a texture hides its image so that only the text label shows.
            if (Texture == null)
                Image.Visible = false;
            else
                Image.Visible = true;

            base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);

            // Taken after the base update so the box counts as hovered only when the rectangle is;
            // Inventory then combines this across all slots.
            _isMouseOver = RectangleOutline.IsMouseOver;
        }
    }
}
