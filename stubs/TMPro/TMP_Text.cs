// Stand-in for TextMesh Pro's TMP_Text (TextMesh Pro is absent): a text that keeps its string, font, sprite asset, size and style, and measures itself with plain metrics.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
    }

    /// <summary>
    /// The text is measured without glyph data: each character advances half the font size, a
    /// &lt;sprite&gt; tag advances the font size, other rich-text tags take no room and &lt;br&gt; breaks the
    /// line; a line is 1.2 times the font size high. Lines wrap at spaces (inside a word when the word
    /// alone is too long) to the RectTransform's width, when it has one.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        private const float GLYPH_ADVANCE = 0.5f;
        private const float LINE_HEIGHT = 1.2f;

        [SerializeField]
        protected string m_text = "";
        [SerializeField]
        protected TMP_FontAsset m_fontAsset;
        [SerializeField]
        protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField]
        protected float m_fontSize = 36.0f;
        [SerializeField]
        protected FontStyles m_fontStyle = FontStyles.Normal;

        private bool m_layoutValid;
        private float m_layoutWrapWidth;
        private int m_lineCount;
        private float m_textWidth;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value)
                {
                    return;
                }
                m_text = value;
                m_layoutValid = false;
            }
        }

        /// <summary>Sets the text to length characters of sourceText from start (empty for a null array).</summary>
        public void SetCharArray(char[] sourceText, int start, int length)
        {
            text = sourceText == null ? "" : new string(sourceText, start, length);
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set
            {
                m_fontAsset = value;
                m_layoutValid = false;
            }
        }

        public TMP_SpriteAsset spriteAsset
        {
            get { return m_spriteAsset; }
            set { m_spriteAsset = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set
            {
                m_fontSize = value;
                m_layoutValid = false;
            }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set
            {
                m_fontStyle = value;
                m_layoutValid = false;
            }
        }

        /// <summary>The height the text needs: its line count (after wrapping) times the line height.</summary>
        public float preferredHeight
        {
            get
            {
                EnsureLayout();
                return m_lineCount * m_fontSize * LINE_HEIGHT;
            }
        }

        /// <summary>The height of the laid-out text (every line is shown, so the preferred height).</summary>
        public float renderedHeight
        {
            get { return preferredHeight; }
        }

        /// <summary>The width of the longest laid-out line.</summary>
        public float renderedWidth
        {
            get
            {
                EnsureLayout();
                return m_textWidth;
            }
        }

        /// <summary>Lays the text out again now, whether or not anything changed.</summary>
        public void ForceMeshUpdate()
        {
            BuildLayout();
        }

        private float WrapWidth()
        {
            RectTransform rectTransform = transform as RectTransform;
            float width = rectTransform != null ? rectTransform.rect.width : 0.0f;
            return width > 0.0f ? width : float.PositiveInfinity;
        }

        private void EnsureLayout()
        {
            if (!m_layoutValid || m_layoutWrapWidth != WrapWidth())
            {
                BuildLayout();
            }
        }

        private void BuildLayout()
        {
            m_layoutWrapWidth = WrapWidth();
            m_lineCount = 0;
            m_textWidth = 0.0f;
            if (!string.IsNullOrEmpty(m_text))
            {
                foreach (List<float> paragraph in Paragraphs())
                {
                    LayoutParagraph(paragraph, m_layoutWrapWidth);
                }
            }
            m_layoutValid = true;
        }

        /// <summary>The text's lines before wrapping, each as its glyph advances (a negative entry is a space).</summary>
        private List<List<float>> Paragraphs()
        {
            float advance = m_fontSize * GLYPH_ADVANCE;
            List<List<float>> paragraphs = new List<List<float>>();
            List<float> current = new List<float>();
            paragraphs.Add(current);
            int i = 0;
            while (i < m_text.Length)
            {
                char c = m_text[i];
                int close = c == '<' ? TagEnd(i) : -1;
                if (close > 0)
                {
                    string tag = m_text.Substring(i + 1, close - i - 1).Trim().ToLowerInvariant();
                    if (tag == "br")
                    {
                        current = new List<float>();
                        paragraphs.Add(current);
                    }
                    else if (tag.StartsWith("sprite"))
                    {
                        current.Add(m_fontSize);
                    }
                    i = close + 1;
                    continue;
                }
                if (c == '\n')
                {
                    current = new List<float>();
                    paragraphs.Add(current);
                }
                else if (c == ' ' || c == '\t')
                {
                    current.Add(-advance);
                }
                else if (c != '\r')
                {
                    current.Add(advance);
                }
                i++;
            }
            return paragraphs;
        }

        private int TagEnd(int open)
        {
            for (int i = open + 1; i < m_text.Length; i++)
            {
                if (m_text[i] == '>')
                {
                    return i > open + 1 ? i : -1;
                }
                if (m_text[i] == '<')
                {
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>Adds the paragraph's lines to the count, wrapping words greedily at limit.</summary>
        private void LayoutParagraph(List<float> glyphs, float limit)
        {
            m_lineCount++;
            float lineWidth = 0.0f;
            bool lineEmpty = true;
            int i = 0;
            while (i < glyphs.Count)
            {
                float spaces = 0.0f;
                while (i < glyphs.Count && glyphs[i] < 0.0f)
                {
                    spaces -= glyphs[i];
                    i++;
                }
                List<float> word = new List<float>();
                float wordWidth = 0.0f;
                while (i < glyphs.Count && glyphs[i] >= 0.0f)
                {
                    word.Add(glyphs[i]);
                    wordWidth += glyphs[i];
                    i++;
                }
                if (word.Count == 0)
                {
                    break;
                }
                if (!lineEmpty && lineWidth + spaces + wordWidth > limit)
                {
                    m_textWidth = Math.Max(m_textWidth, lineWidth);
                    m_lineCount++;
                    lineWidth = 0.0f;
                    lineEmpty = true;
                }
                else
                {
                    lineWidth += spaces;
                }
                if (lineEmpty && lineWidth + wordWidth > limit)
                {
                    foreach (float glyph in word)
                    {
                        if (lineWidth > 0.0f && lineWidth + glyph > limit)
                        {
                            m_textWidth = Math.Max(m_textWidth, lineWidth);
                            m_lineCount++;
                            lineWidth = 0.0f;
                        }
                        lineWidth += glyph;
                    }
                }
                else
                {
                    lineWidth += wordWidth;
                }
                lineEmpty = false;
            }
            m_textWidth = Math.Max(m_textWidth, lineWidth);
        }
    }
}
