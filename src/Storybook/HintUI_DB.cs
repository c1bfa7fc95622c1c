/*
 * A ScriptableObject that pairs a hint's id with the localized text id of its hint text.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(menuName = "MenuDB/HintUI")]
    public class HintUI_DB : ScriptableObject
    {
        [SerializeField]
        private ObjectId m_hintId;
        [SerializeField]
        private ObjectId m_hintTextId;

        public ObjectId Id
        {
            get {return m_hintId;}
        }
        public ObjectId HintText 
        {
            get {return m_hintTextId;}
        }
    }
}
