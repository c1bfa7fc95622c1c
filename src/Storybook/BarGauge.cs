using Spine;
using Spine.Unity;
using UnityEngine;

namespace Storybook {
	/// <summary>
	/// Drives a Spine animation as a fill bar by posing the skeleton at a time proportional to the
	/// fill value.
	/// </summary>
	public class BarGauge : MonoBehaviour {
		// Reference to target gauge
		public SkeletonRenderer targetGauge;

		// Name of animation in Spine
		public string animationName;

		// Spine skeleton and animation
		private Skeleton m_skeleton;
		private Spine.Animation m_fillAnimation;

		// Fill value from 0 to 1
		private float m_currentFillPercentage;
		private float m_previousFillPercentage;

		// Duration of animation
		private float m_animDuration;

		public float CurrentFillPercentage {
			set { m_currentFillPercentage = value; }
		}

		// Start is called before the first frame update
		void Start () {
			// Initialize skeleton and animation obj from targetGauge
			m_skeleton = targetGauge.skeleton;
			m_fillAnimation = m_skeleton.Data.FindAnimation (animationName);

			if (m_fillAnimation == null) {
				Debug.LogError ($"Animation {animationName} not found in {targetGauge.gameObject.name}");
			} else {
				// When the animation is missing nothing is ever applied, because OnEnable checks
				// for it and Update only calls through SetGaugeFillPercentage.
				m_animDuration = m_fillAnimation.Duration;
				SetGaugeFillPercentage (0f);
			}
		}

		/// <summary>
		/// Skipped before Start has found the animation; afterwards it reapplies the last value so
		/// the bar is correct when re-enabled.
		/// </summary>
		void OnEnable () {
			if (m_fillAnimation != null) {
				// Set fill percentage on start
				SetGaugeFillPercentage (m_currentFillPercentage);
			}
		}

		// Update is called once per frame
		void Update () {

			// Fill percentage changed
			if (!Mathf.Approximately (m_currentFillPercentage, m_previousFillPercentage)) {
				SetGaugeFillPercentage (m_currentFillPercentage);
			}
		}

		// Set fill percentage
		void SetGaugeFillPercentage (float percentage) {
			// Recording the value here stops Update from reapplying the same fill every frame.
			m_previousFillPercentage = percentage;

			// Morph to keyframe at time of percentage
			m_fillAnimation.Apply (m_skeleton, 0, m_animDuration * m_previousFillPercentage,
				false, null, false, false);

			// in case Spine is too tired...
			m_skeleton.Update (Time.deltaTime);
			m_skeleton.UpdateWorldTransform ();
		}
	}
}
