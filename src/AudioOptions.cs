using UnityEngine;

public class AudioOptions : MonoBehaviour
{    
    /// <summary>
    /// Applied values; the m_temp fields below hold edits that are not yet applied.
    /// </summary>
    [SerializeField] bool m_subtitles = false;
    [SerializeField] float m_sfxVolume = 1.0f;
    [SerializeField] float m_musicVolume = 1.0f;
    [SerializeField] public SystemLanguage m_locale = SystemLanguage.Unknown;

    /// <summary>
    /// Changed only through SetSubtitles and committed by ApplyChanges; RestoreValues resets it.
    /// </summary>
    bool m_tempSubtiles = false;
    float m_tempSfxVolume = 1.0f;
    float m_tempMusicVolume = 1.0f;
    public SystemLanguage m_tempLocale = SystemLanguage.Unknown;

    [System.Serializable]
    public class AudioSaveData
    {
        [SerializeField] public bool m_subtitles = false;
        [SerializeField] public float m_sfxVolume = 1.0f;
        [SerializeField] public float m_musicVolume = 1.0f;
        [SerializeField] public SystemLanguage m_locale = SystemLanguage.Unknown;
    }

    /// <summary>
    /// Returns the current sfx volume.
    /// </summary>
    public float SfxVolume { get { return m_sfxVolume; } }

    /// <summary>
    /// Returns the current music volume.
    /// </summary>
    public float MusicVolume { get { return m_musicVolume; } }

    /// <summary>
    /// Returns true if the subtitles are turned on.
    /// </summary>
    public bool Subtitles { get { return m_subtitles; } }

    /// <summary>
    /// Return the current locale.
    /// </summary>
    public SystemLanguage Locale { get { return m_locale; } }

    /// <summary>
    /// Returns true if the current volume values are different to the previous applied ones.
    /// </summary>
    public bool IsDirty
    {
        get 
        {
            // Only the volumes count; subtitle and locale changes do not make the options dirty.
            bool isDirty = m_sfxVolume != m_tempSfxVolume || m_musicVolume != m_tempMusicVolume;
            return isDirty;
        }
    }

    /// <summary>
    /// Used to set a temporal values for Sfx.
    /// </summary>
    /// <param name="value"></param>
    public void SetSfxTempVolume(float value)
    {
        m_tempSfxVolume = value;
        // Sent to the audio bus right away so the player hears the change before it is applied.
        Storybook.AudioSystem.Instance.SetVolume(Storybook.AudioSystem.Bus.SfxBus, m_tempSfxVolume);
    }

    // Used to set a temporal values for subtitles.
    
    public void SetSubtitles(bool value)
    {
        m_tempSubtiles = value;
    }

    /// <summary>
    /// Used to set a temporal values for Music.
    /// </summary>
    /// <param name="value"></param>
    public void SetMusicTempVolume(float value)
    {
        m_tempMusicVolume = value;
        Storybook.AudioSystem.Instance.SetVolume(Storybook.AudioSystem.Bus.MusicBus, m_tempMusicVolume);
    }

    public void SetTempLocale(SystemLanguage locale )
    {
        m_tempLocale = locale;
    }

    /// <summary>
    /// Marks all the temporal values as permanent. 
    /// </summary>
    public void ApplyChanges()
    {
        m_sfxVolume = m_tempSfxVolume;
        m_musicVolume = m_tempMusicVolume;
        m_subtitles = m_tempSubtiles;
        // The locale goes to the localization system only on apply, not on SetTempLocale.
        m_locale = m_tempLocale;
        Storybook.LocalizationSystem.Instance.SetCurrentLocale(m_locale);
    }

    /// <summary>
    /// Used to reapply the last values.
    /// </summary>
    public void RestoreValues()
    {
        // Resets the temp values and also sends the stored volumes back to the buses, undoing the
        // preview.
        SetSfxTempVolume(m_sfxVolume);
        SetMusicTempVolume(m_musicVolume);
        SetTempLocale(m_locale);
        SetSubtitles(m_subtitles);
    }

    void Start()
    {
        // Only during the init state, so entering a later scene does not override volumes already
        // set.
        if(Storybook.GameState.Instance.State == Storybook.GameState.EState.eInit)
        {
            m_tempLocale = Storybook.LocalizationSystem.Instance.GetCurrentLocale();
            Storybook.AudioSystem.Instance.SetVolume(Storybook.AudioSystem.Bus.SfxBus, m_sfxVolume);
            Storybook.AudioSystem.Instance.SetVolume(Storybook.AudioSystem.Bus.MusicBus, m_musicVolume);
        }        
    }

    internal void SerializeSaveData(AudioSaveData audioData)
    {
        audioData.m_sfxVolume = m_sfxVolume;
        audioData.m_musicVolume = m_musicVolume;
        audioData.m_subtitles = m_subtitles;
        audioData.m_locale = m_locale;
    }

    internal void DeserializeSaveData(AudioSaveData audioData)
    {
        m_sfxVolume = audioData.m_sfxVolume;
        m_musicVolume = audioData.m_musicVolume;
        m_subtitles = audioData.m_subtitles;

        // Unknown means no language was saved; the platform language is used instead.
        if (audioData.m_locale == SystemLanguage.Unknown)
        {
            m_locale = Storybook.PlatformSystem.Instance.GetSystemLanguage;
        }
        else
        {
            m_locale = audioData.m_locale;
        }
    }

    internal void PostLoadSaveGame()
    {
        Storybook.AudioSystem.Instance.SetVolume(Storybook.AudioSystem.Bus.SfxBus, m_sfxVolume);
        Storybook.AudioSystem.Instance.SetVolume(Storybook.AudioSystem.Bus.MusicBus, m_musicVolume);
        // Applied after deserializing so the buses and locale match the loaded values.
        Storybook.LocalizationSystem.Instance.SetLocaleFromSaveState(m_locale);
    }
}
