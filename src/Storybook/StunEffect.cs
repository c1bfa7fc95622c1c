/*
 * Keeps an effect on a followed transform and fades it out through a tint effect spawned by
 * EffectSystem. ConfigureAndStart attaches the effect and clears any previous tint, and FadeOut
 * spawns the tint. IsFinished reports when that tint has stopped, after which Reset clears all
 * state and deactivates the object for reuse.
 */
using UnityEngine;

namespace Storybook
{
    public class StunEffect : MonoBehaviour
    {
        [Header("Tint Effect for fadeOut")]
        public ObjectId FadeOutFx;
        [Header("This object's Material Property, to be used by Tint Effect!")]
        public MaterialProperties materialProperty;
        private TintEffect mTintEffect;
        private Transform mFollowTransform;
        private bool mFadeOutStarted;
        private bool mStarted;

        public void ConfigureAndStart(Transform followTransform)
        {
            if (mTintEffect != null)
            {
                mTintEffect.ResetTarget(mTintEffect.GetMaterialProperties());
                mTintEffect.StopAndClear();
            }

            mFollowTransform = followTransform;
            transform.position = mFollowTransform.position;
            enabled = true;
            mFadeOutStarted = false;
            mStarted = true;
        }

        public TintEffect FadeOut()
        {
            mFadeOutStarted = true;
            GameObject tintGO = EffectSystem.Instance.SpawnTintEffect(FadeOutFx, materialProperty);
            mTintEffect = tintGO.GetComponent<TintEffect>();
            return mTintEffect;
        }

        public bool FadeOutStarted()
        {
            return mFadeOutStarted;
        }

        void Update()
        {
            // Runs on every enabled frame, so ConfigureAndStart must have supplied a transform
            // first.
            transform.position = mFollowTransform.position;
        }

        // Note: use this method first to conclude we can call Reset to same object
        public bool IsFinished()
        {
            if (!mStarted)
                return true;

            // An effect that was never started counts as finished; a started one finishes only
            // after FadeOut, once its tint stops running.
            return mFadeOutStarted && !mTintEffect.IsRunning();
        }

        public void Reset()
        {
            mFadeOutStarted = false;
            if (mTintEffect != null)
            {
                // The tint's target is restored from its own material properties before the tint
                // is stopped and dropped.
                mTintEffect.ResetTarget(mTintEffect.GetMaterialProperties());
                mTintEffect.StopAndClear();
            }
            mTintEffect = null;
            mFollowTransform = null;
            enabled = false;
            mStarted = false;
            gameObject.SetActive(false);
        }
    }
}
