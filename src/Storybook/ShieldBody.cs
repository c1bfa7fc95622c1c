using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// A side body of the enemy shield. It tells the ShieldCoordinator whether it is pressed
    /// against something, so the shield stops following the enemy toward that side.
    /// </summary>
    public class ShieldBody : MonoBehaviour
    {
        private readonly HashSet<Collider2D> m_contacts = new HashSet<Collider2D>();

        /// <summary>
        /// True while the body touches at least one collider.
        /// </summary>
        public bool IsColliding
        {
            get
            {
                // A collider destroyed while touching sends no exit message.
                m_contacts.RemoveWhere(c => c == null);
                return m_contacts.Count > 0;
            }
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            m_contacts.Add(collision.collider);
        }

        void OnCollisionExit2D(Collision2D collision)
        {
            m_contacts.Remove(collision.collider);
        }

        void OnDisable()
        {
            m_contacts.Clear();
        }
    }
}
