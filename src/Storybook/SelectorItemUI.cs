/*
 * Cycles a locale picker through an inspector list of language and sprite pairs, showing the
 * sprite and setting a temporary locale in the audio options on each step. Left and right wrap
 * around the list. After each step, further steps are ignored until TimeToChange seconds have been
 * counted down in Update. On enable it jumps to the entry matching the current locale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Storybook
{
    public class SelectorItemUI : ItemUI
    {
        [Serializable]
        public class LocaleImageBindings
        {
            public SystemLanguage Locale;
            public Sprite Image;
        }

        [SerializeField]
        Image LocaleImage;

        [SerializeField]
        List<LocaleImageBindings> bindingList;
        [SerializeField]
        float TimeToChange = 1;

        int m_currentIndex = 0;

        float m_localTime = 0;

        bool m_isChangable = true;

        void OnEnable()
        {
            if (bindingList.Count == 0)
                return;

            // An empty list is skipped here and in UpdateLocale, since the index would have no
            // entry to read.
            Init();
        }

        void Update()
        {
            // Timer between clicks to avoid spamming options
            if (m_isChangable)
                return;

            m_localTime -= Time.deltaTime;
            // The lock lifts on the first frame the countdown goes below zero; with TimeToChange 1
            // that is just after one second.
            if (m_localTime < 0)
                m_isChangable = true;
        }

        public void GoToLeft()
        {
            if (m_isChangable == false)
                return;

            // Wraps from the first entry to the last: with 3 entries, index 0 becomes 2.
            m_currentIndex--;
            if (m_currentIndex < 0)
                m_currentIndex = bindingList.Count - 1;

            // Locks further steps and restarts the countdown that Update runs.
            m_isChangable = false;
            m_localTime = TimeToChange;
            UpdateLocale();
        }

        public void GoToRight()
        {
            if (m_isChangable == false)
                return;

            // Wraps past the last entry back to 0.
            m_currentIndex++;
            if (m_currentIndex >= bindingList.Count)
                m_currentIndex = 0;

            m_isChangable = false;
            m_localTime = TimeToChange;
            UpdateLocale();
        }

        void UpdateLocale()
        {
            if (bindingList.Count == 0)
                return;

            LocaleImage.sprite = bindingList[m_currentIndex].Image;
            // Uses SetTempLocale, not the Locale property that Init reads.
            OptionsSystem.Instance.MyAudioOptions.SetTempLocale(bindingList[m_currentIndex].Locale);
        }

        void Init()
        {
            SystemLanguage currentLocale = OptionsSystem.Instance.MyAudioOptions.Locale;

            for (int i = 0; i < bindingList.Count; ++i)
            {
                // If no entry matches the current locale, the index and the image keep their
                // previous values.
                if (bindingList[i].Locale == currentLocale)
                {
                    m_currentIndex = i;
                    UpdateLocale();
                    break;
                }
            }
        }
    }
}
