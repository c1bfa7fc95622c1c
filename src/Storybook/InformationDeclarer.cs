using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Lets a character tell its allies what it knows. The IsInformationDeclared action looks
    /// for declarers inside an area, filters them by tag and checks their declarations.
    /// </summary>
    public class InformationDeclarer : MonoBehaviour
    {
        [Tooltip("Tag the searching action can filter on")]
        public new ObjectId tag = new ObjectId("Declarer Tag", ObjectId.Usage.Animator);

        [Tooltip("Information this character declares")]
        public List<ObjectId> Declarations = new List<ObjectId>();
    }
}
