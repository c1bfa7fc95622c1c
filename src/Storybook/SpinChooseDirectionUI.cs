/*
 * Keeps this UI in world space above the wheel's formation, recomputing its position every frame
 * while active, so SetWheelModule must be called before Show or the first Update.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Storybook
{
    public class SpinChooseDirectionUI : MonoBehaviour
    {
        [Tooltip("Offset, relative to the wheel top position, where to show the Spin direction UI")]
        public Vector3 offset;

        private WheelModule m_wheelModule;

        private Vector3 m_spinDirectionPosition;

        public void SetWheelModule(WheelModule wheelModule) {
            m_wheelModule = wheelModule;
        }

        public void Show()
        {
            // Positioning before activation keeps the first visible frame from showing a stale
            // spot.
            UpdateChooseDirection();
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        void Start()
        {
        }

        void Update()
        {
            UpdateChooseDirection();
        }

        void UpdateChooseDirection() {
            Vector3 wheelFormationPos = m_wheelModule.Formation.GetFormationPosition();
            // Doubling the radius lifts the UI a full diameter above the formation point; a radius
            // of 1.5 gives 3 units.
            float wheelCharaRadius = m_wheelModule.GetCharaRadius() * 2;
            m_spinDirectionPosition.Set(wheelFormationPos.x, wheelFormationPos.y + wheelCharaRadius, wheelFormationPos.z);
            // The offset is added unrotated, along world axes.
            m_spinDirectionPosition += offset;
            transform.position = m_spinDirectionPosition;
        }

    }
}
