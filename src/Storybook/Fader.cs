/*
 * Runs a two-part screen transition on a Spine skeleton: one animation covers the screen, an
 * optional timed hold follows, and a second animation uncovers it, with listeners fired at each
 * stage. The Spine End event only moves m_State forward. Update, which runs only while the
 * component is enabled and the game is not paused, then invokes and clears the listeners and
 * advances to the next stage. Start looks up both animations and disables the component; DoFadeIn
 * and DoFadeOut enable it, and it disables itself after the uncover ends, so IsFading is just
 * whether it is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    public class Fader : MonoBehaviour
    {
        /// <summary>
        /// Skeleton animation to call complete.
        /// </summary>
        public SkeletonAnimation FadeInComponent;
        public string FadeInAnimationName = "out";
        public string FadeOutAnimationName = "in";
        public float DefaultTimeScale = 1.0f;
        public Color DefaultColor = Color.white;
        private UnityEvent m_OnFadeInCompleted = new UnityEvent();
        private UnityEvent m_OnStartFadeOut = new UnityEvent();
        private UnityEvent m_OnFadeOutCompleted = new UnityEvent();
        private MaterialProperties m_materialProperties;

        [Header("Audio")]
        public SoundComponent HUDSoundComponent;

        public ObjectId HUDSoundComponentId;

        public ObjectId sfxFadeIn;

        private SoundComponent m_soundComponent;

        ///<summary>
        /// Reference to the timer used during the black screen state.
        /// </summary>
        float m_blackTimer = 0.0f;
        private Spine.Animation m_FadeInAnimation;
        private Spine.Animation m_FadeOutAnimation;
        private PausableObjectAnimation m_pausableObjectAnimation = new PausableObjectAnimation();

        private FaderState m_State;

        private void Start()
        {
            if (FadeInComponent == null)
            {
                Debug.LogError("FadeInComponent null!");
                return;
            }

            Spine.Skeleton skeleton = FadeInComponent.Skeleton;
            if (skeleton == null)
            {
                Debug.LogError("skeleton null!");
                return;
            }

            // Both lookups happen once; a missing component, skeleton or animation returns early,
            // which leaves the component enabled and the sound component uncached.
            m_FadeInAnimation = skeleton.data.FindAnimation(FadeInAnimationName);
            m_FadeOutAnimation = skeleton.data.FindAnimation(FadeOutAnimationName);
            if (m_FadeInAnimation == null || m_FadeOutAnimation == null)
            {
                Debug.LogError("Fade Animations not found!!!");
                return;
            }

            m_materialProperties = FadeInComponent.GetComponent<MaterialProperties>();
            CacheSoundComponent();
            m_pausableObjectAnimation.SetTargetAnimation(FadeInComponent);
            this.enabled = false;
        }

        public void InstantFadeOut()
        {
            // Jumps the uncover animation straight to its end pose without touching m_State,
            // listeners or the enabled flag, so no callback runs.
            Spine.AnimationState state = FadeInComponent.state;
            state.SetAnimation(0, m_FadeOutAnimation, false);
            Spine.TrackEntry track_entry = state.GetCurrent(0);
            FadeInComponent.skeleton.SetBonesToSetupPose();
            track_entry.Time = track_entry.EndTime;
        }

        public void SetTimeScale(float timeScale)
        {
            FadeInComponent.timeScale = timeScale;
        }

        public void SetColor(Color color)
        {
            if (m_materialProperties != null)
            {
                var tintColorProperty = m_materialProperties.GetProperty(COLOR_PROPERTY_ID);
                tintColorProperty.propValue = color;
            }
        }

        /// <summary>
        /// Call a skeleton animation complete.
        /// </summary>
        /// <param name="onFadeInCompleted">Method callback when the operation ends.</param>
        /// <param name="onStartFadeOut">Method callback when the fade out starts.</param>
        /// <param name="onFadeOutCompleted">Method callback when the operation ends.</param>
        /// <param name="blackTime">waiting time in black (seconds).</param>
        public void DoFadeIn(UnityAction onFadeInCompleted, UnityAction onStartFadeOut, UnityAction onFadeOutCompleted, float blackTime = 0.0f)
        {
            if (onFadeInCompleted != null)
            {
                m_OnFadeInCompleted.AddListener(onFadeInCompleted);
            }
            if (onStartFadeOut != null)
            {
                m_OnStartFadeOut.AddListener(onStartFadeOut);
            }
            if (onFadeOutCompleted != null)
            {
                m_OnFadeOutCompleted.AddListener(onFadeOutCompleted);
            }

            // blackTime is the hold in seconds between the cover ending and the uncover starting;
            // 0 starts the uncover on the first update after the cover ends.
            m_blackTimer = blackTime;
            m_State = FaderState.FADE_IN_CALLED;
			// Each call subscribes once, and OnFadeEnd removes one subscription when either fade
			// animation ends.
			FadeInComponent.state.End += OnFadeEnd;
			FadeInComponent.state.SetAnimation(0, FadeInAnimationName, false);
            if (m_soundComponent != null)
            {
                m_soundComponent.Play(sfxFadeIn);
            }
            this.enabled = true;
		}

        /// <summary>
        /// Call a skeleton animation complete.
        /// </summary>
        /// <param name="onFadeInCompleted">Method callback when the operation ends.</param>
        public void DoFadeIn(UnityAction onFadeInCompleted)
        {
            if (onFadeInCompleted != null)
            {
                m_OnFadeInCompleted.AddListener(onFadeInCompleted);
            }

            // A negative timer keeps the fader in WAIT_AND_FADE_OUT, holding the covered screen
            // and staying enabled, until DoFadeOut is called.
            m_blackTimer = -1.0f;
            m_State = FaderState.FADE_IN_CALLED;
            FadeInComponent.state.End += OnFadeEnd;
            FadeInComponent.state.SetAnimation(0, FadeInAnimationName, false);
            if (m_soundComponent != null)
            {
                m_soundComponent.Play(sfxFadeIn);
            }
            this.enabled = true;
        }

        public void DoFadeOut(UnityAction onFadeOutCompleted = null)
        {
            if (onFadeOutCompleted != null)
            {
                m_OnFadeOutCompleted.AddListener(onFadeOutCompleted);
            }

            // Starting the uncover here skips WaitAndStartFadeOut, so listeners added through
            // onStartFadeOut are not invoked by this path.
            FadeInComponent.state.SetAnimation(0, FadeOutAnimationName, false);
            FadeInComponent.state.End += OnFadeEnd;
            m_State = FaderState.FADE_OUT_CALLED;
            this.enabled = true;
        }

        /// <summary>
        /// Checks if its already fading.
        /// </summary>
        /// <returns></returns>
        public bool IsFading()
        { 
            return this.enabled;
        }

        /// <summary>
        /// Called when the aninmation ends.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="trackIndex"></param>
        private void OnFadeEnd(Spine.AnimationState state, int trackIndex)
        {
            // Compares the track's current entry with the cached animations; only those two
            // advance the state, and any other animation leaves the subscription in place.
            Spine.TrackEntry entry = state.GetCurrent(trackIndex);

            if (entry.Animation == m_FadeInAnimation)
            {
                FadeInComponent.state.End -= OnFadeEnd;
                m_State = FaderState.FADE_IN_END;
            }
            else if (entry.Animation == m_FadeOutAnimation)
            {
                FadeInComponent.state.End -= OnFadeEnd;
                m_State = FaderState.FADE_OUT_END;
            }
        }

        /// <summary>
        /// The pause subscription is made only if a pause manager exists at the moment the fader is
        /// enabled.
        /// </summary>
        private void OnEnable()
        {
            if (GamePauseManager.Instance != null)
            {
                m_pausableObjectAnimation.SubscribeToGamePauseEvent();
            }
        }

        private void OnDisable()
        {
            m_pausableObjectAnimation.UnsubscribeFromGamePauseEvent();
        }

        private void Update()
        {
            // If game is paused: Do nothing.
            if (m_pausableObjectAnimation.IsPaused)
            {
                // Returning while paused freezes the state machine and the hold timer, so no
                // callback fires during a pause.
                return;
            }

            switch (m_State)
            {
                case FaderState.FADE_IN_CALLED:
                    // The cover animation is still playing; OnFadeEnd moves the state on.
                    return;

                case FaderState.FADE_IN_END:
                    if (m_OnFadeInCompleted != null)
                    {
                        m_OnFadeInCompleted.Invoke();
                        // Listeners fire once and are then cleared, so each DoFadeIn call supplies
                        // its own.
                        m_OnFadeInCompleted.RemoveAllListeners();
                    }

                    m_State = FaderState.WAIT_AND_FADE_OUT;
                    break;

                case FaderState.WAIT_AND_FADE_OUT:
                    // Only a non-negative timer, set by the four-argument DoFadeIn, is counted
                    // down.
                    if (m_blackTimer >= 0.0f)
                    {
                        WaitAndStartFadeOut();
                    }
                    break;

                case FaderState.FADE_OUT_CALLED:
                    break;

                case FaderState.FADE_OUT_END:
                    if (m_OnFadeOutCompleted != null)
                    {
                        m_OnFadeOutCompleted.Invoke();
                        m_OnFadeOutCompleted.RemoveAllListeners();
                    }

                    ResetDefaultProperties();
                    // Disabling makes IsFading false and, through OnDisable, unsubscribes from
                    // pause events.
                    this.enabled = false;
                    break;

                default:
                    Debug.LogError("Should not be here!");
                    break;
            }
        }

        /// <summary>
        /// Holds a timer, then trigger the skeleton animation for fade out.
        /// </summary>
        void WaitAndStartFadeOut()
        {
            // Checks if the black Fade dont need to wait anything, and triggers the skeleton animation directtly.
			m_blackTimer -= Time.deltaTime;
			// Example: a hold of 0.25 s at 0.1 s per frame goes to 0.15, then 0.05, then -0.05, so
			// the uncover starts on the third update.
			if (m_blackTimer <= 0.0f)
			{
				FadeInComponent.state.SetAnimation(0, FadeOutAnimationName, false);
				FadeInComponent.state.End += OnFadeEnd;
				m_State = FaderState.FADE_OUT_CALLED;

				if (m_OnStartFadeOut != null)
				{
					m_OnStartFadeOut.Invoke();
					m_OnStartFadeOut.RemoveAllListeners();
				}
			}
		}

		private void CacheSoundComponent()
		{
			m_soundComponent = HUDSoundComponent;

			// A scene lookup by id is used only when no component is assigned in the inspector; if
			// neither resolves, DoFadeIn plays no sound.
			if (m_soundComponent == null && !HUDSoundComponentId.IsInvalid())
			{
				GameObject HUDSoundComponentGO = SceneReferenceSystem.Instance.Get(HUDSoundComponentId);
				if (HUDSoundComponentGO)
				{
					m_soundComponent = HUDSoundComponentGO.GetComponent<SoundComponent>();
				}
			}
		}

		/// <summary>
		/// Restores the inspector defaults, so SetTimeScale and SetColor affect only the transition
		/// in progress.
		/// </summary>
		private void ResetDefaultProperties()
		{
			//Sets default time scale for next interaction.
			FadeInComponent.timeScale = DefaultTimeScale;

			if (m_materialProperties != null)
			{
				var tintColorProperty = m_materialProperties.GetProperty(COLOR_PROPERTY_ID);
				tintColorProperty.propValue = DefaultColor;
			}
		}

        private static ObjectId COLOR_PROPERTY_ID = new ObjectId("_color", ObjectId.Usage.Shader);

        /// <summary>
        /// A full DoFadeIn transition passes through these states in declaration order, while
        /// DoFadeOut jumps straight to FADE_OUT_CALLED; the two CALLED states wait for OnFadeEnd.
        /// </summary>
        private enum FaderState
        {
            FADE_IN_CALLED,
            FADE_IN_END,
            WAIT_AND_FADE_OUT,
            FADE_OUT_CALLED,
            FADE_OUT_END
        }
    }
}
