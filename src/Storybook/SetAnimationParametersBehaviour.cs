/*
 * Holds lists of animator parameter writes on an ordinary component and applies them all whenever
 * SetParameters is called, with no instant filtering. Floats, ints, bools and triggers are written
 * in that order to the animator assigned in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class ParameterSetterWrapperBehaviour {
		/// <summary>
		/// Default ObjectId labelled Name for Animator usage; the setters pass its Id to the
		/// Animator calls.
		/// </summary>
		public ObjectId parameterName = new ObjectId("Name", ObjectId.Usage.Animator);
	}

	[System.Serializable]
	public class FloatAnimationParameterBehaviour : ParameterSetterWrapperBehaviour, ParameterSetterBehaviour {
		public float value = 0;

		public void SetValue(Animator animator) {
			animator.SetFloat(parameterName.Id, value);
		}
	}

	[System.Serializable]
	public class IntAnimationParameterBehaviour : ParameterSetterWrapperBehaviour, ParameterSetterBehaviour {
		public int value = 0;

		public void SetValue(Animator animator) {
			animator.SetInteger(parameterName.Id, value);
		}
	}

	[System.Serializable]
	public class BoolAnimationParameterBehaviour : ParameterSetterWrapperBehaviour, ParameterSetterBehaviour {
		public bool value = false;

		public void SetValue(Animator animator) {
			animator.SetBool(parameterName.Id, value);
		}
	}

	[System.Serializable]
	public class TriggerAnimationParameterBehaviour : ParameterSetterWrapperBehaviour, ParameterSetterBehaviour {
		public bool reset = false;

		/// <summary>
		/// With reset set, the trigger is cleared rather than fired.
		/// </summary>
		public void SetValue(Animator animator) {
			if (reset) {
				animator.ResetTrigger(parameterName.Id);
			} else {
				animator.SetTrigger(parameterName.Id);
			}
		}
	}

	public class SetAnimationParametersBehaviour : MonoBehaviour {
		public Animator animator;
		public List<FloatAnimationParameterBehaviour> floatParameterList;
		public List<IntAnimationParameterBehaviour> intParameterList;
		public List<BoolAnimationParameterBehaviour> boolParameterList;
		public List<TriggerAnimationParameterBehaviour> triggerParameterList;

		/// <summary>
		/// No method in this class calls it, so it has to be invoked by another script or an event.
		/// The animator field and every list must be assigned first.
		/// </summary>
		public void SetParameters() {
			SetParameter(floatParameterList);
			SetParameter(intParameterList);
			SetParameter(boolParameterList);
			SetParameter(triggerParameterList);
		}

		void SetParameter<T>(List<T> parameterList) {
			for (int i = 0; i < parameterList.Count; ++i) {
				var parameter = parameterList[i] as ParameterSetterBehaviour;
				parameter.SetValue(animator);
			}
		}
	}
}
