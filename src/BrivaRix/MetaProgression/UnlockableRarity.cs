/*
 * The four rarity tiers. UpgradeCard frames its cards in a colour per tier, and Basic gets light
 * grey.
 */
namespace BrivaRix.Upgrade;

public enum UnlockableRarity
{
    Basic,
    Rare,
    Epic,
    Legendary,
}
