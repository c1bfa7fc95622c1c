using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Editor class used to link sectors with their name texts.
    /// 
    /// To create a instance of this class use the editor Editor -> MenuDB -> SectorNameUI
    /// </summary>
    [CreateAssetMenu(menuName = "MenuDB/SectorNameUI")]
    public class SectorNameUI_DB : ScriptableObject
    {
        /// <summary>
        /// Key used by MenuDB.FindSectorNameById.
        /// </summary>
        [SerializeField] ObjectId m_sectorNameId = default;
        [SerializeField] ObjectId m_sectorNameTextId = default;

        public ObjectId Id { get { return m_sectorNameId; } }
        public ObjectId SectorNameText { get { return m_sectorNameTextId; } }
    }
}
