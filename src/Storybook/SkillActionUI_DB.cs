/*
 * An editor asset that holds one skill action's UI data: its icons, preview movie, localized text
 * ids and whether it can be bought. All of it is exposed read-only.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(menuName = "MenuDB/SkillActionUI")]
    public class SkillActionUI_DB : ScriptableObject
    {        
        [SerializeField] ObjectId m_id = default;
        [SerializeField] Sprite m_smallIcon = default;
        [SerializeField] Sprite m_smallLockedIcon = default;
        [SerializeField] StreamingAssetReference m_previewMovie = default;
        [SerializeField] ObjectId m_nameTextId = default;
        [SerializeField] ObjectId m_heroNameTextId = default;
        [SerializeField] ObjectId m_descriptionTextId = default;
        [SerializeField] bool m_buyable = false;
        [SerializeField] ObjectId m_unlockDescriptionTextId = default;

        public ObjectId Id { get { return m_id; } }
        public Sprite SmallIcon            { get { return m_smallIcon; } }
        public Sprite SmallLockedIcon      { get { return m_smallLockedIcon; } }
        /// <summary>
        /// The path is resolved through the streaming asset reference each time the property is
        /// read.
        /// </summary>
        public string PreviewMovieURL      { get { return m_previewMovie.AbsolutePath; } }
        public ObjectId NameTextId         { get { return m_nameTextId; } }
        public ObjectId HeroNameTextId     { get { return m_heroNameTextId; } }
        public ObjectId DescriptionTextId  { get { return m_descriptionTextId; } }
        public ObjectId UnlockDescriptionTextId { get { return m_unlockDescriptionTextId; } }
        /// <summary>
        /// Defaults to false unless set on the asset.
        /// </summary>
        public bool IsBuyable              { get { return m_buyable; } }
    }
}
