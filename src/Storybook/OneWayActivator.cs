/*
 * While a collider is in this trigger, keeps the linked OneWayTrigger's GameObject active and
 * updates its FormaionBase with the collider's y position, turning it off on exit.
 */
using UnityEngine;

namespace Storybook
{
    public class OneWayActivator : MonoBehaviour
    {
        public OneWayTrigger oneWayTrigger;

        void OnTriggerEnter2D( Collider2D coll )
        {
            oneWayTrigger.gameObject.SetActive( true );
            oneWayTrigger.FormaionBase          = coll.gameObject.transform.position.y;
        }

        void OnTriggerStay2D( Collider2D coll )
        {
            oneWayTrigger.FormaionBase          = coll.gameObject.transform.position.y;
        }

        void OnTriggerExit2D( Collider2D coll )
        {
            oneWayTrigger.gameObject.SetActive( false );
        }
    }
}
