/*
 * Places a bar gauge above a wheel module's formation and fills it every frame with that module's
 * spin charge percentage. SetWheelModule must be called before the first Update, because Update
 * and UpdateBarGauge read the module without a null check. Start takes the BarGauge that
 * RequireComponent guarantees.
 */
using UnityEngine;

namespace Storybook
{
    [RequireComponent(typeof(BarGauge))]
    public class SpinChargingUI : MonoBehaviour
    {
        // STATUS & REFERENCES
        [Tooltip("Offset, relative to the wheel top position, where to show the Spin UI bar gauge")]
        public Vector3 offset = new Vector3();
        private BarGauge m_barGauge = null;
        private WheelModule m_wheelModule = null;
        /// <summary>
        /// Rebuilt in full on each UpdateBarGauge call before the offset is added.
        /// </summary>
        private Vector3 m_barGaugePosition;

        ///////////////////////////////
        //   SETUP & INITIALISATION  //
        ///////////////////////////////
        public void SetWheelModule(WheelModule wheelModule)
        {
            m_wheelModule = wheelModule;
        }

        ///////////////////////////////
        //         PUBLIC API        //
        ///////////////////////////////
        public void Show()
        {
            // The gauge is null until Start has run, so before that Show only activates the
            // object.
            if (m_barGauge != null)
            {
                UpdateBarGauge(0f);
            }
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        ///////////////////////////////
        //        INTERNAL FLOW      //
        ///////////////////////////////
        private void Start()
        {
            m_barGauge = GetComponent<BarGauge>();
            m_barGaugePosition = Vector3.zero;
        }

        private void Update()
        {
            UpdateBarGauge(m_wheelModule.GetSpinChargePercentage());
        }

        private void UpdateBarGauge(float fillPercentage)
        {
            Vector3 formationPosition = m_wheelModule.Formation.GetFormationPosition();
            // For example, a radius of 0.5 and a formation y of 1 put the gauge at y 2 before the
            // offset is added.
            float diameter = m_wheelModule.GetCharaRadius() * 2;
            m_barGaugePosition.Set(formationPosition.x, formationPosition.y + diameter, formationPosition.z);
            m_barGaugePosition += offset;
            m_barGauge.transform.position = m_barGaugePosition;
            m_barGauge.CurrentFillPercentage = fillPercentage;
        }
    }
}
