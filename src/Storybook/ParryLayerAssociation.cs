using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Names of the parry layers, shown as the labels of BitMask fields marked with it.
    /// </summary>
    [CreateAssetMenu(fileName = "ParryLayer", menuName = "CustomBitMask/ParryLayer", order = 1)]
    public class ParryLayerAssociation : LayerAssociation
    {
        [Header("All Parry layers names")]
        public List<string> ParryLayersNames = new List<string>();

        public override List<string> GetLayerNames()
        {
            return ParryLayersNames;
        }
    }
}
