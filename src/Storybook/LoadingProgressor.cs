/*
 * Drives a loading screen whose progress is read back from its animator rather than timed. Show
 * activates the object, clears the progress flags and raises loadingStarted. Update then polls the
 * base layer each frame and latches flags as the loop and close-end states are reached. On the end
 * state it raises loadingEnded and hides itself. Close and FadeOut only fire animator triggers, so
 * callers poll the Is properties to know when each step has played.
 */
namespace Storybook
{
	using UnityEngine;
	using UnityEngine.Events;

	public class LoadingProgressor : TSingleton<LoadingProgressor>
	{
		private static LoadingProgressor s_instance;

		[SerializeField]
		private Animator loadingAnimationAnimator;
		[SerializeField]
		private Animator loadingTextAnimator;

		[SerializeField]
		private ObjectId closeTrigger = new ObjectId("CloseTrigger", ObjectId.Usage.Animator);
		[SerializeField]
		private ObjectId fadeOutTrigger = new ObjectId("FadeOutTrigger", ObjectId.Usage.Animator);
		[SerializeField]
		private ObjectId loopState = new ObjectId("Loop", ObjectId.Usage.Animator);
		[SerializeField]
		private ObjectId closeEndState = new ObjectId("CloseEnd", ObjectId.Usage.Animator);
		[SerializeField]
		private ObjectId endState = new ObjectId("End", ObjectId.Usage.Animator);

		[SerializeField]
		private UnityEvent loadingStarted;
		[SerializeField]
		private UnityEvent loadingEnded;

		private bool m_started = false;
		private bool m_looping = false;
		private bool m_closed = false;
		private bool m_fadeOut = false;

		#region Methods

		private void Start()
		{
			// Starts hidden; Unity skips Update on an inactive object, so no polling happens until
			// Show.
			gameObject.SetActive(false);
		}

		private void Update()
		{
			// Only layer 0 is inspected, and these flags stay true until the next Show.
			var currentState = loadingAnimationAnimator.GetCurrentAnimatorStateInfo(0);
			if (currentState.shortNameHash == loopState.Id)
			{
				m_looping = true;
			}

			currentState = loadingAnimationAnimator.GetCurrentAnimatorStateInfo(0);
			if (currentState.shortNameHash == closeEndState.Id)
			{
				m_closed = true;
			}

			currentState = loadingAnimationAnimator.GetCurrentAnimatorStateInfo(0);
			if (currentState.shortNameHash == endState.Id)
			{
				m_started = false;
				m_fadeOut = true;

				loadingEnded.Invoke();
				// Deactivating here stops Update, so the end state is handled once per Show.
				gameObject.SetActive(false);
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);

			// Resetting every flag keeps callers from seeing state left over from an earlier load.
			m_started = true;
			m_looping = false;
			m_closed = false;
			m_fadeOut = false;

			loadingStarted.Invoke();
		}

		public void Close()
		{
			loadingAnimationAnimator.SetTrigger(closeTrigger);
		}

		public void FadeOut()
		{
			loadingAnimationAnimator.SetTrigger(fadeOutTrigger);
			// The text animator gets only the fade-out trigger, never the close trigger.
			loadingTextAnimator.SetTrigger(fadeOutTrigger);
		}

		#endregion

		#region Properties

		public bool IsStarted => m_started;
		public bool IsLooping => m_looping;
		public bool IsClosed => m_closed;
		public bool IsFadeOut => m_fadeOut;

		#endregion
	}
}
