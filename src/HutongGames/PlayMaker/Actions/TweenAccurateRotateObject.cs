/*
 * Turns an object about its Z axis by a given angle after a delay, following the rate curve of a
 * chosen easing function, timed against game time and driven from fixed updates. OnEnter schedules
 * two moments, when the delay ends and when the motion ends, and computes a target rotation. Each
 * fixed step then either waits (pause state) or applies a rate, as angular velocity on a
 * Rigidbody2D or as a direct transform rotation when there is no body. At the end it snaps to the
 * target and finishes. Phase, remaining time and swept angle are copied into FSM variables, so a
 * later entry can resume through Restore or load a forced state.
 */
using HutongGames.PlayMaker;
using Storybook;
using Storybook.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("DTales/Transform")]
    public class TweenAccurateRotateObject : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault objectToMove;

        [RequiredField]
        [ObjectType(typeof(DTEasingFunctions.Functions))]
        public FsmEnum easeType;

        [RequiredField]
        public FsmFloat angle;

        [RequiredField]
        public FsmFloat delay;
        [RequiredField]
        public FsmFloat time;

        [RequiredField]
        public FsmInt storeInternalState;

        [RequiredField]
        public FsmFloat storeStateDeltaTime;

        [RequiredField]
        public FsmFloat storeSweepedAngle;

        [RequiredField]
        public FsmBool reset;

        [RequiredField]
        public FsmBool restoreFromPreviousState;

        [RequiredField]
        public FsmBool forceRestore;
        [RequiredField]
        public FsmInt forceInternalState;
        [RequiredField]
        public FsmFloat forceStateDeltaTime;
        [RequiredField]
        public FsmFloat forceSweepedAngle;

        public FsmEvent startRotateEvent;

        private GameObject m_objectToRotate = null;
        private Rigidbody2D m_body = null;
        /// <summary>
        /// The rate function is chosen once in Awake from easeType, so later changes to easeType
        /// have no effect.
        /// </summary>
        private DTEasingFunctions.EasingFunc m_derivativeEasingFunction = null;

        /// <summary>
        /// The values stored in storeInternalState: 0 while waiting out the delay, 1 while turning.
        /// </summary>
        public static int INTERNAL_STATE_PAUSE = 0;
        public static int INTERNAL_STATE_MOVE = 1;

        /// <summary>
        /// The target rotation set at entry; the last step snaps to it, so errors from step-by-step
        /// integration do not add up across runs.
        /// </summary>
        private Quaternion m_destination;
        private float m_angle = 0;
        /// <summary>
        /// The game time at which the delay ends and turning starts.
        /// </summary>
        private float m_delayGameTime = 0;
        /// <summary>
        /// The game time at which turning ends.
        /// </summary>
        private float m_moveGameTime = 0;
        /// <summary>
        /// The time left in the current phase; it goes negative once that moment has passed.
        /// </summary>
        private float m_stateDeltaTime = 0;
        /// <summary>
        /// The angle summed from the applied rate during motion.
        /// </summary>
        private float m_sweepedAngle = 0;

        /// <summary>
        /// True until the first run is scheduled; later runs chain their times from the previous
        /// schedule.
        /// </summary>
        private bool m_firstTime = true;
        /// <summary>
        /// When true, Restore schedules a full delay and duration from now instead of resuming the
        /// saved remainder; it is set back to true after a finished rotation.
        /// </summary>
        private bool m_forceOriginalRestore = true;

        public override void Awake()
        {
            base.Awake();

            var go = Fsm.GetOwnerDefaultTarget(objectToMove);
            this.RefreshCache<Rigidbody2D>(go, ref m_objectToRotate, ref m_body);

            m_derivativeEasingFunction = DTEasingFunctions.GetEasingFunctionDerivative((DTEasingFunctions.Functions)easeType.Value);
        }

        public override void Reset()
        {
            base.Reset();

            objectToMove = null;
            easeType = null;
            angle = null;
            delay = 0;
            time = 0;
            storeInternalState = null;
            storeStateDeltaTime = 0;
            storeSweepedAngle = 0;
            reset = false;
            restoreFromPreviousState = false;
            forceRestore = false;
            forceInternalState = null;
            forceStateDeltaTime = 0;
            forceSweepedAngle = 0;
            startRotateEvent = null;
        }

        public override void OnPreprocess()
        {
            Fsm.HandleFixedUpdate = true;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // reset clears the schedule so the branch below treats this entry as a first run, and
            // it is used up by writing false back to the variable.
            if (reset.Value == true)
            {
                storeInternalState.Value = INTERNAL_STATE_PAUSE;
                m_destination = Quaternion.identity;
                m_firstTime = true;
                m_angle = 0;
                m_delayGameTime = 0;
                m_moveGameTime = 0;
                reset.Value = false;
            }

            if (restoreFromPreviousState.Value == false)
            {
                if (forceRestore.Value == true)
                {
                    // A forced restore loads a saved phase, remaining time and swept angle from
                    // the force variables.
                    storeInternalState.Value = forceInternalState.Value;
                    m_stateDeltaTime = forceStateDeltaTime.Value;
                    m_sweepedAngle = forceSweepedAngle.Value;
                    if (storeInternalState.Value == INTERNAL_STATE_PAUSE)
                    {
                        m_angle = angle.Value;
                    }
                    else if (storeInternalState.Value == INTERNAL_STATE_MOVE)
                    {
                        // In the move phase only the part not yet swept remains: angle 90 with 30
                        // swept gives 60, with the sign of the swept angle.
                        m_angle = (Mathf.Abs(angle.Value) - Mathf.Abs(forceSweepedAngle.Value)) * Mathf.Sign(forceSweepedAngle.Value);
                    }

                    // This makes Restore resume from the loaded remainder rather than start over.
                    m_forceOriginalRestore = false;

                    Restore();
                }
                else
                {
                    storeInternalState.Value = INTERNAL_STATE_PAUSE;
                    m_sweepedAngle = 0;
                    if (m_firstTime)
                    {
                        // First run: with game time 100, delay 2 and time 3, turning runs from 102
                        // to 105.
                        m_delayGameTime = m_moveGameTime = GameTimeManager.Time;
                        m_delayGameTime += delay.Value;
                    }
                    else
                    {
                        // Later runs continue from the previous schedule rather than from now: the
                        // same settings move the window to 107 through 110.
                        m_delayGameTime += time.Value + delay.Value;
                    }
                    m_moveGameTime += delay.Value + time.Value;

                    m_angle = angle.Value;

                    m_firstTime = false;
                }

                // The target is relative to the current local rotation, so each run adds m_angle
                // on top of where the object stands.
                m_destination = m_objectToRotate.transform.localRotation * Quaternion.Euler(0, 0, m_angle);
                
            }
            else
            {
                // Resuming keeps the target from the previous entry and only reschedules the
                // times.
                Restore();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (m_body != null)
            {
                // Zeroing the velocity keeps a body from spinning on after the state is left.
                m_body.angularVelocity = 0f;
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            DoAccurateRotateObject();
        }

        private void DoAccurateRotateObject()
        {
            // The outputs first get the previous step's values; without a body they are refreshed
            // again at the end of the step.
            storeStateDeltaTime.Value = m_stateDeltaTime;
            storeSweepedAngle.Value = m_sweepedAngle;

            var gt = GameTimeManager.Time;

            if (storeInternalState.Value == INTERNAL_STATE_PAUSE)
            {
                m_stateDeltaTime = m_delayGameTime - gt;
                if (m_stateDeltaTime < 0)
                {
                    if (startRotateEvent != null)
                    {
                        Fsm.Event(startRotateEvent);
                    }
                    // Enter move
                    storeInternalState.Value = INTERNAL_STATE_MOVE;
                }
                m_forceOriginalRestore = false;
            }
            // This is a separate if, not else: when the delay ends in this step, motion starts in
            // the same step.
            if (storeInternalState.Value == INTERNAL_STATE_MOVE)
            {
                m_stateDeltaTime = m_moveGameTime - gt;
                if (m_stateDeltaTime >= 0)
                {
                    // Do move
                    var step = 1f - m_stateDeltaTime / time.Value;
                    // Progress step runs from 0 to 1: with time 3 and 1.2 s left it is 0.6; the
                    // derivative function gives the rate over that progress for a sweep from 0 to
                    // angle.
                    var force = m_derivativeEasingFunction(0, angle.Value, step);
                    // Dividing by time turns a rate per unit of progress into a rate per second,
                    // because progress advances by 1/time each second.
                    force /= time.Value;

                    // The applied rate is summed to track how much has been swept, for the outputs
                    // and for forced restores.
                    m_sweepedAngle += force * Time.fixedDeltaTime;

                    if (m_body != null)
                    {
                        m_body.angularVelocity = force;
                    }
                    else
                    {
                        var deltaAngle = force * Time.fixedDeltaTime;
                        m_objectToRotate.transform.Rotate(0, 0, deltaAngle);
                    }
                    m_forceOriginalRestore = false;
                }
                else
                {
                    // Exit move
                    if (m_body != null)
                    {
                        m_body.angularVelocity = 0f;
                    }
                    // Whatever the steps produced, the object ends exactly on m_destination.
                    m_objectToRotate.transform.localRotation = m_destination;
                    Finish();

                    // A finished run makes the next Restore start a full new rotation.
                    m_forceOriginalRestore = true;
                }
            }

            if (m_body == null)
            {
                storeStateDeltaTime.Value = m_stateDeltaTime;
                storeSweepedAngle.Value = m_sweepedAngle;
            }

        }

        private void Restore()
        {
            var gt = GameTimeManager.Time;
            // Restore rebuilds both times from the current game time.
            m_delayGameTime = m_moveGameTime = gt;

            if (m_forceOriginalRestore == true)
            {
                m_delayGameTime += delay.Value;
                m_moveGameTime += delay.Value + time.Value;
                m_forceOriginalRestore = false;
            }
            else
            {
                if (storeInternalState.Value == INTERNAL_STATE_PAUSE)
                {
                    // Pause: the rest of the delay, then the full duration; with 0.5 s of delay
                    // left, time 3 and game time 50, turning runs from 50.5 to 53.5.
                    m_delayGameTime += m_stateDeltaTime;
                    m_moveGameTime += m_stateDeltaTime + time.Value;
                }
                else if (storeInternalState.Value == INTERNAL_STATE_MOVE)
                {
                    // Move: both times land on the end of the remaining motion, so the delay
                    // counts as already passed.
                    m_delayGameTime += m_stateDeltaTime;
                    m_moveGameTime += m_stateDeltaTime;
                }

                // The next normal entry then schedules from the current game time again instead of
                // chaining.
                m_firstTime = true;

            }
        }
    }
}
