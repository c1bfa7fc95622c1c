/*
 * Spawns the effects shared by formations: jump, double jump, teleport and last chance. Callers
 * set FormationModule, then call InitializeVariables(false), which caches the effect system and
 * the brigade. After that, StartEffectInput and EndEffectInput add and remove the last-chance
 * listener on that brigade. Update spawns a jump effect when the module reports a triggered jump,
 * and subclasses pass TeleportEvent to their controller's teleport logic as their listener.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class FormationEffectInput
    {
        [NonSerialized]
        protected FormationModule m_formationModule;

        public ObjectId jumpEffectId = new ObjectId("Jump effect Id", ObjectId.Usage.Animator);
        public ObjectId doubleJumpEffectId = new ObjectId("Double jump effect Id", ObjectId.Usage.Animator);

        public ObjectId particleTeleportEffectId = new ObjectId("Particle Teleport effect Id", ObjectId.Usage.Animator);
        public ObjectId preTeleportEffectId = new ObjectId("Pre Teleport effect Id", ObjectId.Usage.Animator);

        public ObjectId lastChanceEffectId = new ObjectId("Last chance effect Id", ObjectId.Usage.Animator);

        [NonSerialized]
        private EffectSystem m_effectSystem;

        [NonSerialized]
        private Brigade m_brigade;

        /// <summary>
        /// Kept as a field so StartEffectInput and EndEffectInput pass the same listener instance.
        /// </summary>
        private ListenerMethod m_lastChanceEventMethod;

        /// <summary>
        /// Formation position recorded at the end of the previous Update. Jump effects spawn here,
        /// one frame behind the current position, and at the origin on the very first Update.
        /// </summary>
        private Vector3 m_cachedFormationPosition = Vector3.zero;


        public FormationEffectInput()
        {
            m_lastChanceEventMethod = new ListenerMethod(LastChanceEvent);
        }


        public FormationModule FormationModule
        {
            set { m_formationModule = value; }
        }


        public void StartEffectInput(ObjectId formationId)
        {
            // m_brigade is only assigned by InitializeVariables(false), so that call has to come
            // first.
            m_brigade.SubscribeToLastChanceEvent(m_lastChanceEventMethod);
        }


        public void EndEffectInput()
        {
            m_brigade.UnsubscribeFromLastChanceEvent(m_lastChanceEventMethod);
        }


        public virtual void InitializeVariables(bool recreateFormation)
        {
            // A recreate call keeps the effect system and brigade cached by the first call.
            if (!recreateFormation)
            {
                m_effectSystem = EffectSystem.Instance;
                m_brigade = m_formationModule.Formation.GetFormationManager().brigade;
            }
        }


        public virtual void Update()
        {
            if (m_formationModule.IsJumpTriggered)
            {
                Quaternion terrainAngle = Quaternion.Euler(0, 0, m_formationModule.Formation.GetAvgCharaGroundAngle());
                // A double jump takes precedence, and the plain jump effect spawns only when no
                // double jump is flagged. Both are tilted about z by the characters' average
                // ground angle.
                if (m_formationModule.IsDoubleJumpTriggered)
                {
                    m_effectSystem.SpawnGfxEffect(doubleJumpEffectId, m_cachedFormationPosition, terrainAngle);
                }
                else
                {
                    m_effectSystem.SpawnGfxEffect(jumpEffectId, m_cachedFormationPosition, terrainAngle);
                }
            }

            m_cachedFormationPosition = m_formationModule.Formation.GetFormationPosition();
        }


        protected void TeleportEvent(TeleportLogic.TeleportState teleportState)
        {
            // Only PRE_TELEPORT produces effects; every other teleport state does nothing here.
            switch (teleportState)
            {
                case TeleportLogic.TeleportState.PRE_TELEPORT:
                {
                    Vector2 formationCenterOfMass = m_formationModule.Formation.GetAvgCharaCenterOfMass();
                    BoxCollider2D triggerCollider = m_formationModule.Formation.GetFormationConfiguration().FormationTrigger as BoxCollider2D;
                    // The particle area takes the size of the formation trigger, which is cast to
                    // BoxCollider2D.
                    m_effectSystem.SpawnParticle(particleTeleportEffectId, formationCenterOfMass, triggerCollider.size);
                    m_effectSystem.SpawnGfxEffect(preTeleportEffectId, formationCenterOfMass, Quaternion.identity);
                }
                break;
            }
        }


        private void LastChanceEvent()
        {
            Vector2 formationCenterOfMass = m_formationModule.Formation.GetAvgCharaCenterOfMass();
            // Last-chance particles use a unit area at the characters' average center of mass.
            m_effectSystem.SpawnParticle(lastChanceEffectId, formationCenterOfMass, Vector2.one);
        }
    }
}
