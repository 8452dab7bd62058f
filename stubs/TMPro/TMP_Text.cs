// Stand-in for TMPro.TMP_Text and TextMeshProUGUI (TextMesh Pro package): the text and its values;
// sizes are estimated from the character count. A text change the player would see is reported to
// the host as "[text] <object name>: <text>", an inline sprite shown as its name in brackets ("[E]").
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = string.Empty;
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] TMP_SpriteAsset m_spriteAsset;
        [SerializeField] int m_maxVisibleCharacters = 99999;

        /// <summary>Setting a different text while the component is shown prints it for the host.</summary>
        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= string.Empty;
                if (m_text == value)
                    return;
                m_text = value;
                if (isActiveAndEnabled)
                    Report();
            }
        }

        /// <summary>Whether tags are parsed; kept as a value.</summary>
        public bool richText { get; set; } = true;

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public TMP_SpriteAsset spriteAsset
        {
            get => m_spriteAsset;
            set => m_spriteAsset = value;
        }

        /// <summary>How many characters (rich-text tags excluded) are shown; the typewriter drives it.</summary>
        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set => m_maxVisibleCharacters = value;
        }

        /// <summary>
        /// The box the text's characters take, in the text's local space: laid out from the top-left
        /// corner of its rect, sized as <see cref="GetPreferredValues(string)"/>; empty with no text.
        /// </summary>
        public Bounds textBounds
        {
            get
            {
                if (TextTags.VisibleLength(m_text) == 0)
                    return new Bounds(Vector3.zero, Vector3.zero);
                Vector2 size = GetPreferredValues(m_text);
                Rect r = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
                var min = new Vector3(r.xMin, r.yMax - size.y, 0f);
                var max = new Vector3(r.xMin + size.x, r.yMax, 0f);
                var bounds = new Bounds();
                bounds.SetMinMax(min, max);
                return bounds;
            }
        }

        /// <summary>The engine rebuilds the text mesh here; the stand-in has no mesh to rebuild.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        /// <summary>
        /// An estimate of the size <paramref name="source"/> needs: its longest line's visible
        /// characters times half the font size wide, one font size high per line.
        /// </summary>
        public Vector2 GetPreferredValues(string source)
        {
            string[] lines = TextTags.StripRichText(source ?? string.Empty).Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            return new Vector2(longest * m_fontSize * 0.5f, lines.Length * m_fontSize);
        }

        void OnEnable()
        {
            if (!string.IsNullOrEmpty(m_text))
                Report();
        }

        [NonSerialized] bool m_reportPending;

        /// <summary>Prints at the end of the frame what the text then shows, once however often it changed.</summary>
        void Report()
        {
            if (m_reportPending)
                return;
            m_reportPending = true;
            StandIn.Engine.AddLateTicker(() =>
            {
                m_reportPending = false;
                if (this == null || !isActiveAndEnabled || m_text.Length == 0)
                    return false;
                string oneLine = m_text.Replace("\r\n", " / ").Replace("\n", " / ").Replace("\r", " / ");
                StandIn.Engine.Print($"[text] {gameObject.name}: {TextTags.ShowSprites(oneLine)}");
                return false;
            });
        }
    }

    /// <summary>The UI text component.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>An atlas of inline sprites (&lt;sprite name=...&gt;); here only a named asset.</summary>
    public class TMP_SpriteAsset : UnityEngine.Object
    {
    }

    /// <summary>TextMesh Pro's rich-text tags: which tags it knows, and the characters they leave.</summary>
    internal static class TextTags
    {
        static readonly HashSet<string> s_Known = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "align", "alpha", "b", "br", "color", "cspace", "font", "font-weight", "gradient", "i", "indent",
            "line-height", "line-indent", "link", "lowercase", "margin", "margin-left", "margin-right", "mark",
            "mspace", "nobr", "noparse", "page", "pos", "rotate", "s", "size", "smallcaps", "space", "sprite",
            "strikethrough", "style", "sub", "sup", "u", "uppercase", "voffset", "width"
        };

        static readonly Regex s_Tag = new Regex(@"<(/?)([^<>=\s/]+)[^<>]*>");

        /// <summary>True for a tag TextMesh Pro interprets (a name it knows, or a #colour).</summary>
        internal static bool IsRichTextTag(string tagName) => tagName.StartsWith("#") || s_Known.Contains(tagName);

        /// <summary>The text as shown: known tags removed, a &lt;sprite&gt; counted as one character, &lt;br&gt; as a line break.</summary>
        internal static string StripRichText(string source)
        {
            return s_Tag.Replace(source, match =>
            {
                string name = match.Groups[2].Value;
                if (!IsRichTextTag(name))
                    return match.Value;
                if (match.Groups[1].Value.Length == 0 && name.Equals("sprite", StringComparison.OrdinalIgnoreCase))
                    return "\u25A1";
                if (match.Groups[1].Value.Length == 0 && name.Equals("br", StringComparison.OrdinalIgnoreCase))
                    return "\n";
                return string.Empty;
            });
        }

        static readonly Regex s_NamedSprite = new Regex(@"<sprite\b[^<>]*?\bname\s*=\s*""?([^""<>\s]+)""?[^<>]*>", RegexOptions.IgnoreCase);

        /// <summary>Each &lt;sprite name="X"&gt; as "[X]", the key icon the player sees.</summary>
        internal static string ShowSprites(string source) => s_NamedSprite.Replace(source, "[$1]");

        /// <summary>The number of characters shown (line breaks excluded).</summary>
        internal static int VisibleLength(string source)
        {
            string shown = StripRichText(source ?? string.Empty);
            int count = 0;
            foreach (char c in shown)
            {
                if (c != '\n' && c != '\r')
                    count++;
            }
            return count;
        }
    }
}
