/*
 * Rotates an object about its Z axis by a set angle over a set time after a delay, advancing once
 * per physics step by the derivative of an easing curve. When the time runs out it snaps to a
 * precomputed target rotation and sends the finish event. The delay and elapsed time are kept in
 * FSM variables, so a later entry can resume from them or load a forced state.
 */
using Storybook.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Transform")]
	public class LegacyTweenAccurateRotateObject : FsmStateAction
	{
		// Fields
		#region fields

		[RequiredField]
		public FsmOwnerDefault objectToMove;

		[RequiredField]
		[ObjectType(typeof(Storybook.DTEasingFunctions.Functions))]
		public FsmEnum easeType;

		[RequiredField]
		public FsmFloat angle;

		[RequiredField]
		public FsmFloat delay;

		[RequiredField]
		public FsmFloat time;

		[RequiredField]
		public FsmFloat storeDelay;

		[RequiredField]
		public FsmFloat storeElapsedTime;

		public FsmFloat storeSpeed;

		[RequiredField]
		public FsmBool restoreFromPreviousState;

		[RequiredField]
		public FsmBool forceRestore;

		[RequiredField]
		public FsmFloat forceDelay;

		[RequiredField]
		public FsmFloat forceElapsedTime;

		[RequiredField]
		public FsmQuaternion forceTargetRotation;

		[RequiredField]
		public FsmEvent finishEvent;

		#endregion

		// Memebers
		#region members

		GameObject m_objectToMove;
		Rigidbody2D m_body;

		Storybook.DTEasingFunctions.EasingFunc m_derivativeEasingFunction;

		bool m_movementStarted;

		Quaternion m_targetRotation;

		#endregion

		// Methods
		#region methods

		#region FsmStateAction methods
		public override void Awake()
		{
			base.Awake();

			GameObject go = Fsm.GetOwnerDefaultTarget(objectToMove);
			this.RefreshCache(go, ref m_objectToMove, ref m_body);

			// Only Awake assigns the derivative function, so the ease type in effect here is the
			// one used for every step.
			m_derivativeEasingFunction = Storybook.DTEasingFunctions.GetEasingFunctionDerivative((Storybook.DTEasingFunctions.Functions)easeType.Value);
		}

		public override void Reset()
		{
			base.Reset();
			m_objectToMove = null;
			m_derivativeEasingFunction = null;
			m_movementStarted = false;
		}

		public override void OnPreprocess()
		{
			// Without this the FSM would not call OnFixedUpdate, and the tween would never
			// advance.
			Fsm.HandleFixedUpdate = true;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			// When resuming, nothing is reset, so the stored delay, elapsed time, target and
			// started flag carry on as they were.
			if (!restoreFromPreviousState.Value)
			{
				if (forceRestore.Value)
				{
					// Forcing a state
					m_movementStarted = true;
					storeDelay.Value = forceDelay.Value;
					storeElapsedTime.Value = forceElapsedTime.Value;
					m_targetRotation = forceTargetRotation.Value;
				}
				else
				{
					m_movementStarted = false;
					// storeDelay still holds the overshoot from the last finish, so it shortens
					// the new delay. For example, delay 1 and overshoot 0.01 give a wait of 0.99.
					storeDelay.Value = delay.Value - storeDelay.Value;
					storeElapsedTime.Value = 0f;
					if (m_body != null){
						// With a Rigidbody2D the target is built from the world rotation, and
						// without one from the local rotation, matching how the end of the tween
						// snaps.
						m_targetRotation = m_objectToMove.transform.rotation * Quaternion.Euler(0f, 0f, angle.Value);
					}else{
						m_targetRotation = m_objectToMove.transform.localRotation * Quaternion.Euler(0f, 0f, angle.Value);
					}
				}
			}
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();
			DoAccurateRotateObject();
		}
		#endregion

		#region helpers methods

		private void DoAccurateRotateObject()
		{
			// The delay counts down into negative values, and that negative part is used as time
			// already spent moving.
			storeDelay.Value -= Time.fixedDeltaTime;
			if(storeDelay.Value > 0f)
			{
				return;
			}

			if(m_movementStarted == false)
			{
				// Restore paused state before one frame
				storeElapsedTime.Value = Mathf.Abs(storeDelay.Value);
				m_movementStarted = true;
			}

			storeElapsedTime.Value += Time.fixedDeltaTime;

			if(storeElapsedTime.Value < time.Value)
			{
				float t = storeElapsedTime.Value / time.Value;
				// The derivative at normalized progress t is divided by time to give degrees per
				// second, then scaled by the step to give this step's increment.
				float step = m_derivativeEasingFunction(0f, angle.Value, t);
				step /= time.Value;
				step *= Time.fixedDeltaTime;

				storeSpeed.Value = Mathf.Abs(step);

				if(m_body != null)
				{
					m_body.MoveRotation(m_body.rotation + step);
				}else{
					m_objectToMove.transform.Rotate(Vector3.forward, step);
				}
			}
			else
			{
				// Assure target position and takes in account the overshoot
				if(m_body != null)
				{
					m_objectToMove.transform.rotation = m_targetRotation;
				}else{
					m_objectToMove.transform.localRotation = m_targetRotation;
				}
				// The overshoot past time is stored so that the next non-resumed entry subtracts
				// it from its delay.
				storeDelay.Value = storeElapsedTime.Value - time.Value;
				Fsm.Event(finishEvent);
			}
		}
		#endregion
		#endregion
	}
}
