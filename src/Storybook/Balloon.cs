using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// A speech balloon of the dialog UI. Dialog picks it by BaloonId, Configure fills it with a
    /// line (localized text, speaker color, tip, place) and Show / Hide grow and shrink it through
    /// its BaloonEffect. A line can be skipped only once it is fully shown.
    /// </summary>
    public class Balloon : MonoBehaviour
    {
        private enum BalloonState
        {
            HIDDEN,
            SHOWING,
            SHOWN,
            HIDING,
        }

        [Header("Baloon Id")]
        public ObjectId BaloonId = new ObjectId("TipBaloon", ObjectId.Usage.Animator);

        [Tooltip("Scale transitions, color and text of the balloon")]
        public BaloonEffect baloonEffect;

        [Tooltip("Optional tip pointing at the speaker, shown when the speaker uses one")]
        public GameObject tip;

        private BalloonState m_state = BalloonState.HIDDEN;
        private ISpeaker m_speaker;
        private ListenerMethod m_onShown;
        private ListenerMethod m_onHidden;
        private ListenerMethod m_onFadeInCompleted;
        private ListenerMethod m_onFadeOutCompleted;

        /// <summary>
        /// Takes the line's speaker, text and color; the balloon is placed by its speaker until it
        /// is hidden.
        /// </summary>
        public void Configure(DialogLine line)
        {
            m_speaker = DialogSystem.Instance.GetSpeaker(line.SpeakerId);

            baloonEffect.Text.text = LocalizationSystem.Instance.GetLocalizedString(line.TextId);
            baloonEffect.Configure(m_speaker.GetBaloonColor());

            if (tip != null)
            {
                tip.SetActive(m_speaker.HasTip());
            }
        }

        /// <summary>
        /// Grows the balloon from zero; onShown is called once it is fully shown.
        /// </summary>
        public void Show(ListenerMethod onShown)
        {
            gameObject.SetActive(true);
            UpdatePosition();

            m_onShown = onShown;
            m_state = BalloonState.SHOWING;

            baloonEffect.GotoZeroScale();
            baloonEffect.FadeIn(m_onFadeInCompleted);
        }

        /// <summary>
        /// Shrinks the balloon to zero and turns it off; onHidden is called at the end.
        /// </summary>
        public void Hide(ListenerMethod onHidden)
        {
            m_onHidden = onHidden;
            m_state = BalloonState.HIDING;

            baloonEffect.FadeOut(m_onFadeOutCompleted);
        }

        /// <summary>
        /// False while the balloon is still growing, shrinking or hidden.
        /// </summary>
        public bool CanSkip()
        {
            return m_state == BalloonState.SHOWN;
        }

        private void Awake()
        {
            m_onFadeInCompleted = new ListenerMethod(OnFadeInCompleted);
            m_onFadeOutCompleted = new ListenerMethod(OnFadeOutCompleted);
        }

        /// <summary>
        /// The camera may move during a dialog, so the balloon follows its speaker every frame.
        /// </summary>
        private void LateUpdate()
        {
            if (m_state != BalloonState.HIDDEN)
            {
                UpdatePosition();
            }
        }

        private void OnFadeInCompleted()
        {
            m_state = BalloonState.SHOWN;

            ListenerMethod onShown = m_onShown;
            m_onShown = null;
            if (onShown != null)
            {
                onShown();
            }
        }

        private void OnFadeOutCompleted()
        {
            m_state = BalloonState.HIDDEN;
            m_speaker = null;
            gameObject.SetActive(false);

            ListenerMethod onHidden = m_onHidden;
            m_onHidden = null;
            if (onHidden != null)
            {
                onHidden();
            }
        }

        /// <summary>
        /// Screen-space speakers give the balloon's anchored position; the others are followed at
        /// the screen point of their lips dummy, moved by the same offset.
        /// </summary>
        private void UpdatePosition()
        {
            if (m_speaker == null)
            {
                return;
            }

            Vector2 offset = m_speaker.GetSpeechBaloonDummyScreenSpaceOffset();
            RectTransform rectTransform = transform as RectTransform;

            if (m_speaker.UseAbsoluteScreenSpaceCoordinates())
            {
                if (rectTransform != null)
                {
                    rectTransform.anchoredPosition = offset;
                }
                else
                {
                    transform.position = new Vector3(offset.x, offset.y, transform.position.z);
                }
            }
            else
            {
                GameObject lips = m_speaker.GetDummyLips();
                Camera camera = Camera.main;
                if (lips == null || camera == null)
                {
                    return;
                }

                Vector3 screenPoint = camera.WorldToScreenPoint(lips.transform.position);
                transform.position = new Vector3(screenPoint.x + offset.x, screenPoint.y + offset.y, transform.position.z);
            }
        }
    }
}
