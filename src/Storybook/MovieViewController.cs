/*
 * Plays one video from streaming assets when the view is enabled and exits the view when playback
 * reaches its loop point. While it plays, it writes the subtitle text for the current video time
 * each frame.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using BrinoTec.Video;
using TMPro;

#region Storybook
namespace Storybook
{
	public class MovieViewController : ViewController
	{
		[SerializeField]
		private StreamingAssetReference m_movie = null;

		[SerializeField]
		private VideoPlayerAdapter m_videoPlayer = null;

		[Header("Subtitles")]
		[SerializeField][Tooltip("Text UI")]
		private TextMeshProUGUI m_subtitleText = null;

		[SerializeField] [Tooltip("Subtitle data structure")]
		private Subtitle m_subtitles = null;

		private bool m_showSubtitles = false;

		private void OnEnable()
		{
			base.OnEnable();

			m_videoPlayer.url = m_movie.AbsolutePath;
			// Removing before adding keeps a single EndReached registration across repeated
			// enables.
			m_videoPlayer.loopPointReached -= EndReached;
			m_videoPlayer.loopPointReached += EndReached;

			if (m_subtitleText != null && m_subtitles != null)
			{
				m_subtitleText.text = string.Empty;
				TMP_FontAsset subFontAsset = LocalizationSystem.Instance.GetFontAsset();
				if( subFontAsset != null )
				{
					m_subtitleText.font = subFontAsset;
				}

				// Subtitles are rewound to time 0 and the text is cleared, so a replay starts
				// without leftover text.
				m_subtitles.SeekAt(0.0f);
			}

			m_showSubtitles = false;
			// Subtitles are shown when there is no options system or when its audio options enable
			// them.
			if( TSingleton<OptionsSystem>.Instance == null || TSingleton<OptionsSystem>.Instance.MyAudioOptions.Subtitles )
			{
				m_showSubtitles = true;
			}
		}

		private void OnDisable()
		{
			base.OnDisable();

			m_videoPlayer.loopPointReached -= EndReached;

			// Releases the pad-disconnect notifier lock when the movie view goes away.
			TSingleton<PadDisconnectedNotifierUI>.Instance.Unlock();
		}

		private void EndReached(VideoPlayerAdapter vp)
		{
			ExitView();
		}

		private void Update()
		{
			if( m_showSubtitles && m_subtitles != null && m_subtitleText != null )
			{
				float currentVideoTime = (float)m_videoPlayer.time;

				// Asks the subtitle data for the current time every frame and assigns the result
				// directly.
				string newSubs = m_subtitles.GetNext(currentVideoTime);
				m_subtitleText.text = newSubs;
			}
		}
	}
}
#endregion
