/*
 * Scene references that an enemy spawner copies into a spawned enemy's FSMs: a search area, an
 * attack area and ordered patrol points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class EnemyConfig : MonoBehaviour
    {
        public GameObject SearchArea = null;
        public GameObject AttackArea = null;
        public List<GameObject> PatrolPointList = new List<GameObject>();

    } // EnemyConfig

} // Storybook
