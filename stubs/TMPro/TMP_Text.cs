// Stand-in for TextMesh Pro (TMPro): text components keep their text, colour and font settings; nothing is drawn.
// Preferred sizes are estimated from the longest line (half an em per character), the only measure without glyphs.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset { }

    public class TMP_SpriteGlyph { public uint index; public Sprite sprite; }
    public class TMP_SpriteCharacter { public string name; public uint glyphIndex; }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public List<TMP_SpriteCharacter> spriteCharacterTable = new List<TMP_SpriteCharacter>();
        public List<TMP_SpriteGlyph> spriteGlyphTable = new List<TMP_SpriteGlyph>();
        public int GetSpriteIndexFromName(string name) => spriteCharacterTable.FindIndex(c => c.name == name);
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex s_Tags = new Regex("<[^>]*>");
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(System.Text.StringBuilder sourceText) => text = sourceText?.ToString();
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public TMP_SpriteAsset spriteAsset { get => m_spriteAsset; set => m_spriteAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }

        /// <summary>The text without rich-text tags (when rich text is on).</summary>
        public string GetParsedText() => m_isRichText ? s_Tags.Replace(m_text, "") : m_text;

        float LongestLine { get { int n = 0; foreach (var l in GetParsedText().Split('\n')) n = Mathf.Max(n, l.Length); return n; } }
        public float preferredWidth => LongestLine * m_fontSize * 0.5f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>The world-space text (drawn by a mesh renderer, outside any canvas).</summary>
    public class TextMeshPro : TMP_Text { }
}
