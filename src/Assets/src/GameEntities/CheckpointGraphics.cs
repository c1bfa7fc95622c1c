/*
 * Drives a checkpoint's Animator from the respawn system's state, so it shows whether the
 * RespawnPoint on the same GameObject is the active checkpoint. OnEnable finds the RespawnPoint
 * and the Animator, fires Activate or Deactivate from the checkpoint system's active id, and hands
 * the Animator to the pausable animator. Start then subscribes to checkpoint activations. From
 * then on, each activation plays the start animation on the matching checkpoint and deactivates
 * the others. OnDisable ends the pause subscription.
 */
using UnityEngine;
using Storybook;

namespace Assets.src.GameEntities
{
    public class CheckpointGraphics : MonoBehaviour
    {
        public RespawnPoint RespawnPoint;

        Animator mAnimator;
        RespawnPoint mCheckpoint;
        /// <summary>
        /// These trigger names are set in the Inspector and must match trigger parameters in the
        /// Animator controller.
        /// </summary>
        public string StartAnimationTriggerName = "ActivateStartAnimation";
        public string ActivateTriggerName = "Activate";
        public string DeactivateTriggerName = "Deactivate";

        GameEventObserver mGameEventObserver = new GameEventObserver();
        PausableObjectAnimator m_pausableObjectAnimator = new PausableObjectAnimator();

        public void Start()
        {
            // Opts the observer in to checkpoint-activation events, then routes them to
            // OnCheckPointActivated.
            mGameEventObserver.subscribeToCheckPointActivation = true;
            mGameEventObserver.SetOnCheckpointActivated(OnCheckPointActivated);
            if(mCheckpoint.IsActive()) mAnimator.SetTrigger(ActivateTriggerName);
        }

        void OnCheckPointActivated(ObjectId Id)
        {
            // Inactive objects ignore the event, because OnEnable sets their animator state again
            // when they are shown.
            if (gameObject.activeInHierarchy)
            {
                // A Unity trigger stays set until a transition consumes it. Resetting the opposite
                // trigger drops any pending one, so a quick activation of this point and then
                // another does not leave both triggers queued.
                if (Id == mCheckpoint.Id)
                {
                    mAnimator.SetTrigger(StartAnimationTriggerName);
                    mAnimator.ResetTrigger(DeactivateTriggerName);
                }
                else
                {
                    mAnimator.SetTrigger(DeactivateTriggerName);
                    mAnimator.ResetTrigger(StartAnimationTriggerName);
                }
            }
        }

        public void OnEnable()
        {
            // If either component is missing, the behaviour disables itself, but the rest of
            // OnEnable still runs.
            mCheckpoint = GetComponent<RespawnPoint>();
            if (mCheckpoint == null)
            {
                Debug.LogError("Checkpoint null from CheckpointGraphics");
                enabled = false;
            }
            mAnimator = GetComponent<Animator>();
            if(mAnimator == null)
            {
                Debug.LogError("Animator null from CheckpointGraphics");
                enabled = false;
            }
                
            if(gameObject.activeInHierarchy)
            {
                var system = MainRespawnSystem.Instance.CheckpointSystem;
                // Reads the checkpoint system's ActiveId directly. The null test on mCheckpoint
                // sends a missing RespawnPoint down the Deactivate path.
                if (mCheckpoint && system.ActiveId == mCheckpoint.Id)
                {
                    mAnimator.SetTrigger(ActivateTriggerName);
                }
                else
                {
                    mAnimator.SetTrigger(DeactivateTriggerName);
                }
            }

            // Registers for game pause with no callback, then gives the pausable animator this
            // object's Animator to work on; OnDisable undoes the subscription.
            m_pausableObjectAnimator.SubscribeToGamePauseEvent(null);
            m_pausableObjectAnimator.SetTargetAnimator(mAnimator);
        }

        private void OnDisable()
        {
            m_pausableObjectAnimator.UnsubscribeFromGamePauseEvent();
        }
    }
}
