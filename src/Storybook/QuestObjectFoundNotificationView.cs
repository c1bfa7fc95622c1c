/*
 * Timed notification for a found quest object, showing an image and a localized text set by the
 * caller. Its exit countdown stops advancing while the game is paused, and it listens to pause
 * events only while enabled.
 */
using UnityEngine;

namespace Storybook
{
	public class QuestObjectFoundNotificationView : ViewWithExitTimeController {

		[SerializeField]
		private TextMeshLocalizer		m_objectText;
		
		[SerializeField]
		private UnityEngine.UI.Image	m_image;

		
		private PausableObject			m_pausableObject    = new PausableObject();

		void OnEnable()
		{
			base.OnEnable();
			
			m_pausableObject.SubscribeToGamePauseEvent();
		}
		
		
		void OnDisable()
		{
			base.OnDisable();
			m_pausableObject.UnsubscribeFromGamePauseEvent();
		}
		
		protected void Update()
		{
			if (m_pausableObject.IsPaused)
				PauseTime();
			else
				UnpauseTime();
			
			base.Update();
		}

		internal void SetImage (Sprite image)
		{
			m_image.sprite = image;
		}

		internal void SetText (ObjectId noticeText)
		{
			m_objectText.TextId = noticeText;
		}
	}
}
