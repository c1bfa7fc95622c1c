/*
 * Keeps a TextMeshPro text in step with the current locale and platform icons. While enabled, it
 * rewrites the text, font and sprite asset on locale changes and updates the sprite asset on icon
 * changes. The font captured in Awake is restored whenever the current locale has no font asset.
 */
using TMPro;
using UnityEngine;
namespace Storybook
{
    public class TextMeshLocalizer : MonoBehaviour
    {
        [SerializeField]
        private ObjectId m_textId;

        private TMP_Text m_text;
        private TMP_FontAsset m_cachedFont;

        public ObjectId TextId
        {
            set
            {
                m_textId = value;
                // Refreshes at once, and only after m_text has been set in Awake; before that
                // UpdateText returns early.
                UpdateText();
            }
            get { return m_textId; }
        }

        private void Awake()
        {
            m_text = GetComponent<TMP_Text>();
            // Original font kept as the fallback for locales without a font asset.
            m_cachedFont = m_text.font;
        }

        void OnEnable()
        {
            if (TextPlatformIconsSytem.Instance != null)
            {
                m_text.spriteAsset = TextPlatformIconsSytem.Instance.GetCurrentSpriteAsset();
                // Removing before adding keeps a single subscription when OnEnable runs again.
                TextPlatformIconsSytem.Instance.OnSpriteAssetChange -= OnSpriteAssetChance;
                TextPlatformIconsSytem.Instance.OnSpriteAssetChange += OnSpriteAssetChance;
            }
            // LocalizationSystem.Instance must exist here, whereas OnDisable checks for null
            // first.
            LocalizationSystem.Instance.localeChanged += UpdateText;
            UpdateText();
        }

        private void OnDisable()
        {
            if (TextPlatformIconsSytem.Instance != null)
            {
                TextPlatformIconsSytem.Instance.OnSpriteAssetChange -= OnSpriteAssetChance;
            }
            if(LocalizationSystem.Instance == null)
                return;

            LocalizationSystem.Instance.localeChanged -= UpdateText;
        }

        void UpdateText()
        {
            if(m_text == null)
            {
                return;
            }

            // With an invalid id the current text stays as it is, but the font and sprite asset
            // are still refreshed.
            if(!m_textId.IsInvalid())
            {
                // Becomes null if the key or the current locale is missing.
                m_text.text = LocalizationSystem.Instance.GetLocalizedString(m_textId);
            }
            
            TMP_FontAsset fontAsset = LocalizationSystem.Instance.GetFontAsset();
            if (fontAsset != null)
                m_text.font = fontAsset;
            else if (m_cachedFont != null)
                m_text.font = m_cachedFont;

            // The sprite asset is only updated when TextPlatformIconsSytem.Instance exists, as in OnEnable.
            if (TextPlatformIconsSytem.Instance != null)
                m_text.spriteAsset = TextPlatformIconsSytem.Instance.GetCurrentSpriteAsset();
        }

        private void OnSpriteAssetChance(TMP_SpriteAsset spriteAsset)
        {
            // The event may arrive before Awake has set m_text.
            if (m_text == null)
            {
                return;
            }
            m_text.spriteAsset = spriteAsset;
        }
    }
    
}
