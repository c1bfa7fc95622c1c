/*
 * A ScriptableObject listing the hero entries of the brigade menu. Heroes hands out the list
 * itself rather than a copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(menuName = "MenuDB/BrigadeUI")]
    public class BrigadeUI_DB : ScriptableObject
    {
        [SerializeField]
        private List<BrigadeHeroUI_DB> m_heroes = new List<BrigadeHeroUI_DB>();

        public List<BrigadeHeroUI_DB> Heroes
        {
            get {return m_heroes;}
        }
    }    
}
