/*
 * Base map marker holding an element type and one ObjectId, which both id setters update in place.
 */
using UnityEngine;

namespace Storybook
{
    public class MapElement : MonoBehaviour
	{
        public MapElementType ElementType { get; set; }

        private ObjectId m_elementId = new ObjectId("ElementId", ObjectId.Usage.Animator);

        public ObjectId ElementId { get { return m_elementId; } set { m_elementId.SetId(value); } }
        public string ElementIdByString { set { m_elementId.SetId(value); } }
    }
}
