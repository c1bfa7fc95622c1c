/*
 * Holds a serialized list of GibsParams on a GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class EnemyGibArray : MonoBehaviour
    {
        public List<GibsParams> gibParamsList;
    }
}
