/*
 * Adds spin and wall-jump effects to a wheel formation alongside the inherited teleport and
 * last-chance effects. InitializeVariables reads the wheel body and radius on every call, and
 * subscribes to the spin, wall-jump and teleport events only on the first call. A CHARGING event
 * from either logic spawns a circle effect at the wheel center and a smoke effect near the wheel's
 * lowest point. SPINNING or EXITING stops both animations. Update keeps the circle on the wheel
 * and, during an active spin, moves and turns the smoke with it.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class WheelEffectInput : FormationEffectInput
    {
        /// <summary>
        /// The body and radius are re-read on every InitializeVariables call, recreate calls
        /// included, so the effects use the current wheel configuration.
        /// </summary>
        private Rigidbody2D m_wheelBody;

        private float m_radius;

        /// <summary>
        /// The controller is stored only on the first InitializeVariables call, and Update reads
        /// its spin logic each frame.
        /// </summary>
        [NonSerialized]
        private WheelController m_wheelController;

        /// <summary>
        /// The circle and smoke fields are shared by the spin and wall-jump handlers and hold the
        /// most recently spawned effects. They are never reset to null here.
        /// </summary>
        private GameObject m_spinCircleEffect;

        private GameObject m_spinSmokeEffect;

        private ListenerMethod<WheelSpinLogic.SpinState> m_spinEventMethod;

        private ListenerMethod<WheelWallJump.WallJumpState> m_wallJumpEventMethod;
        private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod;

        public ObjectId spinCircleEffectId = new ObjectId("Spin circle effect Id", ObjectId.Usage.Animator);

        public ObjectId spinSmokeEffectId = new ObjectId("Spin smoke effect Id", ObjectId.Usage.Animator);


        public WheelEffectInput() : base()
        {
            m_spinEventMethod = new ListenerMethod<WheelSpinLogic.SpinState>(SpinEvent);
            m_wallJumpEventMethod = new ListenerMethod<WheelWallJump.WallJumpState>(WallJumpEvent);
            m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent);
        }


        public override void InitializeVariables(bool recreateFormation)
        {
            base.InitializeVariables(recreateFormation);

            WheelConfiguration wheelConfiguration = m_formationModule.Formation.GetFormationConfiguration() as WheelConfiguration;
            m_wheelBody = wheelConfiguration.GetWheelBody();
            m_radius = wheelConfiguration.GetRadius();

            if (!recreateFormation)
            {
                m_wheelController = m_formationModule.Formation.GetFormationController() as WheelController;
                m_wheelController.wheelSpinLogic.SubscribeToWheelSpinStateEvent(m_spinEventMethod);
                m_wheelController.wallJumpLogic.SubscribeToWheelWallJumpStateEvent(m_wallJumpEventMethod);
                m_wheelController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
            }
        }


        public override void Update()
        {
            if (m_spinCircleEffect != null)
                m_spinCircleEffect.transform.position = m_wheelBody.position;
            // Smoke is moved only while the spin logic reports an active spin; otherwise it stays
            // where it was last placed.
            if (m_spinSmokeEffect != null && m_wheelController.wheelSpinLogic.IsSpinActive)
            {
                Vector2 position;
                Quaternion rotation;
                ComputeSpinSmokePositionAndRotation(out position, out rotation);
                m_spinSmokeEffect.transform.position = position;
                m_spinSmokeEffect.transform.rotation = rotation;
            }
        }


        private void SpinEvent(WheelSpinLogic.SpinState spinState)
        {
            switch (spinState)
            {
                case WheelSpinLogic.SpinState.CHARGING:
                {
                    // Mathf.Sign gives 1 for zero or positive and -1 for negative angular
                    // velocity, and the scale x is multiplied by its negative. So an angular
                    // velocity of 200 turns a scale x of 1 into -1, while -200 leaves it at 1.
                    float spinSign = Mathf.Sign(m_wheelBody.angularVelocity);
                    m_spinCircleEffect = EffectSystem.Instance.SpawnOLOGfxEffect(spinCircleEffectId, m_wheelBody.position, Quaternion.identity);
                    Vector3 scaling = m_spinCircleEffect.transform.localScale;
                    scaling.x *= -spinSign;
                    m_spinCircleEffect.transform.localScale = scaling;

                    Vector2 position;
                    Quaternion rotation;
                    ComputeSpinSmokePositionAndRotation(out position, out rotation);
                    m_spinSmokeEffect = EffectSystem.Instance.SpawnOLOGfxEffect(spinSmokeEffectId, position, rotation);
                    scaling = m_spinSmokeEffect.transform.localScale;
                    scaling.x *= -spinSign;
                    m_spinSmokeEffect.transform.localScale = scaling;
                }
                break;
                case WheelSpinLogic.SpinState.SPINNING:
                case WheelSpinLogic.SpinState.EXITING:
                {
                    // SPINNING and EXITING both stop the circle and smoke effects spawned at
                    // CHARGING.
                    OLOGfxEffect ologfxEffect = m_spinCircleEffect.GetComponent<OLOGfxEffect>();
                    ologfxEffect.StopAnimation();

                    ologfxEffect = m_spinSmokeEffect.GetComponent<OLOGfxEffect>();
                    ologfxEffect.StopAnimation();
                }
                break;
            }
        }

        private void WallJumpEvent(WheelWallJump.WallJumpState wallJumpState)
        {
            switch (wallJumpState)
            {
                case WheelWallJump.WallJumpState.CHARGING:
                    {
                        float spinSign = Mathf.Sign(m_wheelBody.angularVelocity);
                        m_spinCircleEffect = EffectSystem.Instance.SpawnOLOGfxEffect(spinCircleEffectId, m_wheelBody.position, Quaternion.identity);
                        Vector3 scaling = m_spinCircleEffect.transform.localScale;
                        scaling.x *= -spinSign;
                        m_spinCircleEffect.transform.localScale = scaling;

                        Vector2 position;
                        WheelFormation wheelFormation = m_formationModule.Formation as WheelFormation;
                        ComputeWallJumpSmokePosition(wheelFormation, out position);
                        // Wall-jump smoke is turned a quarter turn about z and mirrored on y when
                        // the formation is on a left wall.
                        m_spinSmokeEffect = EffectSystem.Instance.SpawnOLOGfxEffect(spinSmokeEffectId, position, Quaternion.Euler(0.0f, 0.0f, 90.0f));
                        scaling = m_spinSmokeEffect.transform.localScale;
                        scaling.y *= (wheelFormation.IsOnWallLeft()) ? -1.0f : 1.0f;
                        m_spinSmokeEffect.transform.localScale = scaling;
                    }
                    break;
                case WheelWallJump.WallJumpState.SPINNING:
                case WheelWallJump.WallJumpState.EXITING:
                    {
                        OLOGfxEffect ologfxEffect = m_spinCircleEffect.GetComponent<OLOGfxEffect>();
                        ologfxEffect.StopAnimation();

                        ologfxEffect = m_spinSmokeEffect.GetComponent<OLOGfxEffect>();
                        ologfxEffect.StopAnimation();
                    }
                    break;
            }
        }


        private void ComputeSpinSmokePositionAndRotation(out Vector2 position, out Quaternion rotation)
        {
            // Starts from the wheel's lowest point, one radius below the center. For example,
            // center (3, 2) and radius 0.5 give (3, 1.5) before rotation.
            position = m_wheelBody.position;
            position.y -= m_radius;

            float angle = m_formationModule.Formation.GetAvgCharaGroundAngle();
            // That point is rotated around the wheel center by the characters' average ground
            // angle, and the smoke is rotated by the same angle about z.
            position = MathUtility.RotatePointAroundPivot(position, m_wheelBody.position, angle);
            rotation = Quaternion.Euler(0, 0, angle);
        }

        private void ComputeWallJumpSmokePosition(WheelFormation wheelFormation, out Vector2 position)
        {
            position = m_wheelBody.position;
            position.y -= m_radius;

            // For wall jumps, the lowest point is turned by -90 on a left wall and by 90
            // otherwise, in place of the ground angle.
            float angle = (wheelFormation.IsOnWallLeft()) ? -90.0f : 90.0f;
            position = MathUtility.RotatePointAroundPivot(position, m_wheelBody.position, angle);
        }
    }
}
