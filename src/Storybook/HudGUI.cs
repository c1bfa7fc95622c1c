/*
 * Slides a HUD rectangle up or down along an animation curve and switches every child of this
 * object on or off. Start registers the object with the scene reference system and hides the
 * children. It can also wait for the level load to finish before showing them. Show and Hide set
 * up a timed move that Update advances each frame; at the end the children may be turned off and a
 * finish callback runs.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook {
	public class HudGUI : MonoBehaviour, ISceneReference {

		private enum GuiHudState : int {
			MOVING,
			DONE			
		}

		public ObjectId CrossSceneObjectId;
		public AnimationCurve Curve;
		public RectTransform RectForEffect;
		public Vector2 Displacement;
		public float AnimationTime = 1f;
		public bool showOnLoadComplete = true;
		public bool hideOnBrigadeRespawn = false;

		private GameEventObserver gameEventObserver = new GameEventObserver ();
		private Vector2 mCalcPosition = new Vector2 ();
		private bool m_disableAtEnd = false;
		private float mStartY;
		private float mDeltaY;
		private float mEffectTime;
		private UnityAction mOnFinish;

		private GuiHudState mState;
		private bool mVisible;

		// Start is called before the first frame update
		void Start () {
			SceneReferenceSystem referenceSystem = SceneReferenceSystem.Instance;
			referenceSystem.RegisterObject (this);

			// Starting in DONE keeps Update idle until Show or Hide is called.
			mState = GuiHudState.DONE;

			// With no rect, the load subscription and the respawn callback are never set up.
			if (RectForEffect == null) {
				Debug.LogError ("Rect for effect is null!");
				return;
			}

			// Initialize as off
			SetHUDStatus (false);
			if (showOnLoadComplete) {
				LevelSystem.Instance.SubscribeToLoadComplete (LoadCallback);
			}
			gameEventObserver.subscribeToCheckPointRespawn = hideOnBrigadeRespawn;
			gameEventObserver.SetOnCheckpointRespawn (OnCheckpointRespawn);
		}

		public void LoadCallback() {
			if (showOnLoadComplete) {
				SetHUDStatus (true);
				mVisible = true;
			}
			// Unsubscribe - important to not cause problems in a reload!
			LevelSystem.Instance.UnsubscribeFromLoadComplete (LoadCallback);
		}

		void OnDestroy () {
			LevelSystem.Instance.UnsubscribeFromLoadComplete (LoadCallback);
		}

		public GameObject GetGameObject () {
			return gameObject;
		}

		public ObjectId GetReferenceId () {
			return CrossSceneObjectId;
		}

		// Update is called once per frame
		void Update () {
			GuiHudState currentState = mState;

			switch (currentState) {
				case GuiHudState.DONE:
				break;

				case GuiHudState.MOVING:
				mEffectTime += Time.deltaTime;
				// The clamp lets calcProcess reach exactly 1, so the last frame lands on the
				// curve's end value and takes the DONE branch. With AnimationTime 1 and steps of
				// 0.4, time goes 0.4, 0.8, then 1.2 clamped to 1.
				mEffectTime = Mathf.Min (mEffectTime, AnimationTime);

				// Calculate dislocation
				float calcProcess = mEffectTime / AnimationTime;
				float calcDislocation = Curve.Evaluate (calcProcess);
				// Only y is recomputed; x keeps the value copied from anchoredPosition when the
				// move began.
				mCalcPosition.y = mStartY + mDeltaY * calcDislocation;

				RectForEffect.anchoredPosition = mCalcPosition;

				if (calcProcess >= 1f) {
					mState = GuiHudState.DONE;

					if (m_disableAtEnd) {
						SetHUDStatus (false);
					}

					if (mOnFinish != null) {
						mOnFinish ();
					}
				}
				break;
			}
		}

		/// <summary>
		/// Hide moves by Displacement.y from the current position and turns the children off at the
		/// end. Show turns them on first and moves by the opposite amount. Either one called
		/// mid-move starts from where the rect is now.
		/// </summary>
		public void Hide (UnityEngine.Events.UnityAction OnFinish) {
			m_disableAtEnd = true;
			mCalcPosition = RectForEffect.anchoredPosition;
			mStartY = mCalcPosition.y;
			mDeltaY = Displacement.y;
			mOnFinish = OnFinish;
			mState = GuiHudState.MOVING;
			mEffectTime = 0f;
			mVisible = false;
		}

		public void Show (UnityEngine.Events.UnityAction OnFinish) {
			SetHUDStatus (true);
			m_disableAtEnd = false;
			mCalcPosition = RectForEffect.anchoredPosition;
			mDeltaY = -Displacement.y;
			mStartY = mCalcPosition.y;
			mOnFinish = OnFinish;
			mState = GuiHudState.MOVING;
			mEffectTime = 0f;
			mVisible = true;
		}

		/// <summary>
		/// Toggling the children instead of this object keeps this component's Update running.
		/// </summary>
		public void SetHUDStatus (bool status) {
			int childCount = transform.childCount;
			for (int i = 0; i < childCount; ++i) {
				transform.GetChild (i).gameObject.SetActive (status);
			}
		}

		/* Event Callbacks */
		void OnCheckpointRespawn (ObjectId respawnerId) {
			// A respawn while the HUD is already hidden does not replay the hide move.
			if (mVisible) {
				Hide(null);
			}
		}
	}
}
