/*
 * Lets a collider drop through the parent OneWayBody: this component is enabled only while
 * something is inside its trigger, and then a jump-down input makes the body a trigger.
 */
using UnityEngine;

namespace Storybook
{
    public class OneWayTriggerDown : MonoBehaviour
    {
        private OneWayBody      m_oneWayBody;

        void Start()
        {
            // Disabled at start so Update polls input only between trigger enter and exit.
            enabled = false;
        }

        void Update()
        {
            if ( Brigade.BrigadeInputManager.JumpDown )
            {
                m_oneWayBody.SetOneWay( true );
            }
        }
        

        void Awake()
        {
            m_oneWayBody            = transform.parent.gameObject.GetComponent<OneWayBody>();
        }

        void OnTriggerEnter2D( Collider2D coll )
        {
            enabled                 = true;
        }

        void OnTriggerExit2D( Collider2D coll )
        {
            enabled                 = false;
        }
    }
}
