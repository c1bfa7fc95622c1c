/*
 * Serves localized strings and fonts for the current language from a persistent singleton. Each
 * LocalizationData holds a serialized list of key/value items and builds a lookup dictionary from
 * it on Activate; Load refills that list from a semicolon-separated file in StreamingAssets. On
 * Awake the system registers every configured language and activates the one matching the platform
 * language, or else the fallback. A locale change clears, reloads and reactivates the matching
 * data, then raises localeChanged so listeners can refresh.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Row type filled by the CSV reader in Load; only TEXT_ID, ENG and LOC_TXT are read there.
    /// </summary>
    public class LegacyLocalizationEntry
    {
        public string TEXT_ID;
        public string NOTE;
        public string ENG;
        public string LOC_TXT;
    }

    [System.Serializable]
    public class LocalizationData
    {
        /// <summary>
        /// Built by Activate. It is empty until then, so GetString returns null for every key
        /// before activation.
        /// </summary>
        private Dictionary<ObjectId, string> mDictionary = new Dictionary<ObjectId, string>();

        public SystemLanguage language;
        public TMP_FontAsset fontAsset;

        [Header("File to be read for this localization")]
        public string fileName;
        /// <summary>
        /// At startup OnInitLocalization activates these serialized items directly, without reading
        /// fileName.
        /// </summary>
        public List<LocalizationItem> items;

        /// <summary>
        /// Reads a semicolon-separated file from StreamingAssets and appends to items without
        /// clearing it first; call Clear beforehand to avoid duplicates. The LOC_TXT column is
        /// read into the value, falling back to ENG when it is empty.
        /// </summary>
        public void Load()
        {
            string localizationpath = Path.Combine(Application.streamingAssetsPath, fileName);
            if (!File.Exists(localizationpath))
            {
                Debug.LogErrorFormat("LoadLocalizedText cannot find {0}", localizationpath);
                return;
            }

            ZalleVex.CSVMap<LegacyLocalizationEntry> mCsvMap = new ZalleVex.CSVMap<LegacyLocalizationEntry>(ZalleVex.CSVMap<LegacyLocalizationEntry>.FieldSeparator.SemiComma, true);
            List<LegacyLocalizationEntry> localizationList = mCsvMap.loadFromPersistent(localizationpath);

            for (int i = 0; i < localizationList.Count; ++i)
            {
                string TEXT_ID = localizationList[i].TEXT_ID;
                string TEXT = string.IsNullOrEmpty(localizationList[i].LOC_TXT) ? localizationList[i].ENG : localizationList[i].LOC_TXT;

                LocalizationItem item = new LocalizationItem(TEXT_ID, TEXT);

                items.Add(item);
            }
        }

        public void Clear()
        {
            items.Clear();
            mDictionary.Clear();
        }

        public void Activate()
        {
            // Rebuilt from scratch. On a duplicate key the first item wins: items a→x then a→y
            // give a→x.
            mDictionary.Clear();
            for (int i = 0; i < items.Count; ++i)
            {
                if(!mDictionary.ContainsKey(items[i].key))
                {
                    mDictionary.Add(items[i].key, items[i].value);
                }
            }
        }

        public void OnInitLocalization()
        {
            Activate();
        }

        /// <summary>
        /// A missing key logs an error and returns null rather than throwing.
        /// </summary>
        public string GetString(ObjectId key)
        {
            string value = null;
            if (!mDictionary.TryGetValue(key, out value))
            {
                Debug.LogErrorFormat("Requested non-existant string-key : {0}", key.Id);
                return null;
            }
            return value;
        }
    }

    [System.Serializable]
    public class LocalizationItem
    {
        public ObjectId key;
        public string value;


        public LocalizationItem(string key, string value)
        {
            // Every key uses the same fixed name and usage; only the id set from the text key
            // tells items apart.
            this.key = new ObjectId("key", ObjectId.Usage.Animator);
            this.key.SetId(key);
            this.value = value;
        }
    }

    public class LocalizationSystem : MonoBehaviour
    {
        private static LocalizationSystem s_instance = null;

        public delegate void OnLocaleChange();

        /// <summary>
        /// Raised by ReloadLocalization after each reload of a matching entry.
        /// </summary>
        public OnLocaleChange localeChanged;
        public List<LocalizationData> AllLocalizations;
        public SystemLanguage fallbackLanguage;
        private SystemLanguage m_currentLanguage;
        private Dictionary<SystemLanguage, LocalizationData> localizationMap = new Dictionary<SystemLanguage, LocalizationData>();

        public static LocalizationSystem Instance
        {
            get
            {
                return s_instance;
            }
        }

        /// <summary>
        /// Afrikaans and Unknown are ignored and leave the current locale unchanged; any other
        /// value goes through SetCurrentLocale.
        /// </summary>
        public void SetLocaleFromSaveState( SystemLanguage locale )
        {
            switch (locale)
            {
                case SystemLanguage.Afrikaans:
                    break;
                case SystemLanguage.Unknown:
                    break;
                default:
                    SetCurrentLocale(locale);
                    break;
            }
        }

        /// <summary>
        /// Reloads only when the language differs, so setting the current language again neither
        /// re-reads the file nor raises localeChanged. If no data matches the new language,
        /// m_currentLanguage still changes and later lookups log errors and return null.
        /// </summary>
        public void SetCurrentLocale(SystemLanguage language)
        {
            if (m_currentLanguage != language)
            {
                m_currentLanguage = language;
                ReloadLocalization(m_currentLanguage);
            }
        }

        public SystemLanguage GetCurrentLocale()
        {
            return m_currentLanguage;
        }

        /// <summary>
        /// Two lookups, language to data and then key to string; a miss at either step logs and
        /// returns null.
        /// </summary>
        public string GetLocalizedString(ObjectId string_key)
        {
            LocalizationData localization = null;
            if (!localizationMap.TryGetValue(m_currentLanguage, out localization))
            {
                Debug.LogErrorFormat("Requested non-existent locale : {0} ", m_currentLanguage);
                return null;
            }

            return localization.GetString(string_key);
        }

        public TMP_FontAsset GetFontAsset()
        {
            LocalizationData localization = null;
            if (!localizationMap.TryGetValue(m_currentLanguage, out localization))
            {
                Debug.LogErrorFormat("Requested non-existent locale : {0} ", m_currentLanguage);
                return null;
            }

            return localization.fontAsset;
        }

        void Awake()
        {
            if (s_instance == null)
            {
                // DontDestroyOnLoad is only called in play mode.
                if (Application.isPlaying)
                {
                    DontDestroyOnLoad(gameObject);
                }
                s_instance = this;
                InitSystemLocalization();
            }
            else if (s_instance != this)
            {
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            // Only the registered instance clears the static reference, so a destroyed duplicate
            // does not unset it.
            if (s_instance == this)
            {
                s_instance = null;
            }
        }


        void InitSystemLocalization()
        {
            // Requires PlatformSystem.Instance to exist when this Awake runs.
            m_currentLanguage = PlatformSystem.Instance.GetSystemLanguage;

            //check if localization exists for user system, otherwise use fallback language
            if (!InitLocalization())
            {
                // If the fallback has no data either, the current language stays the fallback and
                // lookups log errors.
                m_currentLanguage = fallbackLanguage;
                InitLocalization();
            }
        }

        bool InitLocalization()
        {
            //init all localizations
            bool hasFoundLanguage = false;
            // Every entry goes into localizationMap, but only entries matching m_currentLanguage
            // are activated. A later entry with the same language replaces the earlier one in the
            // map.
            for (int i = 0; i < AllLocalizations.Count; ++i)
            {
                SystemLanguage language = AllLocalizations[i].language;
                localizationMap[language] = AllLocalizations[i];

                if (language == m_currentLanguage)
                {
                    AllLocalizations[i].OnInitLocalization();
                    hasFoundLanguage = true;
                }
            }

            return hasFoundLanguage;
        }

        void ReloadLocalization(SystemLanguage requestedLanguage)
        {
            // Unlike startup, this re-reads the file. Clear comes before Load because Load appends
            // to items. localeChanged fires once for each matching entry.
            foreach (var localization in AllLocalizations)
            {
                if (localization.language == requestedLanguage)
                {
                    localization.Clear();
                    localization.Load();
                    localization.Activate();
                    m_currentLanguage = requestedLanguage;
                    if (localeChanged != null)
                    {
                        localeChanged();
                    }
                }
            }
        }
    }
}
