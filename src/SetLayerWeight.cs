/*
 * A state machine behaviour that writes layerWeight to the layer its own state sits on. It can do
 * so on state enter, on every update or on exit, and the three flags can be combined.
 */
using UnityEngine;

public class SetLayerWeight : StateMachineBehaviour {
	[Range(0, 1)]
	public float layerWeight = 0;
	public bool setOnEnter = false;
	public bool setOnUpdate = false;
	public bool setOnExit = false;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (setOnEnter) {
			animator.SetLayerWeight(layerIndex, layerWeight);
		}
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (setOnUpdate) {
			animator.SetLayerWeight(layerIndex, layerWeight);
		}
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (setOnExit) {
			animator.SetLayerWeight(layerIndex, layerWeight);
		}
	}
}
