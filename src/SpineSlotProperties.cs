/*
 * At Start, tints the named slot of the SkeletonAnimation on this object with slotColor and, when
 * slotEnabled is false, removes that slot's attachment.
 */
using UnityEngine;
using Spine;

[RequireComponent(typeof(SkeletonAnimation))]
public class SpineSlotProperties : MonoBehaviour 
{
	[SpineSlot()]
	public string slotName;

	public Color slotColor;

	public bool slotEnabled;

	SkeletonAnimation skeletonAnimation;
	Slot slot;

	void Start ()
	{
		skeletonAnimation = GetComponent<SkeletonAnimation>();
		slot = skeletonAnimation.skeleton.FindSlot(slotName);
		slot.SetColor(slotColor);

		if (!slotEnabled) {
			skeletonAnimation.skeleton.SetAttachment (slotName, null);
		}
	}
}
