/*
 * Drives an Animator float from a linked skill game. While the skill game is enabled, the value
 * eases toward the fill percentage, remapped so the start level maps to 0 and full maps to 1.
 * While the skill game is disabled, the value falls at a fixed rate, and once the game is won it
 * is pinned to 1.
 */
using UnityEngine;

namespace Storybook
{
    public class TimeBendingObj : MonoBehaviour
    {
        [Header("SkillGameObj")]
        [Tooltip("SkillGameObj linked to this object")]
        public SkillGameObj linkedSkillGameObj;
        [Tooltip("Percentage per seconds that will be removed from time bending factor when the SkillGameObj is disabled")]
        public float depletionPercentageSpeed;

        [Header("Graphics")]
        [Tooltip("Reference to the time bending object graphics")]
        public Animator timeBendingObjAnimator;
        [Tooltip("Name of the time bending parameter inside the animator")]
        public ObjectId timeBendingPercentageParam;

        [Tooltip("Smoothing factor used to update the time bending parameter in function of the SkillGameObj fill percentage")]
        public float smoothingFactor = 0.15f;

        private bool m_skillGameEnabled;
        private float m_timeBendingPercentage;

        private float m_fillPercentageMin;
        private float m_deltaFill;

        void Start()
        {
            linkedSkillGameObj.SubscribeToSkillGameEvent(OnSkillGameObjEnabled, OnSkillGameObjDisabled);

            // With a start level at 20% of full, the minimum is 0.2 and the range is 0.8.
            m_fillPercentageMin = linkedSkillGameObj.startLevel / linkedSkillGameObj.fullLevel;
            m_deltaFill = 1f - m_fillPercentageMin;
        }

        private void Update()
        {
            if (linkedSkillGameObj.IsGameWon())
            {
                m_timeBendingPercentage = 1f;
                timeBendingObjAnimator.SetFloat(timeBendingPercentageParam, m_timeBendingPercentage);
                return;
            }

            if (m_skillGameEnabled)
            {
                // Each frame closes smoothingFactor of the gap, 15% by default: moving from 0
                // toward 0.5, the value goes to 0.075, then about 0.139.
                m_timeBendingPercentage = Mathf.Lerp(m_timeBendingPercentage, MapToTimeBendingPercentage(linkedSkillGameObj.GetFillPercentage()), smoothingFactor);
                timeBendingObjAnimator.SetFloat(timeBendingPercentageParam, m_timeBendingPercentage);
            }
            else
            {
                // Falls by depletionPercentageSpeed per second; at 0.5 per second, a value of 1
                // reaches 0 after 2 seconds.
                m_timeBendingPercentage -= depletionPercentageSpeed * Time.deltaTime;
                timeBendingObjAnimator.SetFloat(timeBendingPercentageParam, m_timeBendingPercentage);
            }
        }

        private float MapToTimeBendingPercentage(float fillPercentage)
        {
            // With a minimum of 0.2, a fill of 0.6 maps to 0.4 / 0.8 = 0.5, and any fill at or
            // below 0.2 maps to 0.
            return Mathf.Max(fillPercentage - m_fillPercentageMin, 0f) / m_deltaFill;
        }

        private void OnSkillGameObjEnabled()
        {
            m_skillGameEnabled = true;
        }

        private void OnSkillGameObjDisabled()
        {
            m_skillGameEnabled = false;
        }
    }
}
