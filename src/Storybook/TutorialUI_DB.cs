/*
 * An editor asset that holds one tutorial's UI data. It links the tutorial's unique id and
 * unlocking id to text ids for its name and description, and to the path of its video.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Storybook
{
    [CreateAssetMenu(menuName = "MenuDB/TutorialUI")]
    public class TutorialUI_DB : ScriptableObject
    {
        /// <summary>
        /// Asset data serialized under the old field name m_tutorialId still loads into this field.
        /// </summary>
        [FormerlySerializedAs("m_tutorialId")] [SerializeField] 
        ObjectId m_unlockedById = default;

        [SerializeField] ObjectId m_uniqueId = default;

        [SerializeField] ObjectId m_name = default;

        [SerializeField] ObjectId m_description = default;

        [SerializeField] StreamingAssetReference m_tutorialVideo = default;

        public ObjectId Id { get { return m_uniqueId; } } // Basically an id used to identify tutorial
        public ObjectId UnlockedById { get { return m_unlockedById; } }
        public ObjectId NameTextId { get { return m_name; } }
        public ObjectId DescriptionTextId { get { return m_description; } }
        /// <summary>
        /// Resolved from the streaming asset reference on every read.
        /// </summary>
        public string TutorialVideoURL { get { return m_tutorialVideo.AbsolutePath; } }
    }
}
