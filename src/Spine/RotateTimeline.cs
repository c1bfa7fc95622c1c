namespace Spine {
public class RotateTimeline : CurveTimeline {
	protected const int PREV_FRAME_TIME = -2;
	protected const int FRAME_VALUE = 1;

	internal int boneIndex;
	internal float[] frames;

	public RotateTimeline (int frameCount)
		: base(frameCount) {
		// Keyframes are stored as pairs: time, then angle.
		frames = new float[frameCount << 1];
	}

	public int BoneIndex { get { return boneIndex; } set { boneIndex = value; } }

	public float[] Frames { get { return frames; } set { frames = value; } }

	/// <summary>Sets the time and angle of the specified keyframe.</summary>
	public void SetFrame (int frameIndex, float time, float angle) {
		frameIndex <<= 1;
		frames[frameIndex] = time;
		frames[frameIndex + FRAME_VALUE] = angle;
	}

	override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha, bool setupPose = false, bool mixingOut = false) {
		Bone bone = skeleton.bones.Items[boneIndex];
		float[] frames = this.frames;
		// Before the first keyframe only a setup-pose apply touches the bone.
		if (time < frames[0]) {
			if (setupPose) bone.rotation = bone.data.rotation;
			return; // Time is before first frame.
		}

		float amount;

		if (time >= frames[frames.Length - 2]) {
			// Time is after last frame.
			if (setupPose)
				bone.rotation = bone.data.rotation + frames[frames.Length - 1] * alpha;
			else {
				// Mixing out uses current pose as the base pose, not the setup pose directly.
				// This allows the animation to fade out and not reset the bone's transformation to the setup pose.
				amount = bone.data.rotation + frames[frames.Length - 1] - bone.rotation;
				// Wraps the difference into about -180..180 so the bone turns the short way; e.g.
				// 270 becomes -90.
				amount -= (16384 - (int)(16384.499999999996 - amount / 360)) * 360;
				bone.rotation += amount * alpha;
			}
			return;
		}

		// Interpolate between the last frame and the current frame.
		int frame = Animation.binarySearch(frames, time, 2);
		// frame indexes the next keyframe's time, and frame - 1 holds the previous keyframe's
		// angle.
		float lastFrameValue = frames[frame - 1];
		float frameTime = frames[frame];
		// Fraction between the previous and next keyframe; e.g. keys at 1.0 and 2.0 with time 1.25
		// give 0.25 before easing.
		float percent = GetCurvePercent((frame >> 1) - 1, 1 - (time - frameTime) / (frames[frame + PREV_FRAME_TIME] - frameTime));

		amount = frames[frame + FRAME_VALUE] - lastFrameValue;
		amount -= (16384 - (int)(16384.499999999996 - amount / 360)) * 360;
		amount = lastFrameValue + amount * percent;
		if (setupPose) {
			amount -= (16384 - (int)(16384.499999999996 - amount / 360)) * 360;
			bone.rotation = bone.data.rotation + amount * alpha;
		} else {
			amount = bone.data.rotation + amount - bone.rotation;
			amount -= (16384 - (int)(16384.499999999996 - amount / 360)) * 360;
			bone.rotation += amount * alpha;
		}
	}
}
}
