/*
 * One credits line whose text comes either from a localizer or, for the version entry, from a
 * localized prefix followed by the application version. After setting the text, the item resizes
 * its RectTransform height to fit the text.
 */
using UnityEngine;

namespace Storybook
{
    public class CreditsItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshLocalizer m_textLoc;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_text;

        /// <summary>
        /// Stays -1 until an owner assigns a data index.
        /// </summary>
        private int m_dataIdx = -1;

        public int DataIdx
        {
            get
            {
                return m_dataIdx;
            }

            set
            {
                m_dataIdx = value;
            }
        }

        public float Height
        {
            get
            {
                return m_text.preferredHeight;
            }
        }
        public void SetText(ObjectId textId, bool isVersionNumber)
        {
            // The version line is built once here, so the localizer is disabled to keep it from
            // replacing the text; with an invalid id the existing text is left as it was.
            if (isVersionNumber == true)
            {
                if (!textId.IsInvalid())
                {
                    string text = LocalizationSystem.Instance.GetLocalizedString(textId);
                    text += Application.version;
                    m_text.text = text;
                }
                m_textLoc.enabled = false;
            }
            else
            {
                m_textLoc.TextId = textId;
                m_textLoc.enabled = true;
            }

            // Only the height changes and the width stays as laid out; it takes the TextMeshPro
            // preferred height at the time of this call.
            Vector2 sizeDelta;
            sizeDelta = (transform as RectTransform).sizeDelta;
            sizeDelta.y = Height;
            (transform as RectTransform).sizeDelta = sizeDelta;
        }

        internal void SetFontSize(float fontSize)
        {
            m_text.fontSize = fontSize;
        }

        internal void SetBold(bool bold)
        {
            m_text.fontStyle = bold ? TMPro.FontStyles.Bold : TMPro.FontStyles.Normal;
        }

        /// <summary>
        /// Swaps in the localization system's font asset when it returns one, so the credits use
        /// the font it supplies.
        /// </summary>
        void Awake()
        {
            TMPro.TMP_FontAsset fontAsset = Storybook.LocalizationSystem.Instance.GetFontAsset();
            if (fontAsset != null)
            {
                m_text.font = fontAsset;
            }
        }
    }
}
