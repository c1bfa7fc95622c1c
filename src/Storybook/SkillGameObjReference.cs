/*
 * Holds one Inspector-set SkillGameObj reference and has no behavior.
 */
using UnityEngine;

namespace Storybook
{
    public class SkillGameObjReference : MonoBehaviour
    {
        [Tooltip("The reference to the SkillGameObj")]
        public SkillGameObj skillGameObj;
    }
}
