/*
 * Runs a hold-to-fill minigame. While the player is inside the linked interaction area and holds
 * the interaction input, a level rises, and a curve keyed by fill percentage drains it each frame.
 * The area's enter/exit callback turns this component's Update on and off. Reaching fullLevel
 * fires the completion event and stops updates, and the percentage is mirrored to an optional
 * animator float. Updates are skipped while the game is paused.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    public class FillOnInteractionGame : MonoBehaviour
    {
        [Header("General")]
        [Tooltip("Reference to the activation trigger")]
        public EnteringAreaBehaviour enteringAreaBehaviour;

        [Tooltip("Event to fire when the game will be completed")]
        public UnityEvent onGameCompletedEvent;

        [Tooltip("Curve of the depletion unit per second in fuction of the fill percentage")]
        public AnimationCurve depletionUnitPerSec;

        [Header("Animation")]
        [Tooltip("Optional animator to update with the fill level")]
        public Animator targetAnimator;

        [Tooltip("Parameter used to update the fill level in the animator")]
        public ObjectId fillParameter;

        private bool m_insideActivationArea;
        private bool m_gameCompleted;

        private float m_level;

        [Header("Game logic parameters")]
        [Tooltip("Max level of unit")]
        public float fullLevel = 100.0f;

        [Tooltip("Number of unit that an interaction will add")]
        public float unitFillPerInteraction = 5.0f;

        public void Start()
        {
            enteringAreaBehaviour.RegisterOnEnterChange(OnEnteringBehaviourChange);
        }

        /// <summary>
        /// Exponential moving average of frame time; -1 marks that no frame has been seen yet.
        /// </summary>
        private float m_filteredFrameRate = -1.0f;

        public void Update()
        {

            if (m_pausableObject.IsPaused)
                return;

            if (m_filteredFrameRate < 0.0f)
            {
                m_filteredFrameRate = Time.deltaTime;
            }
            else
            {
                // Each frame blends in 10% of the new delta: an average of 0.02 followed by a 0.03
                // s frame gives 0.021.
                m_filteredFrameRate = 0.9f * m_filteredFrameRate + 0.1f * Time.deltaTime;
            }

            if (m_insideActivationArea && Brigade.BrigadeInputManager.Interaction)
            {
                // Dividing by the averaged frame time makes the gain about unitFillPerInteraction
                // per frame at a steady rate: 5 / 0.02 * 0.02 = 5.
                m_level += unitFillPerInteraction / m_filteredFrameRate * Time.deltaTime;
            }

            // Drain runs only strictly between empty and full, so the level can step below zero
            // and then stays there; GetFillPercentage clamps it to 0.
            if (m_level > 0.0f && m_level < fullLevel)
            {
                float filllPercentage = GetFillPercentage();
                float unitsPerSecToDeplete = depletionUnitPerSec.Evaluate(filllPercentage);
                m_level -= unitsPerSecToDeplete * Time.deltaTime;
            }

            UpdateAnimatorFillPercentage();

            if (m_level >= fullLevel)
            {
                SetGameCompleted();
                enabled = false;
            }
            else if (m_level <= 0.0f && !m_insideActivationArea)
            {
                // Empty with nobody inside means nothing can change, so updates stop until the
                // area is entered again.
                enabled = false;
            }
        }

        public void ActivateGameInteraction()
        {
            enteringAreaBehaviour.EnableGameObject();
        }

        public void DeactivateGameInteraction()
        {
            enteringAreaBehaviour.DisableGameObject();
        }

        public float GetFillPercentage()
        {
            return Mathf.Clamp01(m_level / fullLevel);
        }

        /// <summary>
        /// Re-enables updates; if the level is 0 and no one is inside, the next Update turns them
        /// off again.
        /// </summary>
        public void ResetGame()
        {
            m_level = 0.0f;
            UpdateAnimatorFillPercentage();
            m_gameCompleted = false;
            enabled = true;
        }

        /// <summary>
        /// Leaving with a positive level keeps updates running, so the level drains back toward
        /// zero.
        /// </summary>
        private void OnEnteringBehaviourChange(bool entered, Collider2D collider)
        {
            m_insideActivationArea = entered;

            // enable logic game update path when the player get inside and the game is not completed
            if (m_insideActivationArea && !m_gameCompleted)
            {
                enabled = true;
            }
            else if (m_level <= 0.0f)
            {
                enabled = false;
            }
        }

        private void SetGameCompleted()
        {
            m_gameCompleted = true;

            if (onGameCompletedEvent != null)
            {
                onGameCompletedEvent.Invoke();
            }
        }

        private void UpdateAnimatorFillPercentage()
        {
            if (targetAnimator != null)
            {
                targetAnimator.SetFloat(fillParameter.Id, GetFillPercentage());
            }
        }

        private PausableObject m_pausableObject = new PausableObject();

        /// <summary>
        /// The pause subscription follows the enabled state, so it is dropped whenever the game
        /// disables itself.
        /// </summary>
        private void OnEnable()
        {
            m_pausableObject.SubscribeToGamePauseEvent(null);
        }

        private void OnDisable()
        {
            m_pausableObject.UnsubscribeFromGamePauseEvent();
        }
    }
}
