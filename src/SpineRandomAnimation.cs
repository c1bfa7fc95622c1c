using UnityEngine;

/// <summary>
/// Each start on a track queues one random animation after it, which keeps playback going
/// indefinitely.
/// </summary>
[RequireComponent (typeof(SkeletonAnimation))]
public class SpineRandomAnimation : MonoBehaviour 
{
	[SpineAnimation]
	public string[] animations;

	SkeletonAnimation skeletonAnimation;

	public bool allowRepeating = true;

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
		// This seeds the chain; the start of the queued animation calls HandleStart again.
		HandleStart (skeletonAnimation.state, 0);
	}

	void HandleEnd (Spine.AnimationState state, int trackIndex)
	{
	}

	void HandleEvent (Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
	}

	void HandleStart (Spine.AnimationState state, int trackIndex)
	{
		string currentAnimationName = string.Empty;

		if (state != null && state.GetCurrent (trackIndex) != null) {
			currentAnimationName = state.GetCurrent (trackIndex).Animation.name;
		}

		string animationName = string.Empty;

		if (allowRepeating)
		{
			int index = Random.Range (0, animations.Length);
			animationName = animations [index];
		} 
		else 
		{
			// Draws again until the pick differs from the current animation, unless the list holds
			// only one. With nothing on the track the current name is empty, so the first draw is
			// accepted.
			do 
			{
				int index = Random.Range (0, animations.Length);
				animationName = animations [index];
			} while (currentAnimationName == animationName && animations.Length > 1);
		}

		state.AddAnimation (trackIndex, animationName, false, 0f);
	}
}
