/*
 * PlayMaker action that branches on a SceneController's Completed flag. On entering the state it
 * resolves the component from sceneControllerFather through RefreshCache and the two cache fields.
 * It then sends OnCompleteTransition or OnNotCompleteTransition and finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Storybook.GameEntities;
using Storybook.Utils;

namespace Storybook.Puzzles
{
    [ActionCategory("Puzzle Completion")]

    public class IsSceneControllerCompleted : FsmStateAction
    {
        [NoteAttribute("Storage Controller")]
        [RequiredField]
        public FsmGameObject sceneControllerFather;

        [NoteAttribute("Transition if SceneController is completed")]
        [RequiredField]
        public FsmEvent OnCompleteTransition;

        [NoteAttribute("Optional transition if SceneController is not completed")]
        public FsmEvent OnNotCompleteTransition;

        // cache
        protected SceneController mSceneController;
        protected GameObject mCachedGameObject;

        public override void OnEnter()
        {
            GameObject theGameObject = sceneControllerFather.Value;
            this.RefreshCache<SceneController>(theGameObject,
                                               ref mCachedGameObject,
                                               ref mSceneController
                                              );

            // No SceneController was found on the given GameObject. The action logs an error and
            // finishes without sending either event.
            if (mSceneController == null)
            {
                Debug.LogError("SceneController not found!");
                Finish();
                return;
            }

            if (mSceneController.Completed)
            {
                Fsm.Event(OnCompleteTransition);
            }
            else
            {
                // This transition is optional, so it may be unset in the action's settings.
                Fsm.Event(OnNotCompleteTransition);
            }

            Finish();
        }
    }
}
