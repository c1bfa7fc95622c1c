/*
 * Subscribes at Start to the SkeletonAnimation's event stream and, for each fired event, invokes
 * the UI callback of every entry whose name matches the event's string form, optionally logging
 * each event first.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Forwards the events fired by the SkeletonAnimation to the matching UI events.
/// </summary>
[RequireComponent(typeof(SkeletonAnimation))]
public class SpineEvent2UIEvent : MonoBehaviour {

    [Serializable]
    public class Spine2UI
    {
        public String spineEvent;
        public Button.ButtonClickedEvent uiEvent;
    }

    public bool logEvents = false;

    SkeletonAnimation skeletonAnimation;
    public Spine2UI[] events;
    // Use this for initialization
    void Start () {
        skeletonAnimation = GetComponent<SkeletonAnimation>();
        skeletonAnimation.state.Event += Sa_state_Event;
    }

    private void Sa_state_Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (logEvents)
            Debug.Log(e.ToString());

        foreach (var item in events)
        {
            // Matching compares against the event's ToString result, and each duplicate entry in
            // the list fires its own callback.
            if (item.spineEvent == e.ToString()){
                item.uiEvent.Invoke();
            }
        }
    }
}
