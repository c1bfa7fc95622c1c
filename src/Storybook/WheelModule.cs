/*
 * Exposes wheel readings, radius, spin charge, spin and wall-jump state, and blurred character
 * assets, to users of the formation module by delegating to the wheel's configuration and
 * controller.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class WheelModule : FormationModule
    {
        [NonSerialized]
        private WheelFormation m_wheelFormation;

        [NonSerialized]
        private WheelConfiguration m_wheelConfiguration;

        [NonSerialized]
        private WheelSpinLogic m_wheelSpinLogic;

        [NonSerialized]
        private WheelWallJump m_wheelWallJump;
        
        [NonSerialized]
        private IdAssetLink m_blurredCharaList;

        public WheelFormation WheelFormation
        {
            get { return m_wheelFormation; }
        }

        public override void SetProperFormation(IFormation formation)
        {
            // Reads the inherited m_formation, not the argument, so that field must be set first;
            // both spin and wall-jump logic come from the WheelController.
            m_wheelFormation = m_formation as WheelFormation;
            m_wheelConfiguration = m_formation.GetFormationConfiguration() as WheelConfiguration;
            m_wheelSpinLogic = (m_wheelFormation.GetFormationController() as WheelController).wheelSpinLogic;
            m_wheelWallJump = (m_wheelFormation.GetFormationController() as WheelController).wallJumpLogic;
        }

        public float GetRadius()
        {
            return m_wheelConfiguration.GetRadius();
        }

        public float GetCharaRadius()
        {
            return m_wheelConfiguration.GetCharaRadius();
        }

        public float GetSpinChargePercentage()
        {
            return m_wheelSpinLogic.GetChargingPercentate();
        }

        public float GetSpinAngularSpeedPercentage()
        {
            // Reports whichever of spin and wall jump is turning faster, so either move drives the
            // value.
            var value = Mathf.Max(
                m_wheelSpinLogic.GetSpinAngularSpeedPercentage(),
                m_wheelWallJump.GetSpinAngularSpeedPercentage());
            return value;
        }

        public bool IsSpinActive
        {
            get { return m_wheelSpinLogic.IsSpinActive; }
        }

        public bool IsWallJumpActive
        {
            get { return m_wheelWallJump.IsWallJumpActive; }
        }
        
        /// <summary>
        /// m_blurredCharaList stays null until SetBlurredCharaList runs; HasBlurredCharaList lets
        /// callers check before this lookup.
        /// </summary>
        public GameObject GetBlurredCharaById(ObjectId charaId)
        {
            return m_blurredCharaList.GetAssetById(charaId);
        }
        
        public void SetBlurredCharaList(IdAssetLink idAssetLink)
        {
            m_blurredCharaList = idAssetLink;
        }

        public bool HasBlurredCharaList()
        {
            return m_blurredCharaList != null;
        }
    }
}
