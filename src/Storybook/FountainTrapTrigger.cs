/*
 * Passes any 2D trigger enter and exit on this object to the linked FountainTrap as occluded true
 * and false.
 */
using UnityEngine;

namespace Storybook
{
    public class FountainTrapTrigger : MonoBehaviour
    {
        [SerializeField]
        private FountainTrap fountainTrap;

        void OnTriggerEnter2D(Collider2D collision)
        {
            fountainTrap.SetOccluded(true);
        }

        void OnTriggerExit2D(Collider2D collision)
        {
            fountainTrap.SetOccluded(false);
        }
    }
}
