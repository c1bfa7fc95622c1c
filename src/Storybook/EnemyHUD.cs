/*
 * Shows a pooled health bar above an enemy for a while after it takes damage. The bar's fill is
 * read each frame from a named float in the enemy's damage FSM, divided by the initial health read
 * at Start. A damaging hit fetches the bar if none is shown and restarts the display timer. The
 * bar hides when the timer runs out or health reaches zero.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = UnityEngine.TooltipAttribute;

namespace Storybook
{
    /// <summary>
    /// Gauge visualization for Enemies
    /// </summary>
    public class EnemyHUD : MonoBehaviour
    {
        [Header("Enemy configuration")]
        public GameObject enemy;
        public PlayMakerFSM damageFSM;
        public string initialHealthVariable;
        public string currentHealthVariable;
        [Tooltip("If specified, use this transform as HUD position instead of the enemy position")]
        public Transform transformOffset;
        public float showTime;

        [Header("Gauge configuration")]
        public ObjectId gaugeId = new ObjectId("Gauge object Id", ObjectId.Usage.Animator);
        public Vector3 positionOffset = Vector3.zero;
        public Vector3 scale = Vector3.one;

        private SpawnerSystem m_spawnerSystem;
        private GameObject m_gauge;
        private BarGauge m_gaugeEnemyHealth;
        private Vector3 m_offset;
        /// <summary>
        /// Source of the received attack info that decides when the bar appears, found anywhere in
        /// the enemy's hierarchy.
        /// </summary>
        private IHittable m_hittable;
        private float m_initialHealth;
        private float m_showTime;
        private float m_healthPercentage;
        /// <summary>
        /// Starts at 0, so the first frame with positive health counts as a rise and restarts the
        /// timer.
        /// </summary>
        private float m_previousHealth;

        /// <summary>
        /// Use this for initialization
        /// </summary>
        private void Start()
        {
            m_spawnerSystem = SpawnerSystem.Instance;
            m_hittable = enemy.GetComponentInChildren<IHittable>();
            if(m_hittable == null)
            {
                Debug.LogError("Can't find an IHittable component inside the enemy hierarchy.");
            }
            // Read once. Example: an initial health of 120 and a current health of 30 give a fill
            // of 0.25.
            m_initialHealth = damageFSM.FsmVariables.GetFsmFloat(initialHealthVariable).Value;
        }

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        private void LateUpdate()
        {
            AttackInfo attackInfo = m_hittable.ReceivedAttackInfo;
            if (attackInfo.IsValid && attackInfo.Damage > 0)
            {
                // One bar is fetched from the spawner pool per showing. Later hits only restart
                // the timer.
                if (m_gauge == null)
                {
                    m_gauge = m_spawnerSystem.GetSpawnableObject(gaugeId);
                    m_gauge.transform.localScale = scale;
                    m_gaugeEnemyHealth = m_gauge.GetComponent<BarGauge>();
                    m_gauge.SetActive(true);
                }
                m_showTime = showTime;
            }

            if (m_gauge != null)
            {
                // positionOffset is added to transformOffset when one is set, otherwise to the
                // enemy's position, and the bar follows it every frame.
                m_offset = positionOffset + enemy.transform.position;
                if (transformOffset != null)
                {
                    m_offset = positionOffset + transformOffset.position;
                }

                m_gauge.transform.position = m_offset;

                float currentHealth = damageFSM.FsmVariables.GetFsmFloat(currentHealthVariable).Value;
                m_healthPercentage = currentHealth / m_initialHealth;
                m_gaugeEnemyHealth.CurrentFillPercentage = m_healthPercentage;

                // Only a rise in health, such as healing, restarts the timer. Unchanged or falling
                // health lets it count down.
                bool healthWasUpdated = currentHealth > m_previousHealth;

                if (healthWasUpdated)
                {
                    m_showTime = showTime;
                }
                else
                {
                    m_showTime -= Time.deltaTime;
                    if (m_showTime <= 0 || m_healthPercentage <= 0)
                    {
                        // Hiding deactivates the pooled bar and drops the reference, so the next
                        // damaging hit fetches a fresh one.
                        m_gauge.SetActive(false);
                        m_gauge = null;
                    }
                }
                m_previousHealth = currentHealth;
            }
        }

        /// <summary>
        /// Hides a bar that is still showing when this HUD is disabled, so it is not left behind in
        /// the scene.
        /// </summary>
        private void OnDisable()
        {
            if(m_gauge != null)
            {
                m_gauge.SetActive(false);
                m_gauge = null;
            }
        }
    }
}
