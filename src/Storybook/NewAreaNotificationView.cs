/*
 * Timed notification showing a sector's name. SetAreaId stores the area, and OnEnable or
 * ResetAnimator looks up its sector name in MenuDB and clears the animator's Exit trigger. The
 * inherited exit countdown is held on every frame in which the game is paused.
 */
using UnityEngine;

namespace Storybook
{
	public class NewAreaNotificationView : ViewWithExitTimeController 
	{
		[SerializeField]
		private TextMeshLocalizer		m_Areatext;
		private PausableObject			m_pausableObject   = new PausableObject();

		/// <summary>
		/// SetAreaId updates this object through SetId rather than assigning a new one, so AreaId
		/// keeps returning the same instance.
		/// </summary>
		private ObjectId				m_areaId = new ObjectId (string.Empty, ObjectId.Usage.Animator) ;
		public ObjectId AreaId			{ get { return m_areaId; } }


		void OnEnable()
		{
			ResetExit();

			MyAnimator.ResetTrigger ("Exit");


			// With no matching sector, the text keeps whatever it showed before.
			SectorNameUI_DB db = MenuDB.Instance.FindSectorNameById (m_areaId);

			if (db != null)
			{
				m_Areatext.TextId = db.SectorNameText;
			}
				
			base.OnEnable();
			
			m_pausableObject.SubscribeToGamePauseEvent();
		}

	
		void OnDisable()
		{
			base.OnDisable();
			m_pausableObject.UnsubscribeFromGamePauseEvent();
		}

		/// <summary>
		/// The pause state is synced before base.Update, so this frame's countdown already respects
		/// it.
		/// </summary>
		protected void Update()
		{
			if (m_pausableObject.IsPaused)
				PauseTime();
			else
				UnpauseTime();

			base.Update();
		}

		public void ResetAnimator() 
		{
			ResetExit ();
			MyAnimator.ResetTrigger ("Exit");
			// Restarts the "Enter" state from normalized time 0 so the notification plays in again
			// from the start.
			MyAnimator.Play ("Enter", -1, 0f);

			SectorNameUI_DB db = MenuDB.Instance.FindSectorNameById (m_areaId);

			if (db != null)
			{
				m_Areatext.TextId = db.SectorNameText;
			}
				
		}

		internal void SetAreaId (ObjectId areaId)
		{
			m_areaId.SetId (areaId);
		}

		/// <summary>
		/// Resets the timer and the animator before deactivating, so the next enable starts from
		/// the Enter state.
		/// </summary>
		internal void ForceDisable ()
		{
			
			ResetAnimator();
			gameObject.SetActive (false);
		}
	
	}
}
