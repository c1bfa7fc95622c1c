/*
 * Animates a gliding character: slot 0 sets the first-character float, spawns a glide effect once
 * per enable and moves that effect to its position every frame. All alive characters also run the
 * hit, tint and heal checks.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class GlideAnimationInput : BrigadeAnimationInput
    {
        #region Variables
        private GameObject m_glideEffectGO = null;

        [HeaderAttribute("Glide parameters")]
        public ObjectId firstCharaParam = new ObjectId("First chara float", ObjectId.Usage.Animator);
        public ObjectId glideEffectId = new ObjectId("Glide effect Id", ObjectId.Usage.Animator);

        /// <summary>
        /// Reset to true on enable, which allows one glide spawn per enable.
        /// </summary>
        private bool m_spawnGlideEffect = true;
        #endregion

        #region Methods
        protected override void OnAnimationInputEnabled()
        {
            base.OnAnimationInputEnabled();
            m_spawnGlideEffect = true;
        }

        private void LateUpdate()
        {
            // Skip AnimationUpdate if brigade is paused or inactive
            if (character.IsPaused || !character.gameObject.activeInHierarchy)
            {
                return;
            }

            CheckDead();

            if (!character.IsDead)
            {
                bool firstCharaIsWalking = (m_charaFormationModule.PositionInsideFormation == 0);
                m_animator.SetFloat(firstCharaParam.Id, firstCharaIsWalking ? 1 : 0);

                CheckGlideEffect(firstCharaIsWalking);
                CheckAttackReceived();
                CheckTintEffects();

                CheckIsHealing();
            }
        }

        void CheckGlideEffect(bool firstChara)
        {
            // Spawn glide effect
            if (firstChara && m_spawnGlideEffect)
            {
                // The flag is cleared even if the spawn returns null, so no retry happens until
                // the next enable.
                m_glideEffectGO = EffectSystem.Instance.SpawnGfxEffect(glideEffectId, character.transform.position, Quaternion.identity, 0);
                m_spawnGlideEffect = false;
            }

            // Update glide effect pos
            if (m_glideEffectGO != null && m_glideEffectGO.activeInHierarchy)
            {
                m_glideEffectGO.transform.position = character.transform.position;
            }
        }
        #endregion
    }
}
