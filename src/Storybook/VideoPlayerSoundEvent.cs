/*
 * Plays or stops one sound event on a SoundComponent when a video player adapter reports that it
 * started or reached its loop point. Awake first resolves the sound component, then subscribes to
 * the adapter's two events. OnDestroy removes the same two handlers. Each handler turns its event
 * into an enum value, which HandleEvent compares against the configured play and stop choices.
 */
using BrinoTec.Video;
using UnityEngine;

namespace Storybook
{
    /// This component is meant to be used with the BrinoTec library and will trigger a FMOD sound in response to VideoPlayerAdapter events
    public class VideoPlayerSoundEvent : MonoBehaviour
    {

        #region Enums

        public enum VideoPlayerEvent
        {
            /// <summary>
            /// None is the default for playEvent and stopEvent, and no handler passes it, so a
            /// choice left at None never fires.
            /// </summary>
            None,
            Started,
            LoopPointReached
        }

        #endregion

        #region Fields
        [SerializeField]
        private VideoPlayerAdapter videoPlayer = null;

        [SerializeField]
        private SoundComponent soundComponent = null;
        [SerializeField]
        private ObjectId soundComponentId = new ObjectId("SoundComponent Id", ObjectId.Usage.Animator);

        [SerializeField]
        private ObjectId soundEventId = new ObjectId("SoundEvent Id", ObjectId.Usage.Animator);

        [SerializeField]
        private VideoPlayerEvent playEvent = VideoPlayerEvent.None;

        [SerializeField]
        private VideoPlayerEvent stopEvent = VideoPlayerEvent.None;
        #endregion

        #region Private fields

        private SoundComponent m_soundComponent = null;
        #endregion

        #region Unity callbacks
        private void Awake()
        {
            CacheSoundComponent();
            
            // These same method groups are removed in OnDestroy, so the adapter keeps no handler
            // after this component is destroyed.
            videoPlayer.started += VideoPlayerStarted;
            videoPlayer.loopPointReached += VideoPlayerLoopPointReached;
        }

        private void OnDestroy()
        {
            videoPlayer.started -= VideoPlayerStarted;
            videoPlayer.loopPointReached -= VideoPlayerLoopPointReached;
        }
        #endregion

        #region Event handlers
        private void VideoPlayerStarted(VideoPlayerAdapter source)
        {
            HandleEvent(VideoPlayerEvent.Started);
        }

        private void VideoPlayerLoopPointReached(VideoPlayerAdapter source)
        {
            HandleEvent(VideoPlayerEvent.LoopPointReached);
        }
        #endregion


        #region Private methods

        /// <summary>
        /// The play and stop checks are independent. If playEvent equals stopEvent, one event plays
        /// the sound and then stops it, in that order.
        /// </summary>
        private void HandleEvent(VideoPlayerEvent inVideoPlayerEvent)
        {
            if (playEvent == inVideoPlayerEvent)
            {
                m_soundComponent.Play(soundEventId);
            }

            if (stopEvent == inVideoPlayerEvent)
            {
                m_soundComponent.Stop(soundEventId);
            }
        }

        /// <summary>
        /// The serialized component takes priority. The scene-reference lookup by soundComponentId
        /// runs only when it is unset.
        /// </summary>
        private void CacheSoundComponent()
        {
            m_soundComponent = soundComponent;
            if (m_soundComponent == null)
            {
                GameObject soundComponentGO = SceneReferenceSystem.Instance.Get(soundComponentId);
                if (soundComponentGO)
                {
                    m_soundComponent = soundComponentGO.GetComponent<SoundComponent>();
                }
            }
        }
        #endregion
    }
}
