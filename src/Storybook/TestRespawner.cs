/*
 * Test component for respawns. It disables itself when no Brigade is assigned, and otherwise
 * accepts an R key press only after 0.2 seconds have passed since the last accepted one. It also
 * holds a table of effect ids, from which GetRandomEffectId picks one at random.
 */
using System;
using UnityEngine;

namespace Storybook
{
    /**
     * Testing only file!
     **/
    public class TestRespawner : MonoBehaviour
    {
        static readonly float INTERACTION_TIME_SEC = 0.2f;
        static readonly KeyCode QR_KEYCODE = KeyCode.R;

        public Brigade BrigadeComponent = null;
        float mTimeSinceLastInteraction;

        ObjectId[] mEffectIds = new ObjectId[]
        {
        new ObjectId("PoofEffect", ObjectId.Usage.Animator),
        new ObjectId("CriticalEffect", ObjectId.Usage.Animator),
        new ObjectId("DashEffect", ObjectId.Usage.Animator),
        new ObjectId("DoubleJumpEffect", ObjectId.Usage.Animator),
        new ObjectId("ExplosionEffect", ObjectId.Usage.Animator),
        new ObjectId("HitEffect", ObjectId.Usage.Animator),
        new ObjectId("JumpEffect", ObjectId.Usage.Animator),
        new ObjectId("SplashEffect", ObjectId.Usage.Animator),
        new ObjectId("SplashInk", ObjectId.Usage.Animator)
        };

        public void Start()
        {
            if (BrigadeComponent == null)
            {
                Debug.LogError("Brigade is Null!!");
                enabled = false;
                return;
            }
        }

        public void Update()
        {
            mTimeSinceLastInteraction += Time.deltaTime;

            // For example, a press 0.1 s after an accepted one is ignored and the timer keeps
            // running; a press at 0.2 s or later is accepted and resets the timer.
            if (mTimeSinceLastInteraction >= INTERACTION_TIME_SEC)
            {
                if (Input.GetKeyDown(QR_KEYCODE))
                {
                    mTimeSinceLastInteraction = 0.0f;
                }
            }
        }

        /**
        Various Debug Spawns ...
        */
        void SpawnEffect(GenericRespawnSystem system)
        {
            mTimeSinceLastInteraction = 0.0f;
        }

        ObjectId GetRandomEffectId()
        {
            // The integer overload of Random.Range excludes the upper bound, so the index stays
            // inside the array.
            return mEffectIds[UnityEngine.Random.Range(0, mEffectIds.Length)];
        }
    }
}
