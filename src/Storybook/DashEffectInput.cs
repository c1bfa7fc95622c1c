/*
 * Shows a dash effect on one chosen character while a dash formation is active.
 * InitializeVariables looks up the special named by dashSpecialId and finds the slot whose
 * character carries that special's associated id. It subscribes to dash state events only on the
 * first call. ACTIVATED spawns the effect at that character's rigidbody center of mass, mirrors it
 * to the character's side and attaches an updater bound to the same rigidbody. TERMINATED stops
 * the stored effect's animation.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class DashEffectInput : FormationEffectInput
    {
        /// <summary>
        /// Character matched in InitializeVariables. It stays null when no slot matches. The search
        /// never clears it, so a character found on an earlier call is kept when a later search
        /// finds nothing.
        /// </summary>
        protected Character m_arthur;
        protected GameObject m_dashEffect;

        public ObjectId dashEffectId = new ObjectId("Dash effect Id", ObjectId.Usage.Animator);
        public ObjectId dashSpecialId = new ObjectId("Dash special Id", ObjectId.Usage.Animator);

        private ListenerMethod<DashFormation.ActivationState> m_dashFormationEventMethod;


        public DashEffectInput() : base()
        {
            m_dashFormationEventMethod = new ListenerMethod<DashFormation.ActivationState>(DashFormationEvent);
        }


        public override void InitializeVariables(bool recreateFormation)
        {
            base.InitializeVariables(recreateFormation);

            DashFormation dashFormation = m_formationModule.Formation as DashFormation;

            SpecialManager specialManager = Brigade.SpecialManager;
            // Without a special manager no character is found, and a later ACTIVATED event then
            // spawns no effect.
            if (specialManager != null)
            {
                ISpecial special = specialManager.GetSpecialById(dashSpecialId);
                ObjectId associatedCharaId = special.GetAssociatedCharaId();

                // Slots are searched in order and the first matching character wins.
                for (int i = 0; i < dashFormation.GetCharacterCount(); ++i)
                {
                    Character characterInTheSlot = dashFormation.GetCharacterInSlot(i);
                    if (characterInTheSlot.characterId == associatedCharaId)
                    {
                        m_arthur = characterInTheSlot;
                        break;
                    }
                }
            }

            if (!recreateFormation)
            {
                dashFormation.SubscribeToDashStateEvent(m_dashFormationEventMethod);
            }
        }

        
        private void DashFormationEvent(DashFormation.ActivationState dashState)
        {
            switch (dashState)
            {
                case DashFormation.ActivationState.ACTIVATED:
                {
                    if (m_arthur == null)
                    {
                        break;
                    }
                    m_dashEffect = EffectSystem.Instance.SpawnOLOGfxEffect(dashEffectId, m_arthur.RigidBody.worldCenterOfMass, Quaternion.identity);
                    Vector3 scaling = m_dashEffect.transform.localScale;
                    // Characters on the LEFT side get a mirrored effect: a local scale x of 1
                    // becomes -1, while any other side keeps 1.
                    scaling.x *= (m_arthur.GetCharacterSide != CharacterSide.LEFT) ? 1.0f : -1.0f;
                    m_dashEffect.transform.localScale = scaling;

                    // A fresh updater is made for each activation and bound to the character's
                    // rigidbody, so the effect is driven from that body.
                    RigidbodyEffectUpdater rigidbodyEffectUpdater = new RigidbodyEffectUpdater();
                    rigidbodyEffectUpdater.Init(m_arthur.RigidBody);

                    OLOGfxEffect ologfxEffect = m_dashEffect.GetComponent<OLOGfxEffect>();
                    ologfxEffect.SetEffectUpdater(rigidbodyEffectUpdater);
                }
                break;
                case DashFormation.ActivationState.TERMINATED:
                {
                    if (m_dashEffect == null)
                    {
                        break;
                    }
                    OLOGfxEffect ologfxEffect = m_dashEffect.GetComponent<OLOGfxEffect>();
                    ologfxEffect.StopAnimation();
                }
                break;
            }
        }
    }
}
