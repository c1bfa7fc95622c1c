using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Takes the healing that a HealerBehaviour gives to a character and shows it through the
    /// IsHealing flags that the animation inputs turn into the heal effect. This base heals the
    /// character's brigade (the brigade's component is shared by all its members); without a
    /// brigade it only flags the character.
    /// </summary>
    public class BaseHealingComponent : MonoBehaviour
    {
        private Character m_healedCharacter;
        private float m_lastHealingTime;
        private bool m_isHealing;

        /// <summary>
        /// Heals character by amount. Called by a healer each fixed step the character stands in
        /// its area; only the first call of a step counts, so members of one brigade standing
        /// together heal it once. Healing shows only while the health is below its maximum.
        /// </summary>
        public void ReceiveHealing(Character character, float amount)
        {
            if (m_isHealing && m_lastHealingTime == Time.fixedTime)
            {
                return;
            }

            if (!Heal(character, amount))
            {
                return;
            }

            m_lastHealingTime = Time.fixedTime;
            if (!m_isHealing)
            {
                m_isHealing = true;
                m_healedCharacter = character;
                ShowHealing(character, true);
            }
        }

        /// <summary>
        /// Stops any healing in progress, e.g. when the character is reset or respawned.
        /// </summary>
        public void ResetComponent()
        {
            StopHealing();
        }

        /// <summary>
        /// Adds amount to the health; false when there is nothing to heal.
        /// </summary>
        protected virtual bool Heal(Character character, float amount)
        {
            Brigade brigade = character.BelongingBrigade;
            if (brigade == null || brigade.brigadeStatistics == null)
            {
                return false;
            }

            BrigadeStats stats = brigade.brigadeStatistics;
            if (stats.CurrentHealth >= stats.MaxHealth)
            {
                return false;
            }

            brigade.Heal(amount);
            return true;
        }

        protected virtual void ShowHealing(Character character, bool healing)
        {
            Brigade brigade = character.BelongingBrigade;
            if (brigade != null)
            {
                brigade.IsHealing = healing;
            }
            else
            {
                character.IsHealing = healing;
            }
        }

        /// <summary>
        /// Healing ends in the first frame after a fixed step in which no healer reached it.
        /// </summary>
        void LateUpdate()
        {
            if (m_isHealing && m_lastHealingTime < Time.fixedTime)
            {
                StopHealing();
            }
        }

        void OnDisable()
        {
            StopHealing();
        }

        private void StopHealing()
        {
            if (m_isHealing)
            {
                m_isHealing = false;
                if (m_healedCharacter != null)
                {
                    ShowHealing(m_healedCharacter, false);
                }
                m_healedCharacter = null;
            }
        }
    }
}
