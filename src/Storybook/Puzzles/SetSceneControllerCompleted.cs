/*
 * PlayMaker action that writes the complete field into a SceneController's Completed property when
 * its state is entered. The component is resolved from the given GameObject through RefreshCache
 * and the two cache fields. Going through the property lets the SceneController mark its savable
 * object modified or saved. If no SceneController is found, the action logs an error and finishes
 * without changing anything.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Storybook.GameEntities;
using Storybook.Utils;

namespace Storybook.Puzzles
{
    [ActionCategory("Puzzle Completion")]

    public class SetSceneControllerCompleted : FsmStateAction
    {
        [NoteAttribute("SceneController's gameObject")]
        [RequiredField]
        public FsmGameObject sceneControllerFather;

        [NoteAttribute("Flag completion?")]
        [RequiredField]
        public bool complete;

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

            if (mSceneController == null)
            {
                Debug.LogError("SceneController not found!");
                Finish();
                return;
            }

            mSceneController.Completed = complete;
            Finish();
        }
    }
}
