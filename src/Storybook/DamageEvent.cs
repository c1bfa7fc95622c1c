/*
 * Wraps a serializable EventWithParameters with one preallocated EventParameters holding six fixed
 * parameters, which the setters write by list position and SendDamageEvent passes to listeners.
 * The constructor's add order defines those positions. Each send reuses the same parameter object,
 * so values persist between sends until they are overwritten.
 */
using System;

namespace Storybook
{
    [Serializable]
    public class DamageEvent
    {
        public EventWithParameters damageEvent;

        /// <summary>
        /// Shared by every send; listeners receive this same instance, not a snapshot.
        /// </summary>
        private EventParameters m_parameters = new EventParameters();

        static public ObjectId ATTACK_TYPE_PARAM = new ObjectId("AttackType", ObjectId.Usage.Animator);
        static public ObjectId DAMAGE_PARAM = new ObjectId("Damage", ObjectId.Usage.Animator);
        static public ObjectId IMMEDIATE_RESPAWN = new ObjectId("ImmediateRespawn", ObjectId.Usage.Animator);
        static public ObjectId STUN_MASK = new ObjectId("StunMask", ObjectId.Usage.Animator);
        static public ObjectId FREEZE_MASK = new ObjectId("FreezeMask", ObjectId.Usage.Animator);
        static public ObjectId PARRIED = new ObjectId("Parried", ObjectId.Usage.Animator);

        /// <summary>
        /// Add order sets the indices the setters use: floats are Damage at 0, StunMask at 1 and
        /// FreezeMask at 2; bools are ImmediateRespawn at 0 and Parried at 1; the single object-id
        /// slot is AttackType at 0. Inserting a parameter anywhere but the end of its list shifts
        /// these.
        /// </summary>
        public DamageEvent()
        {
            {
                EventObjectIdParameter param = new EventObjectIdParameter();
                param.parameterId.SetId(ATTACK_TYPE_PARAM);
                m_parameters.objectIdParameterList.Add(param);
            }

            {
                EventFloatParameter param = new EventFloatParameter();
                param.parameterId.SetId(DAMAGE_PARAM);
                m_parameters.floatParameterList.Add(param);
            }

            {
                EventBoolParameter param = new EventBoolParameter();
                param.parameterId.SetId(IMMEDIATE_RESPAWN);
                m_parameters.boolParameterList.Add(param);
            }

            {
                EventFloatParameter param = new EventFloatParameter();
                param.parameterId.SetId(STUN_MASK);
                m_parameters.floatParameterList.Add(param);
            }

            {
                EventFloatParameter param = new EventFloatParameter();
                param.parameterId.SetId(FREEZE_MASK);
                m_parameters.floatParameterList.Add(param);
            }

            {
                EventBoolParameter param = new EventBoolParameter();
                param.parameterId.SetId(PARRIED);
                m_parameters.boolParameterList.Add(param);
            }
        }

        public void SetDamage(float damage)
        {
            m_parameters.floatParameterList[0].value = damage;
        }

        public void SetAttackType(AttackType attackType)
        {
            // The enum is first mapped to an ObjectId through AttackTypeId, then written into the
            // existing value with SetId rather than replacing it.
            m_parameters.objectIdParameterList[0].value.SetId(AttackTypeId.GetId(attackType));
        }

        public void SetAttackType(ObjectId attackType)
        {
            m_parameters.objectIdParameterList[0].value.SetId(attackType);
        }

        public void SetImmediateRespawn(bool immediateRespawn)
        {
            m_parameters.boolParameterList[0].value = immediateRespawn;
        }

        public void SetStunMask(BitMask mask)
        {
            // The mask is cast to int and stored as a float, since the parameter set has no
            // integer list.
            float param = (int)mask;
            m_parameters.floatParameterList[1].value = param;
        }

        public void SetFreezeMask(BitMask mask)
        {
            float param = (int)mask;
            m_parameters.floatParameterList[2].value = param;
        }

        public void SetParried(bool parried) {
            m_parameters.boolParameterList[1].value = parried;
        }

        public void SendDamageEvent()
        {
            // With no listener event assigned, the send does nothing.
            if (damageEvent != null)
            {
                damageEvent.Invoke(m_parameters);
            }
        }
    }
}
