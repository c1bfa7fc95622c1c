/*
 * Repeatedly fires a bullet from the scene's Brigade at a scene object named "FakeEnemy". Start
 * builds one ArrowFireParams with speed 5 and maximum distance 10, and builds the bullet id from
 * the ToSpawn prefab's name. Update moves the target to the clicked mouse position and fires on
 * every sixteenth frame, reusing the same parameter object for each shot.
 */
using Storybook.BulletSystem.FireParams;
using UnityEngine;

namespace Storybook.BulletSystem.ActionScripts
{
    /// <summary>
    /// Fires the gameObject's bullet at the beginning.
    /// </summary>
    public class ImmediateFireScript : MonoBehaviour
    {
        public GameObject ToSpawn;

        private ObjectId mObjToFire;
        private ArrowFireParams mArrowParam;
        private Brigade mBrigade;
        private BulletSystem mBulletSystem;
        private GameObject mTarget;

        void Start()
        {
            mArrowParam = new ArrowFireParams();
            mArrowParam.speed = 5;
            mArrowParam.maxDistance = 10;
            mBrigade = FindObjectOfType<Brigade>();
            mBulletSystem = BulletSystem.Instance;
            mTarget = GameObject.Find("FakeEnemy");
            // ToSpawn must be assigned in the inspector; only its name, paired with Animator
            // usage, goes into the bullet id.
            mObjToFire = new ObjectId(ToSpawn.name, ObjectId.Usage.Animator);
        }

        void Update()
        {
            var t = Input.GetMouseButtonDown(0);
            if (t)
            {
                mTarget.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // Only x and y of the world point are kept, and z is pinned to 10.
                mTarget.transform.position = new Vector3(mTarget.transform.position.x, mTarget.transform.position.y, 10);
            }

            // Fires on frames divisible by 16, so at 60 frames per second that is 3.75 shots per
            // second. The null checks below also log only on these frames.
            if (Time.frameCount % 16 == 0)
            {
                if (mBulletSystem == null)
                {
                    Debug.LogError("BulletSystem is Null");
                    return;
                }

                if (mBrigade == null)
                {
                    Debug.LogError("Brigade is Null");
                    return;
                }

                if (mTarget == null)
                {
                    Debug.LogError("Target is null");
                    return;
                }

                mArrowParam.originTransform = mBrigade.gameObject.transform;
                Vector3 spawnPoint = mArrowParam.originTransform.position;
                Vector3 tmp = mArrowParam.originTransform.transform.position;
                spawnPoint.Set(tmp.x, mArrowParam.originTransform.position.y + 5, mArrowParam.originTransform.position.z);
                // The target is stored as a Transform reference, so later clicks that move the
                // target change where following shots aim.
                mArrowParam.targetTransform = mTarget.transform;

                mBulletSystem.Fire(mObjToFire, mArrowParam);
            }
        }
    }
}
