// Stand-in for Spine's SkeletonAnimation component (the Spine runtime is absent): an AnimationState on the skeleton, advanced each frame by its Update.
using UnityEngine;

public class SkeletonAnimation : SkeletonRenderer
{
    [System.NonSerialized]
    public Spine.AnimationState state;

    /// <summary>Multiplies the frame time the skeleton advances by.</summary>
    public float timeScale = 1.0f;

    /// <summary>Whether the animation named by AnimationName loops.</summary>
    public bool loop;

    [SerializeField]
    private string _animationName;

    /// <summary>The animation on track 0; setting it plays that animation there (an empty name clears the track).</summary>
    public string AnimationName
    {
        get
        {
            if (!valid)
            {
                return _animationName;
            }
            Spine.TrackEntry entry = state.GetCurrent(0);
            return entry == null ? null : entry.Animation.Name;
        }
        set
        {
            if (_animationName == value)
            {
                return;
            }
            _animationName = value;
            if (!valid)
            {
                return;
            }
            if (string.IsNullOrEmpty(value))
            {
                state.ClearTrack(0);
            }
            else
            {
                state.SetAnimation(0, value, loop);
            }
        }
    }

    /// <summary>Builds the skeleton and a new AnimationState, and starts AnimationName on track 0.</summary>
    public override void Initialize(bool overwrite)
    {
        if (valid && !overwrite)
        {
            return;
        }
        state = null;
        base.Initialize(overwrite);
        if (!valid)
        {
            return;
        }
        state = new Spine.AnimationState(skeleton.Data);
        if (!string.IsNullOrEmpty(_animationName))
        {
            state.SetAnimation(0, _animationName, loop);
        }
    }

    /// <summary>The frame's step (Unity calls it each frame while enabled).</summary>
    public void Update()
    {
        Update(Time.deltaTime);
    }

    public void Update(float deltaTime)
    {
        if (!valid)
        {
            return;
        }
        deltaTime *= timeScale;
        skeleton.Update(deltaTime);
        state.Update(deltaTime);
        state.Apply(skeleton);
        skeleton.UpdateWorldTransform();
    }
}
