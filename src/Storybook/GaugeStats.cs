/*
 * Feeds a BarGauge one of the brigade's statistics every frame. Start finds the brigade object
 * through the scene reference system, and Update divides the chosen current value by its maximum
 * and passes that ratio to the gauge.
 */
using UnityEngine;

namespace Storybook {
	public class GaugeStats : MonoBehaviour {
		[System.Serializable]
		public enum GaugeStatsMode {
			HEALTH,
			STAMINA,
			POWER
		}
		public BarGauge barGauge;
		public GaugeStatsMode gaugeMode;
		public string BrigadeReferenceString = "Brigade";
		private Brigade m_brigade;

		// Start is called before the first frame update
		void Start () {
			// Retrieve brigade from reference system
			GameObject brigade = SceneReferenceSystem.Instance.Get (new ObjectId (BrigadeReferenceString, ObjectId.Usage.Animator));

			// Turning the component off stops Update from running, so it never reads a missing
			// brigade.
			if (brigade == null) {
				Debug.LogError ("Cannot fetch brigade reference!");
				enabled = false;
				return;
			}

			// Get Brigade component
			m_brigade = brigade.GetComponent<Brigade> ();

			if (m_brigade == null) {
				Debug.LogError ("brigade reference is null!");
				enabled = false;
				return;
			}
		}

		// Update is called once per frame
		void Update () {
			float fillPercentage = 0f;

			// The mode decides which current and maximum pair forms the ratio, and the default
			// branch leaves the gauge empty.
			switch (gaugeMode) {
				case GaugeStatsMode.HEALTH:
					fillPercentage = m_brigade.brigadeStatistics.CurrentHealth / m_brigade.brigadeStatistics.MaxHealth;
					break;
				case GaugeStatsMode.POWER:
					fillPercentage = m_brigade.brigadeStatistics.CurrentPower / m_brigade.brigadeStatistics.MaxPower;
					break;
				case GaugeStatsMode.STAMINA:
					fillPercentage = m_brigade.brigadeStatistics.CurrentStamina / m_brigade.brigadeStatistics.MaxStamina;
					break;
				default:
					fillPercentage = 0f;
					break;
			}

			// Update the percentage
			barGauge.CurrentFillPercentage = fillPercentage;
		}
	}
}
