/*
 * Inserts a new empty GameObject between an object and its former parent, and re-parents other
 * objects under a stored parent. CreateNewParent gives the new group the object's name, position
 * and rotation so the group sits where the object did. SetNewParent must be called before
 * AddChild, which attaches children to the stored parent.
 */
using UnityEngine;

namespace Storybook
{
    public class Brotherize : MonoBehaviour
    {
        private GameObject m_parentGameObject;

        public static GameObject CreateNewParent(GameObject parentGameObject)
        {
            // Instantiate a new group
            GameObject newParentGameObject = new GameObject(parentGameObject.name);
            // Unity's parent setter keeps world pose. Matching the group's pose here leaves the
            // object at zero local position and identity local rotation under it.
            newParentGameObject.transform.position = parentGameObject.transform.position;
            newParentGameObject.transform.rotation = parentGameObject.transform.rotation;
            // set group parent to whatever the object had
            newParentGameObject.transform.parent = parentGameObject.transform.parent;
            // set object parent to group
            parentGameObject.transform.parent = newParentGameObject.transform;

            return newParentGameObject;
        }

        public void SetNewParent(GameObject parentGameObject)
        {
            m_parentGameObject = parentGameObject;
        }

        public void AddChild(GameObject childGameObject)
        {
            childGameObject.transform.parent = m_parentGameObject.transform;
        }
    }
}
