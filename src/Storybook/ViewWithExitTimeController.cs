/*
 * Base for views that call ExitView on their own after m_closeDeltaTime seconds of unpaused time,
 * at most once per enable. Derived views call PauseTime or UnpauseTime before base Update.
 */
using UnityEngine;

namespace Storybook{
	public class ViewWithExitTimeController : ViewController {
		
		[Tooltip("Close after time in seconds, disabled if 0")]
		[SerializeField]
		private float m_closeDeltaTime;
		
		
		private float m_currentTime;
		
		private bool m_exitCalled;
		
		private bool m_pauseTime;
		
		public void OnEnable()
		{
			base.OnEnable();


			ResetExit();
			
			m_pauseTime = false;
		}
		
		public void OnDisable()
		{
			base.OnDisable();
			ResetExit();
		}
		
		protected void Update()
		{
			if (m_closeDeltaTime > 0)
			{
				if (!m_pauseTime)
					m_currentTime += Time.deltaTime;
				
				// The comparison is strict: with a 3 second setting, the exit fires on the first
				// frame the accumulated time passes 3. m_exitCalled then stops repeats until
				// ResetExit.
				if (m_currentTime > m_closeDeltaTime && ! m_exitCalled)
				{
					ExitView ();
					m_exitCalled = true;
				}
			}
		}
		
		protected void ResetExit()
		{
			m_exitCalled = false;
			m_currentTime = 0;
		}
		
		protected void PauseTime()
		{
			m_pauseTime = true;
		}
		
		protected void UnpauseTime()
		{
			m_pauseTime = false;
		}
	}
}
