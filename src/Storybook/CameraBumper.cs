/*
 * Carries inspector-set flags for four edge directions and two smoothing modes; it has no
 * behaviour, and nothing here reads the flags.
 */
using UnityEngine;

namespace Storybook
{
    public class CameraBumper : MonoBehaviour
    {
        [Header("Direction flag")]
        public bool top;
        public bool bottom;
        public bool left;
        public bool right;

        [Header("Smoothing flag")]
        public bool useTimeSmoothing;
        public bool useDistanceSmoothing;
    }
}
