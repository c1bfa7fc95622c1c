using UnityEngine;

namespace Storybook {

    /// <summary>
    /// Starts the brigade-wide berserk mode when input arrives and the special can be used.
    /// </summary>
    [System.Serializable]
    public class BersekerActivationLogic {

        /// <summary>
        /// Also added to the formation's specials.
        /// </summary>
        [Tooltip("Id of the berseker special")]
        public ObjectId bersekerSpecialId;

        /// <summary>
        /// Passed to Brigade.SetBerseker together with the warning time.
        /// </summary>
        [Tooltip("Duration of the berseker mode after activation")]
        public float bersekerDuration;

        /// <summary>
        /// Passed through with no check against bersekerDuration.
        /// </summary>
        [Tooltip("Duration of the berseker end warning effect (must be smaller than bersekerDuration)")]
        public float bersekerEndWarning;

        /// <summary>
        /// Taken from the formation manager during setup.
        /// </summary>
        [System.NonSerialized]
        private Brigade m_brigade;

        /// <summary>
        /// Stays null when no SpecialManager exists, and Update then ignores the input.
        /// </summary>
        [System.NonSerialized]
        private ISpecial m_bersekerSpecial;

        /// <summary>
        /// Used to find the slot whose module gets the berserk start flag.
        /// </summary>
        [System.NonSerialized]
        private ObjectId m_bersekerCharaId;

        /// <summary>
        /// Cached for the slot search.
        /// </summary>
        [System.NonSerialized]
        private IFormation m_formation;

        /// <summary>
        /// The publisher is given 1 at construction.
        /// </summary>
        EventPublisher m_bersekerEvent = new EventPublisher(1);

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void SubscribeToBersekerEvent(ListenerMethod stateEventDelegate) {

            // Do not allow multiple add of the same listener method
            if (m_bersekerEvent.ContainsListenerMethod(stateEventDelegate)) {
                // Skipped so a duplicate subscription does not fire the event twice.
                return;
            }

            // Added only when not already present.
            m_bersekerEvent.AddListenerMethod(stateEventDelegate);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void UnsubscribeFromBersekerEvent(ListenerMethod stateEventDelegate) {

            // Listener removal.
            m_bersekerEvent.RemoveListenerMethod(stateEventDelegate);
        }


        //---------------------------------------------------------------------
        // Init logic
        //---------------------------------------------------------------------
        public void SetupBersekerLogic(IFormation formation) {

            // Must be set before the brigade lookup.
            m_formation = formation;
            // Throws if the manager or brigade is null.
            m_brigade = m_formation.GetFormationManager().brigade;

            // Add the berseker special to the list of formation specials
            m_formation.AddSpecial(bersekerSpecialId);
            // Checked for null, unlike the special returned by it.
            SpecialManager specialManager = Brigade.SpecialManager;
            // Skipped when there is no manager.
            if (specialManager != null) {

                // Load the berseker special from the special manager
                m_bersekerSpecial = specialManager.GetSpecialById(bersekerSpecialId);

                // Load the berseker character id from the berseker special
                m_bersekerCharaId = m_bersekerSpecial.GetAssociatedCharaId();
            }
        }

        //---------------------------------------------------------------------
        // Update logic
        //---------------------------------------------------------------------
        public void Update(bool bersekerActivation) {
            // If the brigade is not in berseker mode
            if (!m_brigade.IsBerseker) {

                // Check if we activate the berseker ability
                if (bersekerActivation && m_bersekerSpecial != null && m_bersekerSpecial.TryUse()) {

                    // Called only after TryUse succeeds and while not already in berserk mode, so
                    // the timer never restarts mid-mode.
                    m_brigade.SetBerseker(bersekerDuration, bersekerEndWarning);

                    // Flags the character and fires the event after the timer is set.
                    SetStartBerseker();
                }
            }
        }

        //---------------------------------------------------------------------
        // Reset logic
        //---------------------------------------------------------------------
        public void ResetLogic() {}

        //---------------------------------------------------------------------
        // End logic
        //---------------------------------------------------------------------
        public void EndLogic() {}

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        private void SetStartBerseker() {

            //Find chara bersker slot and set him statebersker = true
            for (int i = 0; i < m_formation.GetCharacterCount(); i++) {
                // Compared against the special's associated chara id.
                Character currentChara = m_formation.GetCharacterInSlot(i);
                // Only the first match is flagged.
                if (currentChara.characterId == m_bersekerCharaId) {

                    // The module at the same slot index as the character.
                    CharaFormationModule messiFormationModule = m_formation.GetCharaFormationModuleInSlot(i);
                    // Sets the start flag on that module.
                    messiFormationModule.IsStartBerseker = true;
                    // Stops at the first match.
                    break;
                }
            }

            // Fires even if no character in the formation matched.
            m_bersekerEvent.FireEvent();

        }

    }
}
