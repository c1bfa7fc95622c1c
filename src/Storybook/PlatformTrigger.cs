/*
 * Sets the linked platform behaviour occluded whenever any 2D collider enters this trigger, and
 * clears it whenever any collider leaves.
 */
using UnityEngine;
using Rewired;

namespace Storybook
{
	public class PlatformTrigger : MonoBehaviour
	{
		public PlatformBehavior platformBehavior;

		private void OnTriggerEnter2D(Collider2D collision)
		{
			platformBehavior.SetOccluded(true);
		}

		private void OnTriggerExit2D(Collider2D collision)
		{
			platformBehavior.SetOccluded(false);
		}
	}
}
