/*
 * A 2D trigger zone bound to one special by id. When a collider carrying FormationReference
 * enters, the zone remembers that brigade and, if the special is unlocked at that moment,
 * registers itself in the manager's set for that special; leaving unregisters it. The selected and
 * activated flags are read by SpecialAreaIcon and SpecialAreaAnimator, and the enter and exit
 * UnityEvents fire for any collider.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class SpecialArea : MonoBehaviour
    {
        public ObjectId areaSpecialId;

        public UnityEvent onAreaTriggerEnter;
        public UnityEvent onAreaTriggerExit;

        private ISpecial m_areaSpecial;
        private Rigidbody2D m_areaRigidBody;
        private Brigade m_brigade;
        private bool m_areaTriggered;
        private bool m_areaSelected;
        private bool m_areaActivated;

        public Rigidbody2D GetAreaRigidBody2D()
        {
            return m_areaRigidBody;
        }

        public bool IsSpecialAreaTriggered
        {
            get { return m_areaTriggered; }
        }

        public bool SpecialAreaSelected
        {
            get { return m_areaSelected; }
            set { m_areaSelected = value; }
        }

        public bool SpecialAreaActivated
        {
            get { return m_areaActivated; }
            set { m_areaActivated = value; }
        }

        /// <summary>
        /// Depends on m_brigade, which is only set once a FormationReference collider has entered;
        /// the active formation's CanStartSpecial gives the final say.
        /// </summary>
        public bool CanBeUsed()
        {
            bool unlocked = m_areaSpecial.IsUnlocked();
            bool brigadeAlive = !m_brigade.IsBrigadeDead();
            IFormation activeFormation = m_brigade.GetFormationManager().GetActiveFormation();
            bool buttonPressable = activeFormation.CanStartSpecial(areaSpecialId);

            return unlocked && brigadeAlive && buttonPressable;
        }

        private void Start()
        {
            m_areaRigidBody = GetComponent<Rigidbody2D>();
            // Null when the manager has not registered this id, because GetSpecialById returns
            // null for unknown ids.
            m_areaSpecial = Brigade.SpecialManager.GetSpecialById(areaSpecialId);
        }
        private void OnTriggerEnter2D(Collider2D collision)
        {
            var brigade = collision.GetComponent<FormationReference>();
            if (brigade != null)
            {
                m_brigade = brigade.GetBrigade();

                if (m_areaSpecial.IsUnlocked())
                {
                    // The manager ignores this when the special has no area set, and the set
                    // ignores repeat entries.
                    Brigade.SpecialManager.AddSpecialArea(areaSpecialId, this);
                }
            }

            m_areaTriggered = true;

            if (onAreaTriggerEnter != null)
            {
                onAreaTriggerEnter.Invoke();
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            var brigade = collision.GetComponent<FormationReference>();
            if (brigade != null)
            {
                // Runs even if the area was never registered; removing a missing set member does
                // nothing.
                Brigade.SpecialManager.RemoveSpecialArea(areaSpecialId, this);

                m_areaTriggered = false;
            }

            if (onAreaTriggerExit != null)
            {
                onAreaTriggerExit.Invoke();
            }

        }
    }
}
