using System;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Handles Time Freezing behaviour.
    /// </summary>
    [Serializable]
    public class TimeFreezingLogic 
    {
        /// <summary>
        /// The bullet fire parameters.
        /// </summary>
        public BulletSystem.FireParams.StraightBulletExplosionParams fireParameters;

        /// <summary>
        /// The time freezing special identifier.
        /// </summary>
        [Tooltip("ID of the time freezing skill")]
        public ObjectId freezeSpecialId        = new ObjectId("Time Freezing special id", ObjectId.Usage.Animator);

        /// <summary>
        /// The firing position position offset.
        /// </summary>
        [Tooltip("Firing position offset relative to the character associated to the time freeze skill")]
        public Vector3 firingPositionOffset    = Vector3.zero;

        /// <summary>
        /// The bullet identifier.
        /// </summary>
        public ObjectId bulletId               = new ObjectId("Bullet Id", ObjectId.Usage.Animator);

        /// <summary>
        /// The freeze try happened in previous frame.
        /// </summary>
        private bool    m_tryFreezeInPreviousFrame;

        /// <summary>
        /// The freeze special.
        /// </summary>
        [NonSerialized]
        private ISpecial m_freezeSpecial;

        /// <summary>
        /// The time freezing chara.
        /// </summary>
        [NonSerialized]
        private Character m_timeFreezingChara = null;

        /// <summary>
        /// Setups the time freezing.
        /// </summary>
        /// <param name="formation">The formation.</param>
        public void SetupTimeFreezing(IFormation formation)
        {
            // The special is registered on the formation before it is looked up from the manager.
            formation.AddSpecial(freezeSpecialId);

            SpecialManager specialManager = Brigade.SpecialManager;
            if (specialManager != null)
            {
                m_freezeSpecial = specialManager.GetSpecialById(freezeSpecialId);
                // Only the character whose id matches the special's associated chara fires; if
                // none matches, the field stays null and the freeze is not used.
                ObjectId timeFreezingCharaId    = m_freezeSpecial.GetAssociatedCharaId();

                for (int iChara = 0; iChara < formation.GetCharacterCount(); iChara++)
                {
                    Character character = formation.GetCharacterInSlot(iChara);
                    if (character.characterId == timeFreezingCharaId)
                    {
                        m_timeFreezingChara = character;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the specified time freezing skill activation.
        /// </summary>
        /// <param name="timeFreezingActivation">If set to <c>true</c> the time freezing skill must be activated.</param>
        public void Update(bool timeFreezingActivation)
        {
            // When the special is locked the edge flag is cleared, so unlocking while held counts
            // as a new press.
            if (m_freezeSpecial != null && m_freezeSpecial.IsUnlocked())
            {
                if (timeFreezingActivation)
                {
                    // Fires on the press edge only; the flag is set even if TryUse fails, so the
                    // button must be released before retrying.
                    if (!m_tryFreezeInPreviousFrame)
                    {
                        if (m_timeFreezingChara != null && m_freezeSpecial.TryUse())
                        {
                            // Position

                            Vector3 urFiringPosition = m_timeFreezingChara.transform.position + firingPositionOffset;
                            fireParameters.OriginPosition           = urFiringPosition;

                            // Direction
                            Vector3 targetDirection = Vector3.zero;

                            // The shot goes horizontally toward the side the character is on,
                            // which is always left or right.
                            if (m_timeFreezingChara.GetCharacterSide == CharacterSide.LEFT)
                            {
                                targetDirection = Vector3.left;
                            }
                            else
                            {
                                targetDirection = Vector3.right;
                            }

                            // The target is one unit from the origin and only gives the direction
                            // of fire.
                            fireParameters.TargetPosition           = urFiringPosition + targetDirection;

                            BulletSystem.BulletSystem bulletSystem = BulletSystem.BulletSystem.Instance;
                            bulletSystem.Fire(bulletId, fireParameters);
                        }

                        m_tryFreezeInPreviousFrame = true;
                    }
                }
                else
                {
                    m_tryFreezeInPreviousFrame = false;
                }
            }
            else
            {
                m_tryFreezeInPreviousFrame = false;
            }
        }

        /// <summary>
        /// Resets the logic.
        /// </summary>
        public void ResetLogic()
        {
            m_tryFreezeInPreviousFrame = false;
        }
    }
}
