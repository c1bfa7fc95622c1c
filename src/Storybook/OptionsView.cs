/*
 * In-game options page: the left selector records which option button has focus, and clicking the
 * sound entry hands navigation to the audio page on the right. Any way the audio page ends
 * (cancel, confirm or close) runs OnAudioFocusLost. That method gives navigation back to the left
 * selector, clears the right page and shows the navigation bar again.
 */
using UnityEngine;

namespace Storybook 
{
	public class OptionsView : ViewController 
	{
		[SerializeField]
		private InGameMenuPageSelector m_rightPageSelector;

		[SerializeField]
		private ItemSelectorUI m_selector;

		[SerializeField]
		private InGameAudioOptionsPage m_audioPage;

		[SerializeField]
		private DialogUI m_exitGameConfirmDialog;

		[SerializeField]
		private GameObject m_navBar;

		private ObjectId m_selectedItemId;

		/// <summary>
		/// Identifier compared against the focused button's MyId to recognise the sound entry.
		/// </summary>
		public static ObjectId SOUND_OPTIONS        = new ObjectId("SoundOptions", ObjectId.Usage.Animator);

		public void Awake()
		{
			base.Awake();
			
			m_audioPage.OnOptionsCancelled   += OnAudioFocusLost;
			m_audioPage.OnOptionsConfirmed   += OnAudioFocusLost;
			m_audioPage.OnPageClosed         += OnAudioFocusLost;
            
			
		}
		
		public void OnEnable()
		{
			m_selector.SetNavigationActive(true);

			// Re-reads the focused item on enable, so a click before any new selection acts on the
			// entry that already has focus.
			if(m_selector.CurrenItem != null)
			{
				m_selectedItemId = (m_selector.CurrenItem as InGameSelectableButtonUI).MyId;
			}
		}


		private void OnAudioFocusLost()
		{
			m_selector.SetNavigationActive(true);
			m_audioPage.DisableNavigation();
			m_rightPageSelector.SwitchPage(EInGameMenuPageTypes.eNone,true);


            m_navBar.SetActive(true);
		}

		public void ItemSelected(InGameSelectableButtonUI item)
		{
			m_selectedItemId = item.MyId;
		}

        public void OnExitGameButtonClick()
        {
            m_exitGameConfirmDialog.gameObject.SetActive(true);
        }

		/// <summary>
		/// Only the sound entry opens a page; clicks on other entries do nothing here.
		/// </summary>
		public void OnOptionClick()
		{

			if(m_selectedItemId == SOUND_OPTIONS)
			{
				m_selector.SetNavigationActive(false);
				m_rightPageSelector.SwitchPage(EInGameMenuPageTypes.eOptions, true);
				m_audioPage.EnableNavigation();

                // The sound options page lies in the middle of the screen,
                // so the navigation bar would interfere with it.
                m_navBar.SetActive(false);
			}
		}

	}
}
