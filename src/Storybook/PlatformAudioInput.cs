/*
 * Maps platform events at checkpoints to sound actions. HandleEvent compares an event and
 * checkpoint index with each entry's play, stop and cue conditions and calls the SoundComponent
 * for every match; one call can hit several entries and conditions. Events arriving before the
 * level's load-complete callback are queued and replayed in order once it fires, after which the
 * callback unsubscribes itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class PlatformAudioInput : MonoBehaviour
    {
        public enum PlatformEvent
        {
             None,
             Start,
             End
        }

        [SerializeField]
        private SoundComponent soundComponent;

        [SerializeField]
        private List<PlatformAudioEvent> platformAudioEventList;

        [Serializable]
        public class PlatformCheckpointEvent
        {
            public PlatformEvent platformEvent;
            /// <summary>
            /// Matched exactly with the incoming checkpoint index.
            /// </summary>
            public int           checkpointIndex;
        }

        [Serializable]
        public class PlatformAudioEvent
        {
            public ObjectId             soundEventId    = new ObjectId( "SoundEvent Id", ObjectId.Usage.Animator );
            public PlatformCheckpointEvent playEvent;
            public PlatformCheckpointEvent stopEvent;
            /// <summary>
            /// A cue is sent only while the sound is already playing.
            /// </summary>
            public PlatformCheckpointEvent cueEvent;
        }

        private bool   m_levelLoaded;

        private struct CachedEvent
        {
            public PlatformEvent platformEvent;
            public int           checkpointIndex;
        }

        private List<CachedEvent> m_cachedEventList = new List<CachedEvent>();

        public void HandleEvent(PlatformEvent platformEvent, int checkpointIndex)
        {
            // Before load, events are queued instead of played.
            if( m_levelLoaded)
            {
                // Check all registered events
                foreach( var platformAudioEvent in platformAudioEventList)
                {
                    // Play event?
                    if (platformAudioEvent.playEvent.platformEvent == platformEvent 
                        && platformAudioEvent.playEvent.checkpointIndex == checkpointIndex)
                    {
                        // E.g. playEvent {Start, 2} plays on HandleEvent(Start, 2) but not on
                        // HandleEvent(Start, 3).
                        soundComponent.Play(platformAudioEvent.soundEventId);
                    }

                    // Stop event?
                    if ( platformAudioEvent.stopEvent.platformEvent == platformEvent 
                        && platformAudioEvent.stopEvent.checkpointIndex == checkpointIndex )
                    {
                        soundComponent.Stop( platformAudioEvent.soundEventId );
                    }

                    // Cue event?
                    if ( platformAudioEvent.cueEvent.platformEvent == platformEvent 
                        && platformAudioEvent.cueEvent.checkpointIndex == checkpointIndex )
                    {
                        // Skips the cue if the sound is not playing, so a cue cannot start a
                        // sound.
                        if( soundComponent.IsPlaying( platformAudioEvent.soundEventId ) )
                        {
                            soundComponent.TriggerCue( platformAudioEvent.soundEventId );
                        }
                    }
               }
            }
            else
            {
                // If level not loaded cache event
                CachedEvent cachedEvent     = new CachedEvent();
                cachedEvent.platformEvent   = platformEvent;
                cachedEvent.checkpointIndex = checkpointIndex;
                // Queued events keep their arrival order for replay.
                m_cachedEventList.Add( cachedEvent );
            }
        }

        public void Stop()
        {
            if( m_levelLoaded)
            {
                // Ignored before load; unlike HandleEvent, it is not queued.
                soundComponent.StopAll();
            }
        }

        void Start()
        {
            // LoadCallback runs on load completion and flushes the queue.
            LevelSystem.Instance.SubscribeToLoadComplete( LoadCallback );
        }

        void OnDestroy()
        {
            // Covers the case where LoadCallback never ran and so never unsubscribed.
            LevelSystem.Instance.UnsubscribeFromLoadComplete( LoadCallback );
        }

        private void LoadCallback()
        {
            // Set before the replay so the replayed HandleEvent calls play sounds instead of
            // queuing again.
            m_levelLoaded       = true;

            // If there are cached events handle them all now!
            if( m_cachedEventList.Count > 0 )
            {
                foreach ( var cachedEvent in m_cachedEventList )
                {
                    HandleEvent( cachedEvent.platformEvent, cachedEvent.checkpointIndex );
                }
                // Cleared after the replay so no event is handled twice.
                m_cachedEventList.Clear();
            }

            // Fires only once per component.
            LevelSystem.Instance.UnsubscribeFromLoadComplete( LoadCallback );
        }
    }
}
