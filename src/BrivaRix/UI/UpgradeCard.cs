/*
 * The constructor builds a dark card outlined in its rarity colour and stacks four centred
 * children: a name label, a rarity label in the same colour, the upgrade sprite and an empty
 * description label. Each Update sizes the sprite to 40% of the card's pixel width. It then
 * rewraps the description so its lines fit within 85% of that width, with Wrap measuring in the
 * first loaded font.
 */
using System.Text.RegularExpressions;
using BrivaRix.Upgrade;
using GeonBit.UI;
using GeonBit.UI.Entities;
using Microsoft.Xna.Framework;

namespace BrivaRix.UI;

/// <summary>
/// A card on the unlock screen: the upgrade's name, rarity, sprite and description, framed in its rarity colour.
/// </summary>
public class UpgradeCard : ColoredRectangle
{
    private IUnlockable _upgrade;
    private Image _sprite;
    private Label _description;

    public UpgradeCard(Systems.WorldProvider wp, IUnlockable upgrade, WaveLevel level, Vector2 size, Anchor anchor)
    {
        _upgrade = upgrade;
        Size = size;
        Anchor = anchor;
        SpaceAfter = new Vector2(30, 0);
        FillColor = new Color(20, 20, 30);
        OutlineColor = RarityColor(upgrade.Rarity);
        OutlineWidth = 4;

        // The regexes drop a trailing Upgrade or InventoryUpgrade from the key, then insert a
        // space wherever a lowercase letter meets an uppercase one. A key FireTurretUpgrade shows
        // as "Fire Turret".
        var name = new Label(Regex.Replace(Regex.Replace(upgrade.Key, "(Inventory)?Upgrade$", ""), "(?<=[a-z])(?=[A-Z])", " "), Anchor.AutoCenter);
        name.Scale = 1.5f;
        name.FillColor = Color.White;
        name.SpaceBefore = new Vector2(0, 20);
        AddChild(name);

        var rarity = new Label(upgrade.Rarity.ToString(), Anchor.AutoCenter);
        rarity.FillColor = OutlineColor;
        AddChild(rarity);

        _sprite = new Image();
        _sprite.Texture = upgrade.Sprite;
        _sprite.Anchor = Anchor.AutoCenter;
        _sprite.SpaceBefore = new Vector2(0, 20);
        AddChild(_sprite);

        _description = new Label("", Anchor.AutoCenter);
        _description.FillColor = Color.LightGray;
        _description.SpaceBefore = new Vector2(0, 20);
        _description.SpaceAfter = new Vector2(0, 20);
        AddChild(_description);
    }

    /// <summary>
    /// Basic, and any value not listed here, falls back to light grey.
    /// </summary>
    private static Color RarityColor(UnlockableRarity rarity) => rarity switch
    {
        UnlockableRarity.Rare => Color.DeepSkyBlue,
        UnlockableRarity.Epic => Color.MediumPurple,
        UnlockableRarity.Legendary => Color.Gold,
        _ => Color.LightGray
    };

    /// <summary>
    /// Greedy wrap: a word joins the current line unless that line is non-empty and would then
    /// measure wider than width. A single word wider than width therefore still gets a line of its
    /// own. Trim drops the leading space before a line's first word.
    /// </summary>
    private static string Wrap(string text, float width)
    {
        var font = Resources.Instance.Fonts[0];
        var lines = new List<string> { "" };
        foreach (var word in text.Split(' '))
        {
            if (lines[^1].Length > 0 && font.MeasureString(lines[^1] + " " + word).X > width)
                lines.Add(word);
            else
                lines[^1] = (lines[^1] + " " + word).Trim();
        }
        return string.Join('\n', lines);
    }

    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled, Point scrollVal)
    {
        var size = CalcActualSizeInPixels(Size);
        _sprite.Size = new Vector2(size.X * 0.4f);
        // MeasureString measures unscaled text, so the pixel width is divided by BaseSize times
        // Scale. If that product is 1.5, a 300-pixel card allows 255 / 1.5 = 170.
        _description.Text = Wrap(_upgrade.Description, size.X * 0.85f / (Paragraph.BaseSize * _description.Scale));
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
    }
}
