/*
 * The base trap component. It holds the attack technique, the target type and a GameEventObserver.
 * Awake initializes the technique and registers SaveState and RestoreState, which do nothing here,
 * for checkpoint and quick-respawn events, so subclasses only override them. ApplyDamage hits the
 * groups chosen by targetType.
 */
using Storybook.Utils;
using UnityEngine;

namespace Storybook
{
    public class Trap : MonoBehaviour, IRestorableObject
    {
        public TargetType targetType;
        #region Public properties (Editor)
        public TrapTechnique trapAttackTecnique;
        public GameEventObserver GameObserver;
        #endregion

        #region Save State Methods
        public virtual void SaveState(ObjectId respawnerId)
        {
        }

        public virtual void RestoreState(ObjectId respawnerId)
        {
        }
        #endregion

        public virtual void OverwriteAttackTechnique(TrapTechnique newAttackTechnique)
        {
            // The reference is replaced without calling InitAttackTechnique on the new technique.
            trapAttackTecnique = newAttackTechnique;
        }

        #region MonoBehaviour Callbacks
        protected virtual void Awake()
        {
            trapAttackTecnique.InitAttackTechnique();

            GameObserver.SetOnCheckpointActivated(SaveState);
            GameObserver.SetOnCheckpointRespawn(RestoreState);
            GameObserver.SetOnQuickRespawnActivated(SaveState);
            GameObserver.SetOnQuickRespawnRespawn(RestoreState);
        }
        #endregion

        #region Protected Methods
        protected void ApplyDamage()
        {
            // The side is LEFT in every branch; targetType All hits BRIGADE first, then OTHER, and
            // any other value hits nothing.
            if (targetType == TargetType.Brigade)	//hero
                trapAttackTecnique.HitOpponent(CharacterGroup.BRIGADE, CharacterSide.LEFT, transform, false);
            else if (targetType == TargetType.Other)//other char
                trapAttackTecnique.HitOpponent(CharacterGroup.OTHER, CharacterSide.LEFT, transform, false);
            else if (targetType == TargetType.All)//all
            {
                trapAttackTecnique.HitOpponent(CharacterGroup.BRIGADE, CharacterSide.LEFT, transform, false);
                trapAttackTecnique.HitOpponent(CharacterGroup.OTHER, CharacterSide.LEFT, transform, false);
            }
        }
        #endregion
    }
}
