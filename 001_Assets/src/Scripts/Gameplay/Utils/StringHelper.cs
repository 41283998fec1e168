using System.Globalization;

/// <summary>
/// Helpers for building the texts shown in the UI
/// </summary>
public static class StringHelper
{
    /// <summary>
    /// Culture used to format the numbers and percentages shown in the UI, independent of the machine's settings
    /// </summary>
    public static CultureInfo Culture { get; } = CultureInfo.GetCultureInfo("en-US");

    /// <summary>
    /// Wraps the text in a rich text colour tag
    /// </summary>
    /// <param name="text">Text to colour</param>
    /// <param name="htmlColor">Colour as html string, e.g. "#43d18d"</param>
    public static string AddColor(string text, string htmlColor)
    {
        return $"<color={htmlColor}>{text}</color>";
    }
}

// Imported by some gameplay scripts, which need nothing from them beyond the global helpers above
namespace Peldedex.UnityTools { }
namespace Peldedex.Utils { }
namespace Peldedex.Configs.API { }
namespace Peldedex.PeldedexDebugging { }
namespace SellaDor.Pooling { }
