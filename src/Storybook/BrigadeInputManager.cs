/*
 * Turns raw input from the shared InputReader into per-frame movement values and action flags for
 * the brigade, which other components read through the public properties. Each frame, Update runs
 * a fixed sequence of Check methods that overwrite those values. The order matters: CheckAttack
 * reuses the axes stored by CheckMovements, and the spin, testudo and comet checks each push a
 * list of action ids to the reader when they fire. Timed activations go through
 * AxisButtonTimedInteraction objects, which receive a condition, a button state and the frame's
 * delta time. A full lock, set in Awake and cleared when the level finishes loading, stops all
 * reading. The brigade-action lock zeroes the outputs and leaves only interaction polling running,
 * while UpdatePortalInteraction is called separately to turn the page axis into one-call next or
 * previous pulses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Only one instance may exist, and it is published through the static Instance property.
    /// </summary>
    public class BrigadeInputManager : MonoBehaviour
    {
        [Header("JumpDown settings")]
        public FormationManager formationManager = null;
        public LayerMask oneWayLayer;

        [Range(-1.0f, 0.0f)]
        [Tooltip("Threshold to activate the jump down action")]
        public float verticalThreshold = 0.0f;

        [Header("Time freezing")]
        [Tooltip("Threshold on horizontal input to shoot the freezing bullet")]
        [Range(0.0f, 1.0f)]
        public float horizontalTimeFreezingThreshold = 0.7f;

        [Header("Dash")]
        [Tooltip("Threshold on horizontal input to activate the dash action")]
        [Range(0.0f, 1.0f)]
        public float horizontalDashThreshold = 0.7f;

        [Header("Teleport")]
        [Tooltip("Threshold on horizontal input to activate the teleport action")]
        [Range(0.0f, 1.0f)]
        public float horizontalTeleportThreshold = 0.7f;

        [Tooltip("Threshold on vertical input to activate the teleport action")]
        [Range(0.0f, 1.0f)]
        public float verticalTeleportThreshold = 0.7f;

        [Header("Testudo")]
        [Range(-1.0f, 0f)]
        [Tooltip("Threshold on vertical input to activate the testudo action")]
        public float verticalTestudoThreshold = 0.0f;
        public AxisButtonTimedInteraction testudoTimedInteraction = null;
        /// <summary>
        /// These are the action ids handed to the reader while testudo is active. The list is
        /// filled once in Awake.
        /// </summary>
        private List<int> mTestudoEnabledActionMappings = new List<int>();

        [Header("Comet")]
        [Tooltip("Threshold on vertical input to activate the comet action")]
        [Range(-1.0f, 0.0f)]
        public float verticalCometThreshold = 0.0f;
        public AxisButtonTimedInteraction cometTimedInteraction = null;
        private List<int> mCometEnabledActionMappings = new List<int>();
        /// <summary>
        /// These action ids are handed to the reader while a wheel spin is active: the spin axis
        /// and Horizontal.
        /// </summary>
        private List<int> mWheelSpinEnabledActionMappings = new List<int>();

        [Header("Portal")]
        [Range(0, 1)]
        public float portalSelectPageThreshold = 0.0f;

        // RUNTIME
        [Header("RunTime values")] [SerializeField] private float m_vertical = 0.0f;
        public float Vertical { get { return m_vertical; } set { m_vertical = value; } }
        [SerializeField] private float m_horizontal = 0.0f;
        public float Horizontal { get { return m_horizontal; } set { m_horizontal = value; } }
        [SerializeField] private float m_jump = 0.0f;
        public float Jump { get { return m_jump; } set { m_jump = value; } }
        /// <summary>
        /// The two teleport activations hold -1, 0 or +1: the sign of the teleport axis while a
        /// teleport fires, and 0 otherwise.
        /// </summary>
        [SerializeField] private float m_horizontalTeleportActivation = 0.0f;
        [SerializeField] private float m_verticalTeleportActivation = 0.0f;

        [SerializeField] private bool m_jumpDown = false;
        public bool JumpDown { get { return m_jumpDown; } set { m_jumpDown = value; } }

        [SerializeField] private bool m_normalAttack = false;
        public bool NormalAttack { get { return m_normalAttack; } set { m_normalAttack = value; } }

        [SerializeField] private bool m_cannonAttack = false;
        public bool CannonAttack { get { return m_cannonAttack; } set { m_cannonAttack = value; } }

        [SerializeField] private bool m_columnActivation = false;
        public bool ColumnActivation { get { return m_columnActivation; } set { m_columnActivation = value; } }

        [SerializeField] private bool m_lineActivation = false;
        public bool LineActivation { get { return m_lineActivation; } set { m_lineActivation = value; } }

        [SerializeField] private bool m_standardActivation = false;
        public bool StandardActivation { get { return m_standardActivation; } set { m_standardActivation = value; } }

        [SerializeField] private bool m_wheelActivation = false;
        public bool WheelActivation { get { return m_wheelActivation; } set { m_wheelActivation = value; } }

        [SerializeField] private bool m_testudoActivation = false;
        public bool TestudoActivation { get { return m_testudoActivation; } set { m_testudoActivation = value; } }

        [SerializeField] private bool m_timeFreezingActivation = false;
        public bool TimeFreezingActivation { get { return m_timeFreezingActivation; } set { m_timeFreezingActivation = value; } }

        [SerializeField] private bool m_pullPushActivation = false;
        public bool PullPushActivation { get { return m_pullPushActivation; } set { m_pullPushActivation = value; } }

        [SerializeField] private bool m_spinActivation = false;
        public bool SpinActivation { get { return m_spinActivation; } set { m_spinActivation = value; } }

        [SerializeField] private bool m_dashActivation = false;
        public bool DashActivation { get { return m_dashActivation; } set { m_dashActivation = value; } }

        public float HorizontalTeleportActivation { get { return m_horizontalTeleportActivation; } set { m_horizontalTeleportActivation = value; } }
        public float VerticalTeleportActivation { get { return m_verticalTeleportActivation; } set { m_verticalTeleportActivation = value; } }

        [SerializeField] private bool m_cometActivation = false;
        public bool CometActivation { get { return m_cometActivation; } set { m_cometActivation = value; } }

        [SerializeField] private bool m_wallJumpActivation = false;
        public bool WallJumpActivation { get { return m_wallJumpActivation; } set { m_wallJumpActivation = value; } }

        [SerializeField] private bool m_interaction = false;
        public bool Interaction { get { return m_interaction; } set { m_interaction = value; } }

        [SerializeField] private bool m_interactionAreaActive = false;
        public bool InteractionAreaActive { get { return m_interactionAreaActive; } set { m_interactionAreaActive = value; } }

        [SerializeField] private bool m_interactionDisabled = false;
        public bool InteractionDisabled { get { return m_interactionDisabled; } set { m_interactionDisabled = value; } }

        [SerializeField] private bool m_bersekerActivation = false;
        public bool BersekerActivation { get { return m_bersekerActivation; } set { m_bersekerActivation = value; } }

        [SerializeField] private bool m_mermanSongActivation = false;
        public bool MermanSongActivation { get { return m_mermanSongActivation; } set { m_mermanSongActivation = value; } }

        [SerializeField] private bool m_closePortalAction = false;
        public bool ClosePortalAction { get { return m_closePortalAction; } set { m_closePortalAction = value; } }

        [SerializeField] private bool m_portalSelectNext = false;
        public bool PortalSelectNext { get { return m_portalSelectNext; } set { m_portalSelectNext = value; } }

        [SerializeField] private bool m_portalSelectPrev = false;
        public bool PortalSelectPrev { get { return m_portalSelectPrev; } set { m_portalSelectPrev = value; } }

        [Header("Settings for Elevator Cannon activation")]
        public float elevatorCannonToleranceOnXAxis = 0.3f;
        public float elevatorCannonMinYAxis = 0.4f;

        private static BrigadeInputManager s_inputManagerInstance;
        private InputReader m_inputReader;
        /// <summary>
        /// This is true when the down-jump check touched a one-way layer last frame, and it limits
        /// JumpDown to a single frame per press.
        /// </summary>
        private bool m_jumpDownInPreviousFrame = false;

        /// <summary>
        /// The brigade-action lock skips every action check in Update except CheckInteraction. The
        /// full lock skips Update entirely and also UpdatePortalInteraction.
        /// </summary>
        private bool m_isBrigadeActionsLocked = false;
        private bool m_fullLock;

        /// <summary>
        /// These latches record that the page axis is already held past the threshold, so a held
        /// stick pages only once.
        /// </summary>
        private bool m_portalSelectPrevPage;
        private bool m_portalSelectNextPage;

        private void Awake()
        {
            // The mapping lists are built here so they are ready before any Update can push them
            // to the reader.
            InitSpecialActionMappingId();

            testudoTimedInteraction.Reset();
            cometTimedInteraction.Reset();

            timeFreezingTimedInteraction.Reset();
            dashTimedInteraction.Reset();
            teleportTimedInteraction.Reset();


            // A second instance destroys its own component and throws. The exception ends Awake,
            // so the duplicate never takes the static slot, sets the lock or subscribes to level
            // loading.
            if (s_inputManagerInstance != null && s_inputManagerInstance != this)
            {
                Destroy(this);
                throw new System.Exception("An instance of this singleton already exists.");
            }


            // Input stays fully locked until LevelSystem reports that loading has finished and
            // LoadCallback clears the lock.
            SetFullLock(true);
            s_inputManagerInstance = this;

            LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
        }

        /// <summary>
        /// This callback releases the full lock and unsubscribes itself, so it acts on only one
        /// load completion.
        /// </summary>
        public void LoadCallback()
        {
            SetFullLock(false);
            LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
        }

        public static BrigadeInputManager Instance
        {
            get { return s_inputManagerInstance; }
        }

        private void OnDestroy()
        {
            // Clears the static slot only when this instance is the one stored in it, so the
            // duplicate destroyed in Awake leaves it alone.
            if (s_inputManagerInstance == this)
            {
                s_inputManagerInstance = null;
            }
        }

        private void Start()
        {
            ResetInputManager();
            // The reader is cached here, after Awake. Update and every Check method read input
            // through it.
            m_inputReader = InputReader.Instance;
        }

        /// <summary>
        /// Locking zeroes the outputs because Update stops refreshing them while locked, and
        /// consumers would otherwise keep seeing the last values. TimeFreezingActivation is not
        /// part of ResetInputManager, so it is cleared here separately.
        /// </summary>
        public void LockBrigadeActions(bool bLock)
        {
            m_isBrigadeActionsLocked = bLock;
            if (m_isBrigadeActionsLocked)
            {
                ResetInputManager();
                TimeFreezingActivation = false;
            }
        }
        
        public void SetFullLock(bool fullLock)
        {
            m_fullLock = fullLock;
        }

        public void UpdatePortalInteraction()
        {
            // The three outputs are cleared before the lock test, so each one is true for at most
            // one call and all are false while fully locked.
            ClosePortalAction = false;
            PortalSelectNext = false;
            PortalSelectPrev = false;

            if (m_fullLock)
            {
                return;
            }

            ClosePortalAction = m_inputReader.GetButtonDown(InputConsts.Action.PortalClose);

            float vertical = m_inputReader.GetAxis(InputConsts.Action.PortalSelectPage);
            // The page axis is edge-detected. With a threshold of 0.2, an axis of 0.5 sets
            // PortalSelectNext on the first call. Holding 0.5 on the next call gives false because
            // the latch is set. Returning inside ±0.2 clears both latches so the next push pages
            // again, and pushing the other way clears the opposite latch directly.
            if (vertical > portalSelectPageThreshold)
            {
                m_portalSelectPrevPage = false;
                if (!m_portalSelectNextPage)
                {
                    m_portalSelectNextPage = true;
                    PortalSelectNext = true;
                }
            }
            else if (vertical < -portalSelectPageThreshold)
            {
                m_portalSelectNextPage = false;
                if (!m_portalSelectPrevPage)
                {
                    m_portalSelectPrevPage = true;
                    PortalSelectPrev = true;
                }
            }
            else
            {
                m_portalSelectPrevPage = false;
                m_portalSelectNextPage = false;
            }
        }

        private void Update()
        {
            // Without an active formation nothing is read, because several checks query that
            // formation.
            if (m_fullLock || formationManager.GetActiveFormation() == null)
            {
                return;
            }

            if (!m_isBrigadeActionsLocked)
            {
                // Spin, testudo and comet each push their mapping list when they fire. In this
                // order, the comet list is the last one pushed if more than one fires in the same
                // frame.
                CheckSpinActivation();
                CheckTestudoActivation(Time.deltaTime);
                CheckCometActivation(Time.deltaTime);
                CheckTimeFreezingActivation(Time.deltaTime);
                CheckPullPushActivation();
                CheckDashActivation(Time.deltaTime);
                CheckTeleportActivation(Time.deltaTime);
                // CheckMovements must run before CheckAttack, which reads the Vertical and
                // Horizontal values stored here.
                CheckMovements();
                CheckWallJumpActivation();
                CheckBersekerActivation();
                CheckMermanSongActivation();
                CheckFormationActivation();
                CheckAttack();
            }
            // Interaction is polled even while brigade actions are locked.
            CheckInteraction();
        }

        void CheckMovements()
        {
            Vertical = m_inputReader.GetAxis(InputConsts.Action.Vertical);
            Horizontal = m_inputReader.GetAxis(InputConsts.Action.Horizontal);
            Jump = m_inputReader.GetAxis(InputConsts.Action.Jump);

            JumpDown = false;

            bool checkOneWayTile = false;
            // A down-jump needs the vertical axis below -0.8, a jump input, and the formation
            // trigger touching the one-way layer. JumpDown is true only on the first such frame;
            // while the press is held, m_jumpDownInPreviousFrame keeps it false.
            if (Vertical < -0.8f && Jump > 0)
            {
                IFormation activeFormation = formationManager.GetActiveFormation();
                Collider2D formationInteractor = activeFormation.GetFormationTrigger();
                checkOneWayTile = formationInteractor.IsTouchingLayers(oneWayLayer);

                JumpDown = m_jumpDownInPreviousFrame ? false : checkOneWayTile;
            }

            // Jump is zeroed on every frame where the one-way check succeeds, so a down-jump press
            // never also reads as a normal jump. This holds even on the held frames where JumpDown
            // is false.
            Jump = checkOneWayTile ? 0.0f : Jump;
            m_jumpDownInPreviousFrame = checkOneWayTile;
        }

        void CheckFormationActivation()
        {
            ColumnActivation = m_inputReader.GetButtonDown(InputConsts.Action.ColumnActivation);
            LineActivation = m_inputReader.GetButtonDown(InputConsts.Action.LineActivation);
            StandardActivation = m_inputReader.GetButtonDown(InputConsts.Action.StandardActivation);
            WheelActivation = m_inputReader.GetButtonDown(InputConsts.Action.WheelActivation);
        }

        void CheckTestudoActivation(float dt)
        {
            float trigger = m_inputReader.GetAxis(InputConsts.Action.TestudoButton);
            float vertical = m_inputReader.GetAxis(InputConsts.Action.Vertical);

            bool checkActivationConditions = vertical < verticalTestudoThreshold;
            // The button counts as held while its axis is above Mathf.Epsilon. The timed
            // interaction then decides from the condition, the hold state and dt whether
            // activation is reported this frame.
            bool buttonDownAndHold = trigger > Mathf.Epsilon;

            TestudoActivation = testudoTimedInteraction.CheckActivation(checkActivationConditions, buttonDownAndHold, dt);

            // While testudo is active, the reader receives the testudo list of the button and
            // Vertical.
            if (TestudoActivation)
            {
                m_inputReader.SetEnabledActionMappings(mTestudoEnabledActionMappings);
            }
        }

        public AxisButtonTimedInteraction timeFreezingTimedInteraction = null;

        void CheckTimeFreezingActivation(float dt)
        {
            float horizontal = m_inputReader.GetAxis(InputConsts.Action.Horizontal); 
            TimeFreezingActivation = false;

            // Inside an interaction area, the timed interaction is reset instead of fed. Outside
            // one, the same interaction button press also sets PullPushActivation in
            // CheckPullPushActivation.
            if (!InteractionAreaActive)
            {
                bool buttonDownAndHold = m_inputReader.GetButtonDown(InputConsts.Action.Interaction);
                bool checkActivationConditions = Mathf.Abs(horizontal) > horizontalTimeFreezingThreshold;

                TimeFreezingActivation = timeFreezingTimedInteraction.CheckActivation(checkActivationConditions, buttonDownAndHold, dt);
            }
            else
            {
                timeFreezingTimedInteraction.Reset();
            }
        }

        void CheckPullPushActivation()
        {
            PullPushActivation = false;
            if (!InteractionAreaActive)
            {
                PullPushActivation = m_inputReader.GetButtonDown(InputConsts.Action.Interaction);
            }
        }

        public AxisButtonTimedInteraction dashTimedInteraction = null;
        void CheckDashActivation(float dt)
        {
            float horizontal = m_inputReader.GetAxis(InputConsts.Action.Horizontal);
            bool buttonDownAndHold = m_inputReader.GetButtonDown(InputConsts.Action.DashActivation);
            // A push past horizontalDashThreshold in either direction qualifies, and the button is
            // read as a one-frame press.
            bool checkActivationConditions = Mathf.Abs(horizontal) > horizontalDashThreshold;

            DashActivation = dashTimedInteraction.CheckActivation(checkActivationConditions, buttonDownAndHold, dt);
        }

        public AxisButtonTimedInteraction teleportTimedInteraction = null;
        void CheckTeleportActivation(float dt)
        {
            float horizontalAxisValue  = m_inputReader.GetAxis(InputConsts.Action.TeleportHorizontal);
            float verticalAxisValue = 0.0f;

            bool horizontalConditions = Mathf.Abs(horizontalAxisValue) >  horizontalTeleportThreshold;

            bool verticalConditions = false;
            // Horizontal wins: the vertical axis is read only when horizontal is within its
            // threshold, so a diagonal push resolves to a horizontal teleport.
            if (!horizontalConditions)
            {
                verticalAxisValue = m_inputReader.GetAxis(InputConsts.Action.TeleportVertical);
                verticalConditions = Mathf.Abs(verticalAxisValue) >  verticalTeleportThreshold;
            }

            bool checkActivationConditions = horizontalConditions || verticalConditions;

            float teleportButtonPressed = m_inputReader.GetAxis(InputConsts.Action.TeleportButton);
            bool buttonDownAndHold = teleportTimedInteraction.CheckActivation(checkActivationConditions, (teleportButtonPressed > Mathf.Epsilon) , dt);

            // The outputs are the axis sign or 0. For example, horizontal -0.9 with a threshold of
            // 0.7 and a reported activation gives -1 horizontal and 0 vertical, while an
            // activation that is not reported zeroes both.
            HorizontalTeleportActivation = !horizontalConditions || !buttonDownAndHold ?  0.0f : Mathf.Sign(horizontalAxisValue);
            VerticalTeleportActivation = !verticalConditions || !buttonDownAndHold ?  0.0f : Mathf.Sign(verticalAxisValue);

        }

        void CheckBersekerActivation()
        {
            BersekerActivation = m_inputReader.GetButtonDown(InputConsts.Action.BersekerButton);
        }

        void CheckMermanSongActivation()
        {
            MermanSongActivation = m_inputReader.GetButtonDown(InputConsts.Action.MermanSongButton);
        }

        void CheckWallJumpActivation()
        {
            WallJumpActivation = m_inputReader.GetButtonDown(InputConsts.Action.WallJumpActivation);
        }

        void CheckCometActivation(float dt)
        {
            bool buttonDown = m_inputReader.GetButtonDown(InputConsts.Action.CometButton);
            float vertical = m_inputReader.GetAxis(InputConsts.Action.Vertical);

            // The comet button is read as a one-frame press, and vertical must be below
            // verticalCometThreshold. While comet is active, the reader gets the comet list of the
            // button, Vertical and Horizontal.
            bool checkActivationConditions = vertical < verticalCometThreshold;
            CometActivation = cometTimedInteraction.CheckActivation(checkActivationConditions, buttonDown, dt);

            if (CometActivation)
            {
                m_inputReader.SetEnabledActionMappings(mCometEnabledActionMappings);
            }
        }

        void CheckSpinActivation()
        {
            IFormation formation = formationManager.GetActiveFormation();
            // The spin axis is read only in the wheel formation. In any other formation, spin
            // stays false and no mapping list is pushed.
            bool spinFormation = formation.GetFormationID() == WheelFormation.WHEEL_FORMATION_ID;
            float spin = spinFormation ? m_inputReader.GetAxis(InputConsts.Action.SpinActivation) : 0.0f;
            SpinActivation = spin > Mathf.Epsilon;

            if (SpinActivation)
            {
                m_inputReader.SetEnabledActionMappings(mWheelSpinEnabledActionMappings);
            }
        }

        /// <summary>
        /// Each list is cleared before it is filled, so calling this again does not duplicate ids.
        /// </summary>
        void InitSpecialActionMappingId()
        {
            InitWheelSpinActionMappingsId();
            InitTestudoActionMappingsId();
            InitCometActionMappingsId();
        }

        void InitWheelSpinActionMappingsId()
        {
            mWheelSpinEnabledActionMappings.Clear();
            mWheelSpinEnabledActionMappings.Add(InputConsts.Action.SpinActivation);
            mWheelSpinEnabledActionMappings.Add(InputConsts.Action.Horizontal);
        }

        void InitTestudoActionMappingsId()
        {
            mTestudoEnabledActionMappings.Clear();
            mTestudoEnabledActionMappings.Add(InputConsts.Action.TestudoButton);
            mTestudoEnabledActionMappings.Add(InputConsts.Action.Vertical);
        }

        void InitCometActionMappingsId()
        {
            mCometEnabledActionMappings.Clear();
            mCometEnabledActionMappings.Add(InputConsts.Action.CometButton);
            mCometEnabledActionMappings.Add(InputConsts.Action.Vertical);
            mCometEnabledActionMappings.Add(InputConsts.Action.Horizontal);
        }

        void CheckInteraction()
        {
            bool buttonDown = m_inputReader.GetButtonDown(InputConsts.Action.Interaction);
            // InteractionDisabled masks the press while the button is still read every frame.
            Interaction = buttonDown && !InteractionDisabled;
        }

        void CheckAttack()
        {
            bool buttonDown = m_inputReader.GetButtonDown(InputConsts.Action.BasicAttack);
            // The cannon attack reuses the axes stored by CheckMovements earlier in the same
            // frame.
            CannonAttack = buttonDown && Vertical >= elevatorCannonMinYAxis && Mathf.Abs(Horizontal) < elevatorCannonToleranceOnXAxis;

            // NormalAttack is written only on frames without a cannon attack. On a cannon frame it
            // keeps its earlier value.
            if (!CannonAttack)
            {
                NormalAttack = buttonDown;
            }
        }

        /// <summary>
        /// This clears the movement and action outputs. Interaction, TimeFreezingActivation and the
        /// portal flags are not touched here.
        /// </summary>
        private void ResetInputManager()
        {
            Vertical = 0.0f;
            Horizontal = 0.0f;
            Jump = 0.0f;

            JumpDown = false;
            NormalAttack = false;
            CannonAttack = false;
            ColumnActivation = false;
            LineActivation = false;
            StandardActivation = false;
            WheelActivation = false;
            SpinActivation = false;
            TestudoActivation = false;
            PullPushActivation = false;
            DashActivation = false;
            HorizontalTeleportActivation = 0.0f;
            VerticalTeleportActivation = 0.0f;
            CometActivation = false;
            WallJumpActivation = false;
            BersekerActivation = false;
            MermanSongActivation = false;
        }
    }
}
