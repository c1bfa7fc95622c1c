/*
 * Plays the animations array in order on track 0, wrapping back to the start. StartDelayed sets
 * the first entry, and each Start callback then advances index and queues the next one. For
 * example, with three entries it queues 1, then 2, then wraps to 0.
 */
using UnityEngine;

[RequireComponent (typeof(SkeletonAnimation))]
public class SpineSequenceAnimation : MonoBehaviour 
{
	[SpineAnimation]
	public string[] animations;

	SkeletonAnimation skeletonAnimation;

	public bool loop = true;

	private int index = -1;

	private void Start()
	{
		skeletonAnimation = GetComponent<SkeletonAnimation> ();
		skeletonAnimation.state.Start += HandleStart;
		skeletonAnimation.state.Event += HandleEvent;
		skeletonAnimation.state.End += HandleEnd;

		Invoke ("StartDelayed", 0.01f);
	}

	void StartDelayed()
	{
		index = 0;

		skeletonAnimation.state.SetAnimation (0, animations [index], false);
	}

	void HandleEnd (Spine.AnimationState state, int trackIndex)
	{
	}

	void HandleEvent (Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
	}

	void HandleStart (Spine.AnimationState state, int trackIndex)
	{
		index++;

		if (index >= animations.Length) {
			index = 0;
		}

		state.AddAnimation (trackIndex, animations [index], false, 0f);
	}
}
