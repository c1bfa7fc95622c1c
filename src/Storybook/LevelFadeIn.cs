/*
 * Fades the level in once loading completes: on load complete, either the running loading
 * progressor is told to fade out or the level fader starts directly. When the fade finishes, the
 * level is declared ready.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
	public class LevelFadeIn : MonoBehaviour
	{
		private Fader m_fader;
		private LoadingProgressor m_loadingProgressor;

		private void Start()
		{
			m_fader = EffectSystem.Instance.GetLevelFader();
			m_loadingProgressor = TSingleton<LoadingProgressor>.Instance;
			LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
		}

		private void OnDestroy()
		{
			LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
		}

		void Update()
		{
			// Polls until the progressor reports its fade-out, then starts the level fade and
			// disables itself so this runs once.
			if (m_loadingProgressor.IsFadeOut)
			{
				m_fader.DoFadeOut(OnFadeCompleted);
				enabled = false;
			}
		}

		private void LoadCallback()
		{
			if(m_loadingProgressor != null && m_loadingProgressor.IsStarted)
				m_loadingProgressor.FadeOut();
			else
			{
				m_fader.DoFadeOut(OnFadeCompleted);
				enabled = false;
			}

			LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
		}

		private void OnFadeCompleted()
		{
			LevelSystem.Instance.NotifyLevelReady();
		}
	}
}
