/*
 * Base PlayMaker action that fires one bullet when its state is entered. OnEnter turns toSpawn
 * into an id and fires it through the BulletSystem singleton, either with null so the bullet uses
 * its prefab defaults or with parameters converted from the subclass's FSM parameters, then
 * finishes.
 */
using HutongGames.PlayMaker;
using Storybook.BulletSystem;
using Storybook.BulletSystem.FireParams.FSM;
using UnityEngine;

namespace Storybook.BulletSystem
{
    [ExecuteInEditMode]
    [ActionCategory("Dtales/Fire Scripts")]
    public abstract class BaseFireActionScript : FsmStateAction
    {
        [ActionSection("GameObject settings")]
        [RequiredField]
        [Note("GameObject ID to be spawned, if you do not see the desired prefab here, please add it to Bullet System.")]
        public string toSpawn;

        [ActionSection("Default settings")]
        [RequiredField]
        [Note("Use default parameters from prefab")]
        public FsmBool usePrefabParameters;

        protected ObjectId mToSpawn;
        protected BulletSystem mBulletSystem = null;

        protected abstract FSMBaseFireParams GetParameters();

        public override void Awake()
        {
            base.Awake();

            mBulletSystem = BulletSystem.Instance;
            Finished = false;
        }

        public override void Reset()
        {
            base.Reset();

            // Reset clears the toggle and resets the subclass's FSM parameters when it provides
            // them.
            usePrefabParameters = null;

            FSMBaseFireParams fsmParams = GetParameters();
            if (fsmParams != null)
            {
                fsmParams.Reset();
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // The id is rebuilt on every entry, so changes to toSpawn take effect on the next
            // state entry.
            mToSpawn = new ObjectId(toSpawn, ObjectId.Usage.Animator);

            if (usePrefabParameters.Value)
            {
                mBulletSystem.Fire(mToSpawn, null);
            }
            else
            {
                FSMBaseFireParams fsmParams = GetParameters();
                FireParams.BaseFireParams param = fsmParams.FillWrapped();

                mBulletSystem.Fire(mToSpawn, param);
            }

            Finish();
        }
    }
}
