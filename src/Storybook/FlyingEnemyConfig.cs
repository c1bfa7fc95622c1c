/*
 * Scene references and values that FlyingEnemySpawner writes into a flying enemy's FSMs; the
 * headers group the fields by the FSM that receives them.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    public class FlyingEnemyConfig : MonoBehaviour
    {
        [Header("FSM simpleCoordinator")]
        public GameObject searchingArea = null;
        [Header("FSM flyPatrolPath")]
        public GameObject path = null;
        [Header("FSM flyingAttack")]
        public GameObject chasingHeight = null;
        public float chasingHeightOffsetMin;
        public float chasingHeightOffsetMax;
        public GameObject attackArea = null;
    }

} // Storybook
