/*
 * Switches its BoxCollider2D between solid and trigger; SetOneWay(true) lets colliders pass
 * through.
 */
using UnityEngine;

namespace Storybook
{
    public class OneWayBody : MonoBehaviour
    {
        BoxCollider2D m_boxCollider2D;

        void Awake()
        {
            m_boxCollider2D     = GetComponent<BoxCollider2D>();
        }

        public void SetOneWay( bool enable )
        {
            m_boxCollider2D.isTrigger   = enable;
        }
    }
}
