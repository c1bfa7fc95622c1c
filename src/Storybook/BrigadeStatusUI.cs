/*
 * Drives a brigade's health, energy and memory readouts from the Brigade found through the scene
 * reference system by m_brigadeId. OnEnable resolves and caches that Brigade and fills the bars
 * without animation. LateUpdate then calls UpdateValues every frame with animation, rewrites the
 * memory text only when its integer value changes, and times out the missing-energy bar.
 * UpdateValues compares cached maxima and previous values against the brigade's statistics. From
 * that it picks bar variants, icon bounces and blink states, then stores the current values for
 * the next frame's comparison.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

namespace Storybook
{
    public class BrigadeStatusUI : MonoBehaviour
    {
        /// <summary>
        /// When true, a change of maximum health or stamina seen in LateUpdate plays the scroll-bar
        /// upgrade animation and bounces the icon instead of switching the bar variant directly.
        /// </summary>
        [SerializeField]
        private bool m_upgradeWithAnimation;

        [SerializeField]
        private bool m_blinkOnLowValue;
        [SerializeField]
        private bool m_blinkOnNotEnoughEnergy;

        /// <summary>
        /// Seconds the missing-energy bar stays visible after the last frame in which the brigade
        /// reported not enough stamina.
        /// </summary>
        [SerializeField]
        private float m_blinkTime = 1.0f;
        /// <summary>
        /// Absolute health at or below which the health bar blinks; it is compared with
        /// CurrentHealth itself, not with its fraction of MaxHealth.
        /// </summary>
        [SerializeField]
        private float m_healthBlinkValue = 25;
        [SerializeField]
        private float m_energyBlinkValue = 25;

        [SerializeField]
        private ObjectId m_brigadeId;

        [SerializeField]
        private MultiScrollbarUI m_healthScrollBar;
        [SerializeField]
        private MultiScrollbarUI m_energyScrollBar;

        [SerializeField]
        private MultiScrollbarUI m_missingEnergyScrollBar;

        /// <summary>
        /// Thresholds in ascending m_val order; GetIdxByVal maps a maximum value to the list
        /// position of the last threshold it reaches, and that position selects the bar variant.
        /// </summary>
        [SerializeField]
        private List <MaxValToBarIdx> m_healtValuesToBarIdx = new List<MaxValToBarIdx>();
        [SerializeField]
        private List <MaxValToBarIdx> m_energyValuesToBarIdx = new List<MaxValToBarIdx>();

        [SerializeField]
        private GameObject m_LastChanceObject;
        [SerializeField]
        private GameObject m_LastChanceAvailableObject;


        [SerializeField]
        private ScrollBarUpgradeAnimationHandler m_healthScrollBarAnimator;
        [SerializeField]
        private ScrollBarUpgradeAnimationHandler m_energyScrollBarAnimator;

        [SerializeField]
        private Animator m_healthIconAnimator;
        [SerializeField]
        private Animator m_energyIconAnimator;

        [SerializeField]
        private Animator m_memoryValueAnimator;

        [SerializeField]
        private TextMeshProUGUI m_memoryText;

        /// <summary>
        /// One-shot inspector toggles: UpdateValues clears each one after acting on it, so ticking
        /// it triggers a single missing-energy blink or last-chance display.
        /// </summary>
        [SerializeField]
        private bool m_debugForceBlink;
        [SerializeField]
        private bool m_debugLastChance;

        [SerializeField]
        private int m_debugTextVal;

        private Brigade m_brigade;

        /// <summary>
        /// Maxima last applied to the bars; since they start at 0, the first UpdateValues sets a
        /// bar variant for any nonzero maximum.
        /// </summary>
        private float 	m_lastMaxHealth;
        private float 	m_lastMaxEnergy;

        /// <summary>
        /// Values from the previous UpdateValues, used to detect the changes that bounce the icons.
        /// </summary>
        private float 	m_lastHealth;
        private float 	m_lastEnergy;

        /// <summary>
        /// Set while the missing-energy bar is shown; m_currentTime counts seconds since the last
        /// not-enough-stamina frame.
        /// </summary>
        private bool m_blinking;
        private float m_currentTime;

        /// <summary>
        /// Last integer memory value written to m_memoryText; OnEnable sets int.MinValue so the
        /// next LateUpdate always writes the text.
        /// </summary>
        private int 	m_lastMemoryValue;
        /// <summary>
        /// Reused character buffer, so the memory number reaches TextMeshPro through SetCharArray
        /// without building a new string each change.
        /// </summary>
        private BufferedString m_memoryNum = new BufferedString();

        public void StartMemoryChangedAnimation()
        {
            m_memoryValueAnimator.SetTrigger("Update");
        }

        void OnEnable()
        {
            // Hidden before the lookups, so a missing-energy bar left from an earlier enable is
            // gone even if the brigade lookup below fails.
            if (m_missingEnergyScrollBar != null)
            {
                m_missingEnergyScrollBar.HideBar();
            }

            // On each failed lookup the method logs and returns, leaving m_brigade as it was (null
            // on the first enable); UpdateValues and the memory refresh do nothing while it is
            // null.
            if (SceneReferenceSystem.Instance == null)
            {
                Debug.LogError("Unable to get reference to SceneReferenceSystem");
                return;
            }

            GameObject brigadeObject = SceneReferenceSystem.Instance.Get(m_brigadeId);

            if (brigadeObject == null)
            {

                Debug.LogError("Unable to get reference to Brigade");
                return;
            }

            Brigade brigade = brigadeObject.GetComponent<Brigade>();

            if (brigade == null)
            {

                Debug.LogError("Unable to get Brigade component");
                return;
            }

            m_brigade = brigade;

            if (m_LastChanceObject != null)
            {
                m_LastChanceObject.SetActive(false);
            }

            m_lastEnergy = m_brigade.brigadeStatistics.CurrentStamina;
            m_lastHealth = m_brigade.brigadeStatistics.CurrentHealth;

            // No animation here, so on enable the bars jump straight to the brigade's current
            // maxima and values.
            UpdateValues(false, false);

            m_lastMemoryValue = int.MinValue;


            if (m_LastChanceAvailableObject != null)
            {
                m_LastChanceAvailableObject.SetActive(m_brigade.IsLastChanceAvailable());
            }
        }

        void LateUpdate()
        {
            // The upgrade animation is used only if m_upgradeWithAnimation is set, while icon
            // bounces for current-value changes always apply here.
            UpdateValues(true, m_upgradeWithAnimation);

            if (m_brigade != null)
            {
                // Compares the truncated integer, so fractional memory changes that keep the same
                // integer do not rewrite the text.
                if (m_memoryText != null && m_lastMemoryValue != (int)m_brigade.brigadeStatistics.CurrentMemory)
                {
                    m_memoryNum.ClearBuffer();
                    m_memoryNum.AppendInt((int)m_brigade.brigadeStatistics.CurrentMemory);
                    m_memoryText.SetCharArray(m_memoryNum.StringBuffer, 0, m_memoryNum.Length);
                    m_lastMemoryValue = (int)m_brigade.brigadeStatistics.CurrentMemory;
                }
            }

            if (m_blinking)
            {
                // UpdateValues above resets m_currentTime on every not-enough-stamina frame, so
                // the bar hides m_blinkTime seconds after the condition last held.
                m_currentTime += Time.deltaTime;

                if (m_currentTime >= m_blinkTime)
                {
                    m_blinking = false;
                    if (m_missingEnergyScrollBar != null)
                    {
                        m_missingEnergyScrollBar.HideBar();
                    }
                }
            }

            // Refreshed every frame so the indicator follows last-chance availability as it
            // changes.
            if (m_LastChanceAvailableObject != null)
            {
                m_LastChanceAvailableObject.SetActive(m_brigade.IsLastChanceAvailable());
            }
        }

        
        /// <summary>
        /// withAnimation allows icon bounces for current-value changes; withUpgradeAnimation
        /// chooses between the upgrade animators and a direct bar switch when a maximum changes.
        /// </summary>
        private void UpdateValues(bool withAnimation, bool withUpgradeAnimation)
        {

            if (m_brigade != null)
            {

                // Only a change of maximum re-selects the bar variant, so the threshold lookup
                // runs once per change rather than every frame.
                if (m_lastMaxHealth != m_brigade.brigadeStatistics.MaxHealth)
                {
                    m_lastMaxHealth = m_brigade.brigadeStatistics.MaxHealth;

                    if (withUpgradeAnimation)
                    {
                        m_healthScrollBarAnimator.StartUpgradeAnimation(GetIdxByHealtVal(m_lastMaxHealth));
                        if (m_healthIconAnimator != null)
                        {
                            m_healthIconAnimator.SetTrigger("Bounce");
                        }
                    }
                    else
                    {
                        m_healthScrollBar.SetActiveBar(GetIdxByHealtVal(m_lastMaxHealth));
                    }
                }

                if (m_lastMaxEnergy != m_brigade.brigadeStatistics.MaxStamina)
                {
                    m_lastMaxEnergy = m_brigade.brigadeStatistics.MaxStamina;

                    if (withUpgradeAnimation)
                    {
                        // In this animated path only the energy upgrade animator gets the new
                        // variant; m_missingEnergyScrollBar is switched only in the direct path
                        // below.
                        m_energyScrollBarAnimator.StartUpgradeAnimation(GetIdxByEnergyVal(m_lastMaxEnergy));
						if(m_energyIconAnimator)
							m_energyIconAnimator.SetTrigger("Bounce");
                    }
                    else
                    {
                        m_energyScrollBar.SetActiveBar(GetIdxByEnergyVal(m_lastMaxEnergy));

                        if (m_missingEnergyScrollBar != null)
                        {
                            m_missingEnergyScrollBar.SetActiveBar(GetIdxByEnergyVal(m_lastMaxEnergy));
                        }
                    }
                }

                if (m_blinkOnNotEnoughEnergy)
                {
                    // Checked every frame, so a stamina shortage lasting several frames keeps
                    // restarting the blink timer.
                    if (m_debugForceBlink || m_brigade.NotEnoughStamina)
                    {
                        m_debugForceBlink = false;
                        m_blinking = true;
                        m_currentTime = 0;

                        if (m_missingEnergyScrollBar != null)
                        {
                            // Shows the cost of the last skill as a fraction of maximum stamina;
                            // for example, a cost of 30 with MaxStamina 120 sets the bar to 0.25.
                            m_missingEnergyScrollBar.SetValue(m_brigade.LastSkillStaminaRequired / m_brigade.brigadeStatistics.MaxStamina);
                            m_missingEnergyScrollBar.ShowBar();
                        }
                    }
                }

                // This only switches the last-chance object on; within this class only OnEnable
                // switches it off again.
                if (m_brigade.LastChanceActive || m_debugLastChance)
                {
                    m_debugLastChance = false;
                    if (m_LastChanceObject != null)
                    {
                        m_LastChanceObject.SetActive(true);
                    }
                }

                // Health bounces on any change, while energy bounces only on a decrease, so
                // regenerating stamina does not bounce its icon.
                if (withAnimation && m_healthIconAnimator != null && m_lastHealth != m_brigade.brigadeStatistics.CurrentHealth)
                {
                    m_healthIconAnimator.SetTrigger("Bounce");
                }

                if (withAnimation && m_energyIconAnimator != null && m_lastEnergy > m_brigade.brigadeStatistics.CurrentStamina)
                {
					m_energyIconAnimator.SetTrigger("Bounce");
                }

                // The bars take fractions; for example, CurrentHealth 40 of MaxHealth 160 gives
                // 0.25.
                m_healthScrollBar.SetValue(m_brigade.brigadeStatistics.CurrentHealth / m_brigade.brigadeStatistics.MaxHealth);
                m_energyScrollBar.SetValue(m_brigade.brigadeStatistics.CurrentStamina / m_brigade.brigadeStatistics.MaxStamina);

                // A frozen bar never blinks, and the else branch turns blinking off each frame, so
                // it stops as soon as the value rises above the threshold.
                if (m_blinkOnLowValue && !m_healthScrollBar.IsFreezed && m_brigade.brigadeStatistics.CurrentHealth <= m_healthBlinkValue)
                {
                    m_healthScrollBar.Blink(true);
                }
                else
                {
                    m_healthScrollBar.Blink(false);
                }

                if (m_blinkOnLowValue && !m_energyScrollBar.IsFreezed && m_brigade.brigadeStatistics.CurrentStamina <= m_energyBlinkValue)
                {
                    m_energyScrollBar.Blink(true);
                }
                else
                {
                    m_energyScrollBar.Blink(false);
                }

                // Stored last, so the next call's bounce checks compare against this frame's
                // values.
                m_lastEnergy = m_brigade.brigadeStatistics.CurrentStamina;
                m_lastHealth = m_brigade.brigadeStatistics.CurrentHealth;
            }

            

        }

        private int GetIdxByHealtVal(float val)
        {
            return GetIdxByVal(val, m_healtValuesToBarIdx);

         
        }

        private int GetIdxByEnergyVal(float val)
        {
            return GetIdxByVal(val, m_energyValuesToBarIdx);
        }

        /// <summary>
        /// Returns the list position of the last entry whose m_val is at most val, stopping at the
        /// first larger entry, so the list must be ascending. With m_val 100, 150, 200 and val 160
        /// it returns 1. With val 50, or with an empty list, it returns 0, the first variant.
        /// </summary>
        private int GetIdxByVal(float val, List<MaxValToBarIdx> valToIdxList)
        {
            int curIdx = 0;

            for (int i = 0; i < valToIdxList.Count; ++i)
            {
                if (val >= valToIdxList[i].m_val)
                {
                    curIdx = i;
                }
                else
                {
                    break;
                }
            }

            return curIdx;
        }


        /// <summary>
        /// One inspector-edited threshold row for the value-to-bar mappings.
        /// </summary>
        [System.Serializable]
        private class MaxValToBarIdx
        {
            public float m_val;
            public int idx;
        }
    }

}
