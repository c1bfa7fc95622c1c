using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// The physics layers of each character group.
    /// </summary>
    [CreateAssetMenu(fileName = "LayerGroupDB", menuName = "GameDB/LayerGroup", order = 1)]
    public class LayerGroupDB : ScriptableObject
    {
        [SerializeField]
        private List<GroupLayer> m_groupLayers = new List<GroupLayer>();

        /// <summary>
        /// The layers of the first entry for the group; an empty mask when the group has none.
        /// </summary>
        public LayerMask GetLayerByGroup(CharacterGroup group)
        {
            foreach (GroupLayer groupLayer in m_groupLayers)
            {
                if (groupLayer.group == group)
                {
                    return groupLayer.layer;
                }
            }

            Debug.LogWarningFormat("LayerGroupDB: no layer for the group {0}.", group.ToString());
            return 0;
        }
    }
}
