/*
 * Shows a skill game's progress as a fill gauge on this object plus an optional timer gauge,
 * refreshing both from SkillGameObj every frame while active, and drives the press icon's
 * lifecycle along with it.
 */
using UnityEngine;

namespace Storybook
{
    [RequireComponent(typeof(BarGauge))]
    public class SkillGameHUD : MonoBehaviour
    {
        public SkillGameObj skillGameObject;

        public InteractionIcon pressIcon;

        [Tooltip("Optional time gauge added: set only if the SkillGameObj specify a game duration")]
        public BarGauge timerBarGauge;

        private BarGauge m_barGauge;


        public void Show()
        {
            // Gauges are set before activation so the first visible frame already shows current
            // values.
            UpdateBarGauge(m_barGauge, skillGameObject.GetFillPercentage());
            UpdateBarGauge(timerBarGauge, skillGameObject.GetRemainingTimePercentage());

            gameObject.SetActive(true);

            pressIcon.ShowInteractionIcon();
        }

        public void Hide()
        {
            gameObject.SetActive(false);

            pressIcon.Hide();
        }

        // Use this for initialization
        private void Start()
        {
            // Guaranteed by RequireComponent; if Show runs before Start, the main gauge is skipped
            // for that call.
            m_barGauge = GetComponent<BarGauge>();

            pressIcon.Init();
        }

        // Update is called once per frame
        private void Update()
        {
            UpdateBarGauge(m_barGauge, skillGameObject.GetFillPercentage());

            UpdateBarGauge(timerBarGauge, skillGameObject.GetRemainingTimePercentage());
        }

        private void OnDisable()
        {
            pressIcon.OnDisable();
        }

        private void UpdateBarGauge(BarGauge barGauge, float fillPercentage)
        {
            // The null check lets timerBarGauge stay unset when the game has no duration.
            if (barGauge != null)
            {
                barGauge.CurrentFillPercentage = fillPercentage;
            }
        }

        private void OnDestroy()
        {
            pressIcon.Shutdown();
        }
    }
}
