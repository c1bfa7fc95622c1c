/*
 * Holds three GibsParams slots, head, body and secondary, each created at construction. It runs in
 * edit mode and has no methods.
 */
using UnityEngine;

namespace Storybook
{
    [ExecuteInEditMode]
    public class EnemyGibSelector : MonoBehaviour
    {
        public GibsParams HeadGib = new GibsParams();
        public GibsParams BodyGib = new GibsParams();
        public GibsParams SecondaryGib = new GibsParams();
    }
}
