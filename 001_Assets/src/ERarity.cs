/// <summary>
/// Rarity tiers from Common at 1 up to Demonic at 7, with zero as Invalid.
/// </summary>
public enum ERarity
{
    Invalid = 0,
    Common = 1,
    Uncommon = 2,
    Rare = 3,
    Epic = 4,
    Mythic = 5,
    Legendary = 6,
    Demonic = 7,
}
