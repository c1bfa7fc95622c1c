/*
 * Forces the pull-push formation to reset on exit input and reports whether it did.
 */
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class PullPushDeactivationLogic{

		public bool Update(bool pullPushExit, PullPushFormation pullPushFormation){
			if (pullPushExit) {
				pullPushFormation.ForceReset();
				return true;
			}
			return false;
		}
	}
}
