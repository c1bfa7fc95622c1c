/*
 * Stores camera projection, size, clip-plane, offset and transition settings, plus event paths for
 * activation, deactivation and toggling, as plain public fields; the component has no behaviour,
 * so whatever reads these values lives outside it.
 */
using UnityEngine;

namespace Storybook
{
    public class CameraSettingsTrigger : MonoBehaviour
    {
        public bool forceDeviceSize;

        public bool perspective;
        public float fov;
        public float zoom;

        public int width;
        public int height;

        public float nearPlane;
        public float farPlane;

        public float offsetX;
        public float offsetY;

        public bool activateOnEvent;
        public string activationEventPath;
        public string deactivationEventPath;
        public string toggleEventPath;

        public string equation;
        public string easing;
        public float duration;
    }
}
