/*
 * A ScriptableObject asset holding one hero's menu data. It stores an id and localized text ids
 * for the name, quote and description. It also holds a large image, an animator trigger name and
 * the hero's list of skill action entries. Everything is exposed through read-only properties, but
 * SkillActions returns the serialized list itself, so callers that change it change the asset's
 * data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Created from the editor's asset menu under MenuDB/BrigadeHeroUI.
    /// </summary>
    [CreateAssetMenu(menuName = "MenuDB/BrigadeHeroUI")]
    public class BrigadeHeroUI_DB : ScriptableObject
    {
        [SerializeField]
        private ObjectId m_id;
        [SerializeField]
        private ObjectId m_nameTextId;
        [SerializeField]
        private ObjectId m_quoteTextId;
        [SerializeField]
        private ObjectId m_descriptionTextId;
        [SerializeField]
        private Sprite m_bigImage;
        /// <summary>
        /// Stored as a plain string, so it must match a trigger name on whichever Animator consumes
        /// it.
        /// </summary>
        [SerializeField]
        private string m_animatedCharTrigger;
        [SerializeField]
        private List<SkillActionUI_DB> m_skillsActions = new List<SkillActionUI_DB>();

        public ObjectId Id
        {
            get {return m_id;}
        }
        public List<SkillActionUI_DB> SkillActions
        {
            get {return m_skillsActions;}
        }
        public ObjectId NameTextId 
        {
            get {return m_nameTextId;}
        }
        public ObjectId QuoteTextId
        {
            get {return m_quoteTextId;}
        }
        public ObjectId DescriptionTextId 
        {
            get {return m_descriptionTextId;}
        }
        public Sprite BigImage
        {
            get {return m_bigImage;}
        }
        public string AnimatedCharTrigger
        {
            get {return m_animatedCharTrigger;}
        }
    }
}
