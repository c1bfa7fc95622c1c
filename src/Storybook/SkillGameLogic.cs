/*
 * Runs one round of a skill game inside the pyramid formation and reports its start and end to
 * subscribers. ResetLogic starts the game on the formation trigger, rearms the flags and listens
 * for brigade damage. Update then fires ACTIVATION once and forwards interaction. On a win or a
 * failure it writes the result to the pyramid module, fires DEACTIVATION and starts the exit
 * countdown, after which it asks the formation to reset. Unparried damage forces a reset at once.
 * EndLogic removes the damage listener, ends the game and clears both result flags.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook {

    [System.Serializable]
    public class SkillGameLogic {

        public enum SkillGameState {
            ACTIVATION,
            DEACTIVATION
        }

        [Tooltip ("Time, in seconds, to wait after the game is terminated to activate the fallbackFormation")]
        public float exitTime = 1.5f;

        [System.NonSerialized] private PyramidFormation m_pyramidFormation;
        [System.NonSerialized] private PyramidModule m_pyramidModule;
        [System.NonSerialized] private Brigade m_brigade;

        /// <summary>
        /// Starts as true, so ACTIVATION also fires on the first Update after construction, not
        /// only after ResetLogic.
        /// </summary>
        private bool m_prepareToStart = true;
        private bool m_prepareToExit;
        private float m_exitTimer;

        private EventPublisher<ObjectId, SkillGameState> m_skillGameEvent = new EventPublisher<ObjectId, SkillGameState> (10);

        /// <summary>
        /// A listener that is already present is not added again, so subscribing twice does not
        /// make it fire twice per event.
        /// </summary>
        public void SubscribeToSkillGameEvent (ListenerMethod<ObjectId, SkillGameState> skillGameEvent) {
            if (m_skillGameEvent.ContainsListenerMethod (skillGameEvent))
                return;

            m_skillGameEvent.AddListenerMethod (skillGameEvent);
        }

        public void UnsubscribeFromSkillGameEvent (ListenerMethod<ObjectId, SkillGameState> skillGameEvent) {
            m_skillGameEvent.RemoveListenerMethod (skillGameEvent);
        }

        public void SetupSkillGameLogic (IFormation pyramidFormation) {
            m_pyramidFormation = pyramidFormation as PyramidFormation;
            m_pyramidModule = pyramidFormation.GetFormationModule () as PyramidModule;
            FormationManager formationManager = pyramidFormation.GetFormationManager ();
            // ResetLogic and EndLogic dereference m_brigade, so they rely on a formation manager
            // being found here.
            if (formationManager) {
                m_brigade = formationManager.brigade;
            }
        }

        public void Update (bool interaction) {
            // While the exit countdown runs, interaction and game checks stop. With exitTime 1.5
            // the reset comes after 1.5 s of summed frame time, and ForceReset is then called on
            // every later Update until ResetLogic clears m_prepareToExit.
            if (m_prepareToExit) {
                m_exitTimer -= Time.deltaTime;
                if (m_exitTimer <= 0.0f) {
                    m_pyramidFormation.ForceReset ();
                }
            } else {

                if (m_prepareToStart) {
                    m_skillGameEvent.FireEvent (m_pyramidFormation.GetSpecial ().GetId (), SkillGameState.ACTIVATION);
                    m_prepareToStart = false;
                }
                SkillGameObj skillGameObj = m_pyramidModule.GetSkillGameObj ();

                if (interaction) {
                    skillGameObj.SkillGameInteraction ();
                }

                bool gameWon = skillGameObj.IsGameWon ();
                bool gameFailed = skillGameObj.IsGameFailed ();

                // If both checks report true, the win takes precedence: succeed is set and failed
                // is cleared.
                if (gameWon || gameFailed) {
                    m_pyramidModule.SetGameSucceed (gameWon);
                    m_pyramidModule.SetGameFailed (!gameWon);

                    m_skillGameEvent.FireEvent (m_pyramidFormation.GetSpecial ().GetId (), SkillGameState.DEACTIVATION);

                    m_prepareToExit = true;
                    m_exitTimer = exitTime;
                }
            }
        }

        public void ResetLogic () {

            m_pyramidModule.GetSkillGameObj ().StartGame (m_pyramidModule.PyramidFormation.GetFormationTrigger ());
            // m_prepareToExit is cleared here, so this timer value is never read; it is
            // overwritten with exitTime when the next game ends.
            m_exitTimer = -1.0f;
            m_prepareToStart = true;
            m_prepareToExit = false;
            // This is paired with RemoveListener in EndLogic, so damage forces a reset only
            // between the two calls.
            m_brigade.brigadeDamageEvent.damageEvent.AddListener (OnPyramidAttacked);
        }

        public void EndLogic () {
            m_brigade.brigadeDamageEvent.damageEvent.RemoveListener (OnPyramidAttacked);

            SkillGameObj skillGameObj = m_pyramidModule.GetSkillGameObj ();
            skillGameObj.EndSkillGame ();

            m_pyramidModule.SetGameSucceed (false);
            m_pyramidModule.SetGameFailed (false);
        }

        private void OnPyramidAttacked (EventParameters parameters) {
            bool isParried = parameters.GetBoolParameter (DamageEvent.PARRIED);
            // A parried hit leaves the game running; any other hit ends it through a forced reset.
            if (!isParried) {
                m_pyramidFormation.ForceReset ();

            }
        }

    }

}
