/*
 * Options page for SFX volume, music volume, an optional locale selector and a subtitle toggle.
 * Slider changes are sent to the audio options as temporary volumes straight away. Confirming
 * through the dialog writes the subtitle setting, applies the changes and saves them. Cancelling,
 * or disabling the page, restores the stored values. Keyboard navigation is turned on from outside
 * through EnableNavigation. On an active page it starts at the end of the next Update, and on an
 * inactive page it is deferred to the next OnEnable. While navigation is on and no dialog is
 * showing, up and down step through m_items, and holding left or right changes the selected item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Storybook
{

    public class InGameAudioOptionsPage : ViewController
    {
        [SerializeField]
        private Slider m_sfxSlider;
        [SerializeField]
        private Slider m_musicSlider;
		[SerializeField]
		private ToggleItemUI m_subtitleItem;
        [SerializeField]
        private SelectorItemUI m_LocaleItem;

        [SerializeField]
        private DialogUI m_applyChangesDialog;

        [SerializeField]
        private GameObject m_navBar;
        [SerializeField]
        private ItemSelectorUI m_selector;

        public System.Action OnOptionsConfirmed;
        public System.Action OnOptionsCancelled;
        public System.Action OnPageClosed;

        /// <summary>
        /// Awake fixes the order as SFX, music, locale (when assigned), then subtitle. Indices into
        /// this list are also passed to m_selector, so subtitle is index 2 without a locale item
        /// and index 3 with one.
        /// </summary>
        private List<ItemUI> m_items = new List<ItemUI>();
        /// <summary>
        /// Stays -1 until SelectItem first succeeds, and left/right handling is skipped until then.
        /// </summary>
        private int m_selectedSlide = -1;
        bool m_navigationEnabled;
        /// <summary>
        /// Enables navigation after the input block of Update has run, so input is first read on
        /// the following frame.
        /// </summary>
        bool m_navigationEnabledNextFrame;
        /// <summary>
        /// OnEnable consumes this and then clears it, so a deferred enable applies to one show
        /// only.
        /// </summary>
        bool m_navEnabledOnNextShow = false;
        bool m_dialogOpened;

        bool enableInput = true;

        public void Awake()
        {
            base.Awake();
            m_items.Add(m_sfxSlider.gameObject.GetComponent<ItemUI>());
            m_items.Add(m_musicSlider.gameObject.GetComponent<ItemUI>());
            if (m_LocaleItem != null)
            {
                m_items.Add(m_LocaleItem);
            }
                

			m_items.Add(m_subtitleItem);

            // Both handlers ignore the passed value and read the slider's current value instead.
            m_sfxSlider.onValueChanged.AddListener((float a) =>
            {
                OnFxValueChanged();
            });
            m_musicSlider.onValueChanged.AddListener((float a) =>
            {
                OnMusicValueChanged();
            });
        }

        public void OnEnable()
        {
            base.OnEnable();

            m_navigationEnabled = m_navEnabledOnNextShow;
            m_navEnabledOnNextShow = false;
            m_navigationEnabledNextFrame = false;
            SetValuesFromOptions();

            if (m_navigationEnabled)
            {
                // Starts navigation on the SFX slider, index 0.
                SelectItem(0);
                m_navBar.SetActive(true);
                m_selector.SetNavigationActive(true);
            }
            else
            {
                m_navBar.SetActive(false);
                m_selector.SetNavigationActive(false);
            }

        }

        void SetValuesFromOptions()
        {
            if (OptionsSystem.Instance != null)
            {
                // Setting a slider to a different value fires onValueChanged, which sends that
                // value back as the temporary volume.
                m_sfxSlider.value = OptionsSystem.Instance.MyAudioOptions.SfxVolume;
                m_musicSlider.value = OptionsSystem.Instance.MyAudioOptions.MusicVolume;
				m_subtitleItem.Value = OptionsSystem.Instance.MyAudioOptions.Subtitles;
            }
        }

        public void Update()
        {

            if (!enableInput)
                return;

            // Any active dialog, including the apply dialog, blocks navigation input.
            if (m_navigationEnabled && !DialogUI.HasDialogActive)
            {

                if (InputReader.Instance.GetButtonDown(InputConsts.Action.MenuUp))
                {
                    // SelectItem ignores out-of-range indices, so up on the first item and down on
                    // the last item do nothing, with no wrap-around.
                    SelectPrev();
                }
                if (InputReader.Instance.GetButtonDown(InputConsts.Action.MenuDown))
                {
                    SelectNext();
                }

                if (m_selectedSlide != -1)
                {
                    // modify slider value
                    Slider slider = m_items[m_selectedSlide].GetComponent<Slider>();
                    // The value moves by Time.deltaTime on each frame the button is held, about 1
                    // unit per second. At 60 fps that is about 0.0167 per frame, within the
                    // slider's own clamped range.
                    if (slider != null)
                    {
                        if (InputReader.Instance.GetButton(InputConsts.Action.MenuLeft))
                        {
                            slider.value -= Time.deltaTime;
                        }
                        if (InputReader.Instance.GetButton(InputConsts.Action.MenuRight))
                        {
                            slider.value += Time.deltaTime;
                        }
                    }

					// modify toggle value
                    if (m_items[m_selectedSlide] == m_subtitleItem)
                    {
                        // Held left sets subtitles on and held right sets them off. If both are
                        // held, right is checked last and wins.
                        if (InputReader.Instance.GetButton(InputConsts.Action.MenuLeft))
                        {
							m_subtitleItem.Value = true;
                        }
                        if (InputReader.Instance.GetButton(InputConsts.Action.MenuRight))
                        {
							m_subtitleItem.Value = false;
                        }
                    }

                    if (m_LocaleItem != null && m_items[m_selectedSlide] == m_LocaleItem)
                    {
                        if (InputReader.Instance.GetButton(InputConsts.Action.MenuLeft))
                        {
                            // This is called on every frame the button is held, not only on the
                            // frame it is pressed.
                            m_LocaleItem.GoToLeft();
                        }
                        if (InputReader.Instance.GetButton(InputConsts.Action.MenuRight))
                        {
                            m_LocaleItem.GoToRight();
                        }
                    }
                }

                if (InputReader.Instance.GetButtonDown(InputConsts.Action.MenuConfirm))
                {
                    // Confirm only opens the dialog, and the changes are applied in
                    // OnDialogConfirm.
                    m_applyChangesDialog.gameObject.SetActive(true);
                    m_dialogOpened = true;
                }

                if (InputReader.Instance.GetButtonDown(InputConsts.Action.MenuBack))
                {
                    OptionsCancel();
                }
            }

            // Finishes a navigation enable that EnableNavigation requested on an active page.
            if (m_navigationEnabledNextFrame)
            {
                m_navigationEnabledNextFrame = false;
                m_navigationEnabled = true;
                m_navBar.SetActive(true);
                m_selector.SetNavigationActive(true);
            }
        }

        public void OnDisable()
        {
            base.OnDisable();
            if (OptionsSystem.Instance != null)
            {
                // Hiding the page drops any temporary volumes that were not confirmed.
                OptionsSystem.Instance.MyAudioOptions.RestoreValues();
            }

            // Reports the page closing after the restore.
            if (OnPageClosed != null)
                OnPageClosed();
        }

        public void EnableNavigation()
        {
            // On an active page, SelectItem runs now and the navigation flag is set on the next
            // Update. On an inactive page, everything waits for OnEnable.
            if (gameObject.activeInHierarchy)
            {
                m_navigationEnabledNextFrame = true;
                SelectItem(0);
                m_navBar.SetActive(true);
            }
            else
            {
                m_navEnabledOnNextShow = true;
            }
        }

        public void DisableNavigation()
        {
            m_navBar.SetActive(false);
            m_selector.SetNavigationActive(false);
            m_navigationEnabled = false;
            DeselectAllItems();
        }

        void DeselectAllItems()
        {
            EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
        }

        public void OptionsConfirm()
        {
            if (OptionsSystem.Instance != null)
            {
                // Subtitles reach the options only here, while volumes are sent on every slider
                // change.
                OptionsSystem.Instance.MyAudioOptions.SetSubtitles(m_subtitleItem.Value);
                OptionsSystem.Instance.MyAudioOptions.ApplyChanges();
                OptionsSystem.Instance.Save();
            }
            if (OnOptionsConfirmed != null)
                OnOptionsConfirmed();
        }

        public void OptionsCancel()
        {
            if (OptionsSystem.Instance != null)
            {
                OptionsSystem.Instance.MyAudioOptions.RestoreValues();
            }
            // Reloads the controls from the restored options so the page shows the stored values
            // again.
            SetValuesFromOptions();


            if (OnOptionsCancelled != null)
                OnOptionsCancelled();
        }

        /// <summary>
        /// Called from the apply dialog, and commits the options through OptionsConfirm.
        /// </summary>
        public void OnDialogConfirm()
        {
            m_dialogOpened = false;
            OptionsConfirm();
        }
        public void OnDialogCancel()
        {
            m_dialogOpened = false;
        }

        #region ViewController Overrides

        public override void EnableInput()
        {
            enableInput = true;
        }
        public override void DisableInput()
        {
            enableInput = false;
        }

        #endregion

        private void OnFxValueChanged()
        {
            if (OptionsSystem.Instance != null)
            {
                OptionsSystem.Instance.MyAudioOptions.SetSfxTempVolume(m_sfxSlider.value);
            }
        }

        private void OnMusicValueChanged()
        {
            if (OptionsSystem.Instance != null)
            {
                OptionsSystem.Instance.MyAudioOptions.SetMusicTempVolume(m_musicSlider.value);
            }
        }

        private void SelectNext()
        {
            SelectItem(m_selectedSlide + 1);
        }

        private void SelectPrev()
        {
            SelectItem(m_selectedSlide - 1);
        }

        /// <summary>
        /// Out-of-range indices, including -1, are ignored. The EventSystem selection is cleared
        /// before the item is marked, and m_selector gets the same index so the two stay aligned.
        /// </summary>
        private void SelectItem(int v)
        {
            if (v >= 0 && v < m_items.Count)
            {
                EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);

                if (v != -1)
                {
                    m_items[v].Selected();
                    m_selector.SelectItem(v);
                    m_selectedSlide = v;
                }

            }
        }
    }
}
