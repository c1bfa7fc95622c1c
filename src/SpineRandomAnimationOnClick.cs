/*
 * Keeps a SkeletonAnimation playing a chain of randomly picked idle animations. Start subscribes
 * to the animation state and, after a 0.01 s Invoke delay, calls HandleStart for track 0 to queue
 * the first pick. Each pick is queued with AddAnimation. When it starts, the Start callback runs
 * HandleStart again and queues the next pick, which keeps the chain going.
 */
using UnityEngine;

[RequireComponent (typeof(SkeletonAnimation))]
public partial class SpineRandomAnimationOnClick : MonoBehaviour 
{
	[SpineAnimation]
	public string[] idleAnimations;

	[SpineAnimation]
	public string[] randomAnimations;

	SkeletonAnimation skeletonAnimation;

	public bool allowIdleRepeating = true;
	public bool allowRandomRepeating = true;
	public bool waitForAnimationFinished = true;

	/// <summary>
	/// OnEnable runs before Start on first activation, while skeletonAnimation is still null, so
	/// SubscribeEvents returns early then.
	/// </summary>
	private void OnEnable()
	{
		SubscribeEvents ();
	}

	private void OnDisable()
	{
		UnsubscribeEvents ();
	}

	private void OnDestroy()
	{
		UnsubscribeEvents ();
	}

	private void Start()
	{
		skeletonAnimation = GetComponent<SkeletonAnimation> ();
		skeletonAnimation.state.Start += HandleStart;
		skeletonAnimation.state.Event += HandleEvent;
		skeletonAnimation.state.End += HandleEnd;

		Invoke ("StartDelayed", 0.01f);
	}

	// Start makes the first subscription; these re-subscribe on enable and drop the handlers on disable / destroy.
	void SubscribeEvents ()
	{
		if (skeletonAnimation == null) return;
		skeletonAnimation.state.Start += HandleStart;
		skeletonAnimation.state.Event += HandleEvent;
		skeletonAnimation.state.End += HandleEnd;
	}

	void UnsubscribeEvents ()
	{
		if (skeletonAnimation == null) return;
		skeletonAnimation.state.Start -= HandleStart;
		skeletonAnimation.state.Event -= HandleEvent;
		skeletonAnimation.state.End -= HandleEnd;
	}

	void StartDelayed()
	{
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
		if (idleAnimations.Length == 0) {
			Debug.LogWarning ("No idle animations. You need to have at least one idle animation set.");
			return;
		}

		string currentAnimationName = string.Empty;

		if (state != null && state.GetCurrent (trackIndex) != null) {
			currentAnimationName = state.GetCurrent (trackIndex).Animation.name;
		}

		string animationName = string.Empty;

		// A single idle animation takes this branch even when repeating is disallowed, since no
		// other pick exists.
		if (allowIdleRepeating || idleAnimations.Length == 1)
		{
			int index = Random.Range (0, idleAnimations.Length);
			animationName = idleAnimations [index];
		} 
		else 
		{
			// Redraws while the pick equals the playing animation. Random.Range excludes its upper
			// bound, so with ["idleA", "idleB"] and idleA playing, the loop ends on idleB.
			do 
			{
				int index = Random.Range (0, idleAnimations.Length);
				animationName = idleAnimations [index];
			} while (currentAnimationName == animationName && idleAnimations.Length > 1);
		}

		state.AddAnimation (trackIndex, animationName, false, 0f);
	}
}
