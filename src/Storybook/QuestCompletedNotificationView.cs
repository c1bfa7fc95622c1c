/*
 * Timed quest-completed notification: SetText sets the localized message, and the inherited exit
 * countdown is paused on each frame while the game is paused.
 */
using UnityEngine;

namespace Storybook
{
	public class QuestCompletedNotificationView : ViewWithExitTimeController  
	{
		[SerializeField]
		private TextMeshLocalizer		m_completedText;
		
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

		/// <summary>
		/// Syncs the pause state before base.Update, so the same frame's countdown honours it.
		/// </summary>
		protected void Update()
		{
			if (m_pausableObject.IsPaused)
				PauseTime();
			else
				UnpauseTime();

			base.Update();
		}

		internal void SetText (ObjectId noticeText)
		{
			m_completedText.TextId = noticeText;
		}
	}
}
