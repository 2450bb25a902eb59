using System.Text.RegularExpressions;
using BrivaRix.Upgrade;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;

namespace BrivaRix.UI;

/// <summary>
/// A card on the unlock screen: the upgrade's sprite, name, rarity and description, framed in its rarity colour.
/// </summary>
public class UpgradeCard : Entity
{
    private Image _sprite;

    public UpgradeCard(Systems.WorldProvider wp, IUnlockable upgrade, WaveLevel level, Vector2 size, Anchor anchor) : base(size, anchor, null)
    {
        Padding = Vector2.Zero;
        SpaceAfter = new Vector2(30, 0);
        var rarityColor = RarityColor(upgrade.Rarity);

        var background = new ColoredRectangle();
        background.Anchor = Anchor.TopLeft;
        background.Size = Vector2.Zero;
        background.FillColor = new Color(20, 20, 30);
        background.OutlineColor = rarityColor;
        background.OutlineWidth = 4;
        AddChild(background);

        var name = new Label(Regex.Replace(Regex.Replace(upgrade.Key, "(Inventory)?Upgrade$", ""), "(?<=[a-z])(?=[A-Z])", " "), Anchor.AutoCenter);
        name.Scale = 1.5f;
        name.FillColor = Color.White;
        name.SpaceBefore = new Vector2(0, 20);
        AddChild(name);

        var rarity = new Label(upgrade.Rarity.ToString(), Anchor.AutoCenter);
        rarity.FillColor = rarityColor;
        AddChild(rarity);

        _sprite = new Image();
        _sprite.Texture = upgrade.Sprite;
        _sprite.Anchor = Anchor.AutoCenter;
        _sprite.SpaceBefore = new Vector2(0, 20);
        AddChild(_sprite);

        var description = new Label(upgrade.Description, Anchor.AutoCenter);
        description.FillColor = Color.LightGray;
        description.SpaceBefore = new Vector2(0, 20);
        description.SpaceAfter = new Vector2(0, 20);
        AddChild(description);
    }

    private static Color RarityColor(UnlockableRarity rarity) => rarity switch
    {
        UnlockableRarity.Rare => Color.DeepSkyBlue,
        UnlockableRarity.Epic => Color.MediumPurple,
        UnlockableRarity.Legendary => Color.Gold,
        _ => Color.LightGray
    };

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        var size = CalcActualSizeInPixels(Size);
        _sprite.Size = new Vector2(size.X * 0.4f);
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
    }
}
