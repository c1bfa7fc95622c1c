/*
 * Lets an animator state set animator parameters from its own callbacks. Each serializable setter
 * holds an animator parameter id and a value, and writes it only when UpdateOnInstant accepts the
 * current instant. The state behaviour passes ON_ENTER, ON_UPDATE or ON_EXIT from the matching
 * callback and walks the float, int, bool and trigger lists in that order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class FloatAnimationParameter : ParameterSetterWrapper, ParameterSetter {
		public float value = 0;

		public void SetValue(Animator animator, SetterInstant instant) {
			if (UpdateOnInstant(instant)) {
				animator.SetFloat(parameterName.Id, value);
			}
		}
	}

	[System.Serializable]
	public class IntAnimationParameter : ParameterSetterWrapper, ParameterSetter {
		public int value = 0;

		public void SetValue(Animator animator, SetterInstant instant) {
			if (UpdateOnInstant(instant)) {
				animator.SetInteger(parameterName.Id, value);
			}
		}
	}

	[System.Serializable]
	public class BoolAnimationParameter : ParameterSetterWrapper, ParameterSetter {
		public bool value = false;

		public void SetValue(Animator animator, SetterInstant instant) {
			if (UpdateOnInstant(instant)) {
				animator.SetBool(parameterName.Id, value);
			}
		}
	}

	[System.Serializable]
	public class TriggerAnimationParameter : ParameterSetterWrapper, ParameterSetter {
		public bool reset = false;

		/// <summary>
		/// With reset set, the trigger is cleared instead of fired, for example to drop a trigger
		/// that was set earlier and that no transition has consumed yet.
		/// </summary>
		public void SetValue(Animator animator, SetterInstant instant) {
			if (UpdateOnInstant(instant)) {
				if (reset) {
					animator.ResetTrigger(parameterName.Id);
				} else {
					animator.SetTrigger(parameterName.Id);
				}
			}
		}
	}

	public class SetAnimationParameters : StateMachineBehaviour {
		public List<FloatAnimationParameter> floatParameterList;
		public List<IntAnimationParameter> intParameterList;
		public List<BoolAnimationParameter> boolParameterList;
		public List<TriggerAnimationParameter> triggerParameterList;

		/// <summary>
		/// Shared loop for all four lists. Each element is used through the ParameterSetter
		/// interface, so T only needs to be a type that implements it. Reading Count on a null list
		/// throws, so every list has to exist, even if it is empty.
		/// </summary>
		void SetParameter<T>(List<T> parameterList, Animator animator, SetterInstant instant) {
			for (int i = 0; i < parameterList.Count; ++i) {
				var parameter = parameterList[i] as ParameterSetter;
				parameter.SetValue(animator, instant);
			}
		}

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			SetParameter(floatParameterList, animator, SetterInstant.ON_ENTER);
			SetParameter(intParameterList, animator, SetterInstant.ON_ENTER);
			SetParameter(boolParameterList, animator, SetterInstant.ON_ENTER);
			SetParameter(triggerParameterList, animator, SetterInstant.ON_ENTER);
		}

		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			SetParameter(floatParameterList, animator, SetterInstant.ON_EXIT);
			SetParameter(intParameterList, animator, SetterInstant.ON_EXIT);
			SetParameter(boolParameterList, animator, SetterInstant.ON_EXIT);
			SetParameter(triggerParameterList, animator, SetterInstant.ON_EXIT);
		}

		/// <summary>
		/// Runs every frame while the state is active, so setters that accept ON_UPDATE rewrite
		/// their parameter each frame.
		/// </summary>
		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			SetParameter(floatParameterList, animator, SetterInstant.ON_UPDATE);
			SetParameter(intParameterList, animator, SetterInstant.ON_UPDATE);
			SetParameter(boolParameterList, animator, SetterInstant.ON_UPDATE);
			SetParameter(triggerParameterList, animator, SetterInstant.ON_UPDATE);
		}
	}
}
