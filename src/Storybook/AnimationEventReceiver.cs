/*
 * Base component whose empty virtual handler subclasses override to react to forwarded animation
 * events.
 */
using UnityEngine;

namespace Storybook
{
	public class AnimationEventReceiver : MonoBehaviour
	{
        public virtual void OnAnimationEvent(ObjectId eventId)
        {
        }
    }
}
