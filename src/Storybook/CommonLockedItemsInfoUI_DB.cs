/*
 * A ScriptableObject with the shared placeholder content shown for locked entries. It holds
 * localized text ids for locked tutorial and locked NPC names, quotes, descriptions and general
 * texts, plus a material for the locked NPC image. Each value is exposed only through a read-only
 * property, and a few property names differ from their field names.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(menuName = "MenuDB/CommonLockedItemsInfoUI")]
    public class CommonLockedItemsInfoUI_DB : ScriptableObject
    {
        [SerializeField]
        private ObjectId m_lockedTutorialText;
        [SerializeField]
        private ObjectId m_lockedNPCText;
        [SerializeField]
        private ObjectId m_lockedNPCQuoteText;
        [SerializeField]
        private ObjectId m_lockedTutorialNameText;
        [SerializeField]
        private ObjectId m_lockedNPCNameText;
        [SerializeField]
        private ObjectId m_npcLockedDescriptionText;
        [SerializeField]
        private ObjectId m_tutorialLockedDescriptionText;
        [SerializeField]
        private Material m_lockedNPCImageMaterial;


        public ObjectId LockedTutorialText 
        {
            get {return m_lockedTutorialText;}
        }
        public ObjectId LockedNPCText 
        {
            get {return m_lockedNPCText;}
        }
        public ObjectId LockedTutorialNameText
        {
            get {return m_lockedTutorialNameText;}
        }
        public ObjectId LockedNPCQuoteText
        {
            get {return m_lockedNPCQuoteText;}
        }
        public ObjectId LockedNPCNameText 
        {
            get {return m_lockedNPCNameText;}
        }
        /// <summary>
        /// Backed by m_npcLockedDescriptionText, whose name puts the words in a different order.
        /// </summary>
        public ObjectId LockedNPCDescriptionText
        {
            get {return m_npcLockedDescriptionText;}
        }
        /// <summary>
        /// Backed by m_tutorialLockedDescriptionText.
        /// </summary>
        public ObjectId LockedTutorialDescriptionText
        {
            get {return m_tutorialLockedDescriptionText;}
        }
        public Material LockedNPCMaterial
        {
            get {return m_lockedNPCImageMaterial;}
        }
    }
}
