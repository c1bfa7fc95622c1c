/*
 * Moves this object's Rigidbody2D to the position of another transform on every physics step. A
 * Rigidbody2D is expected on the same object.
 */
using UnityEngine;

namespace Storybook
{
    public class CopyPosition : MonoBehaviour
    {
        public Transform positionToCopy;
        private Rigidbody2D m_rigidbody2D;

        private void Start()
        {
            m_rigidbody2D = base.GetComponent<Rigidbody2D>();
        }

        private void FixedUpdate()
        {
            // MovePosition moves the body through the physics system during the step instead of
            // setting its transform directly.
            m_rigidbody2D.MovePosition(positionToCopy.position);
        }        
    }
}
