/*
 * Points animator state behaviours on this GameObject at the SoundComponent they should use.
 */
using UnityEngine;

namespace Storybook {
	public class SoundComponentAnimatorProxy : MonoBehaviour {
		public SoundComponent soundComponent;
	}
}
