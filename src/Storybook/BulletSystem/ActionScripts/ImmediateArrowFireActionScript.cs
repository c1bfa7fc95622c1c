/*
 * PlayMaker action that, while its state is active, fires an arrow from the owner toward the
 * target every twentieth frame, using fixed parameters built once in Awake.
 */
using HutongGames.PlayMaker;
using Storybook.BulletSystem;
using Storybook.BulletSystem.FireParams;
using UnityEngine;

namespace Storybook.BulletSystem.ActionScripts
{
    [ExecuteInEditMode]
    [ActionCategory("Dtales/Fire Scripts")]
    public class ImmediateArrowFireActionScript : FsmStateAction
    {
        [ActionSection("GameObject settings")]
        [RequiredField]
        [Note("GameObject ID be spawned")]
        public string toSpawn;

        [RequiredField]
        [Note("GameObject To shoot at")]
        public GameObject target;

        private ObjectId mToSpawn;
        private float mElapsedTime;
        private BulletSystem mBulletSystem = null;
        private ArrowFireParams mParameters;

        public override void Awake()
        {
            base.Awake();
            mBulletSystem = BulletSystem.Instance;
            mToSpawn = new ObjectId(toSpawn, ObjectId.Usage.Animator);
            mParameters = new ArrowFireParams();
            mParameters.speed = 5f;
            // Fixed arrow settings: speed 5 and a 20-unit maximum flight distance.
            mParameters.maxDistance = 20f;
        }


        public override void OnUpdate()
        {
            base.OnUpdate();

            mElapsedTime += Time.realtimeSinceStartup;

            // Fires on frames whose count is divisible by 20, e.g. at 60 frames per second about
            // three arrows each second.
            if (Time.frameCount % 20 == 0)
            {
                mElapsedTime = 0;
                mParameters.originTransform = Owner.transform;
                // This sets the owner's own rotation to identity, since originTransform refers to
                // the owner's transform.
                mParameters.originTransform.rotation = Quaternion.identity;
                mParameters.targetTransform = target.transform;

                mBulletSystem.Fire(mToSpawn, mParameters);
            }
        }
    }
}
