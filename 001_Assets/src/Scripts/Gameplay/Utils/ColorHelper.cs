using System.Globalization;
using UnityEngine;

/// <summary>
/// Helpers for the colours used in the UI
/// </summary>
public static class ColorHelper
{
    /// <summary>
    /// Html colour of a rarity
    /// </summary>
    public static string RarityColor(ERarity rarity)
    {
        return rarity switch
        {
            ERarity.Uncommon => "#43d18d",
            ERarity.Rare => "#4a9bff",
            ERarity.Epic => "#b35cff",
            ERarity.Mythic => "#ff5cc8",
            ERarity.Legendary => "#ffb33a",
            ERarity.Demonic => "#d73737",
            _ => "#ffffff",
        };
    }

    /// <summary>
    /// Converts an html colour string ("#RRGGBB" or "#RRGGBBAA") to a colour
    /// </summary>
    public static Color UnityColorFromHtml(string htmlColor)
    {
        string hex = htmlColor.TrimStart('#');
        uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

        if (hex.Length == 6)
        {
            value = (value << 8) | 0xFF;
        }

        return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }
}
