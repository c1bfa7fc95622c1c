/*
 * Decides when the parent OneWayBody becomes passable. While nothing is inside, Update copies the
 * latest FormaionBase into m_previousFormationBase; on entry that copy stops updating and is
 * compared each frame with this collider's top edge. Exit makes the body solid again.
 */
using UnityEngine;

namespace Storybook
{
    public class OneWayTrigger : MonoBehaviour
    {
        private     BoxCollider2D   m_boxCollider;
        private     OneWayBody      m_oneWayBody;
        private     float           m_triggerTop;
        private     float           m_currentFormaionBase;
        private     float           m_previousFormationBase;
        private     bool            m_insideTrigger;


        public float FormaionBase
        {
            set
            {
                m_currentFormaionBase   = value;
            }
        }
        void Awake()
        {
            m_oneWayBody                = transform.parent.gameObject.GetComponent<OneWayBody>();
            m_boxCollider               = GetComponent<BoxCollider2D>();

            // Starts inactive; OneWayActivator activates it.
            gameObject.SetActive( false );
        }

        void Update()
        {
            if ( m_insideTrigger )
            {
                m_triggerTop = m_boxCollider.bounds.max.y;
                // E.g. base 1.0 before entry and trigger top 2.0: the body becomes a trigger; a
                // base of 2.5 would keep it solid.
                if( m_previousFormationBase < m_triggerTop )
                {
                    m_oneWayBody.SetOneWay( true );
                }
            }
            else
            {
                m_previousFormationBase     = m_currentFormaionBase;
            }
        }

        void OnTriggerEnter2D( Collider2D coll )
        {
            m_insideTrigger                 = true;
        }

        void OnTriggerExit2D( Collider2D coll )
        {
            m_insideTrigger                 = false;
            m_oneWayBody.SetOneWay( false );
            // Resyncs at once so the next entry compares against a fresh base.
            m_previousFormationBase         = m_currentFormaionBase;
        }
    }
}
