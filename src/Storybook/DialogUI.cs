using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    /// <summary>
    /// A modal yes/no dialog: shown by Show or by activating its object, answered with the menu
    /// confirm or back button. Answering hides it, then fires OnConfirmedEvent or OnCancelledEvent.
    /// </summary>
    public class DialogUI : MonoBehaviour
    {
        [SerializeField]
        private TextMeshLocalizer m_title = null;
        [SerializeField]
        private TextMeshLocalizer m_text = null;
        [SerializeField]
        private UnityEvent m_onConfirmed = new UnityEvent();
        [SerializeField]
        private UnityEvent m_onCancelled = new UnityEvent();

        /// <summary>
        /// Number of dialogs shown right now.
        /// </summary>
        private static int s_activeDialogs = 0;

        /// <summary>
        /// The frame a dialog was last answered in: the answering press is not seen by the menus.
        /// </summary>
        private static int s_answeredFrame = -1;

        /// <summary>
        /// The frame the dialog was shown in: the button press that opened it is not an answer.
        /// </summary>
        private int m_shownFrame = -1;

        /// <summary>
        /// True while any dialog is shown, and for the rest of the frame it was answered in; menus
        /// ignore their own input meanwhile.
        /// </summary>
        public static bool HasDialogActive
        {
            get { return s_activeDialogs > 0 || s_answeredFrame == Time.frameCount; }
        }

        public UnityEvent OnConfirmedEvent
        {
            get { return m_onConfirmed; }
        }

        public UnityEvent OnCancelledEvent
        {
            get { return m_onCancelled; }
        }

        public void SetTitle(ObjectId titleId)
        {
            if (m_title != null)
            {
                m_title.TextId = titleId;
            }
        }

        public void SetText(ObjectId textId)
        {
            if (m_text != null)
            {
                m_text.TextId = textId;
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            ++s_activeDialogs;
            m_shownFrame = Time.frameCount;
        }

        private void OnDisable()
        {
            --s_activeDialogs;
        }

        private void Update()
        {
            if (Time.frameCount == m_shownFrame || InputReader.Instance == null)
            {
                return;
            }

            if (InputReader.Instance.GetButtonDown(InputConsts.Action.MenuConfirm))
            {
                Answer(m_onConfirmed);
            }
            else if (InputReader.Instance.GetButtonDown(InputConsts.Action.MenuBack))
            {
                Answer(m_onCancelled);
            }
        }

        /// <summary>
        /// Hidden before the listeners run, so a listener may show the dialog again.
        /// </summary>
        private void Answer(UnityEvent answerEvent)
        {
            s_answeredFrame = Time.frameCount;
            gameObject.SetActive(false);
            answerEvent.Invoke();
        }
    }
}
