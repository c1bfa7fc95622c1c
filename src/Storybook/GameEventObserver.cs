/*
 * Bridges the checkpoint and quick-respawn systems held by MainRespawnSystem.Instance to up to
 * four caller-supplied callbacks: checkpoint activation, checkpoint respawn, quick-respawn
 * activation and quick-respawn respawn. Each inspector flag decides which events may be
 * subscribed. A callback is stored through its SetOn method, and Activate then registers a fixed
 * forwarding method with the matching system, which calls the stored callback when that system
 * fires. Deactivate removes all four forwarders at once, and m_active keeps Activate and
 * Deactivate from repeating work. Callbacks must be set before Activate, because a flag that is on
 * without a callback only logs an error.
 */
using System;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Serializable so that an owning MonoBehaviour such as RewardConfig can show the four
    /// subscribe flags in the inspector.
    /// </summary>
    [Serializable]
    public class GameEventObserver
    {
        /// <summary>
        /// Callback run when a checkpoint becomes the active one; the id is the one passed to a
        /// successful TryActivate.
        /// </summary>
        public delegate void OnCheckpointActivated(ObjectId Id);

        /// <summary>
        /// Callback for a checkpoint respawn; it receives the id last activated in the checkpoint
        /// system.
        /// </summary>
        public delegate void OnCheckpointRespawn(ObjectId Id);

        /// <summary>
        /// The two quick-respawn callbacks mirror the checkpoint ones, with the same id rules.
        /// </summary>
        public delegate void OnQuickRespawnActivated(ObjectId Id);

        public delegate void OnQuickRespawnRespawn(ObjectId Id);

        /// <summary>
        /// Only an event whose flag is true is subscribed by Activate or by the matching SetOn
        /// method; a non-null callback passed while its flag is false is dropped without being
        /// stored.
        /// </summary>
        public bool subscribeToCheckPointActivation;
        public bool subscribeToCheckPointRespawn;
        public bool subscribeToQuickRespawnActivation;
        public bool subscribeToQuickRespawnRespawn;

        /// <summary>
        /// User callbacks; a null value means there is nothing to forward, and the forwarders check
        /// for it.
        /// </summary>
        private OnCheckpointActivated mOnCheckpointActivated;
        private OnCheckpointRespawn mOnCheckpointRespawn;
        private OnQuickRespawnActivated mOnQuickRespawnActivated;
        private OnQuickRespawnRespawn mOnQuickRespawnRespawn;

        /// <summary>
        /// These wrappers are created once in the constructor, so the same instance is handed to
        /// Subscribe and Unsubscribe. Each forwarder is registered at most once, because the
        /// respawn systems skip a listener they already contain.
        /// </summary>
        private ListenerMethod<ObjectId> m_onCheckPointActivationFromSystemMethod;
        private ListenerMethod<ObjectId> m_onCheckPointRespawnFromSystemMethod;
        private ListenerMethod<ObjectId> m_onQuickRespawnActivationFromSystemMethod;
        private ListenerMethod<ObjectId> m_onQuickRespawnRespawnFromSystem;

        /// <summary>
        /// True after Activate, or after any SetOn call that registered a callback; Deactivate
        /// clears it. It does not show whether a registration actually reached a system.
        /// </summary>
        private bool m_active;

        public GameEventObserver()
        {
            m_onCheckPointActivationFromSystemMethod = new ListenerMethod<ObjectId>(OnCheckPointActivationFromSystem);
            m_onCheckPointRespawnFromSystemMethod = new ListenerMethod<ObjectId>(OnCheckPointRespawnFromSystem);
            m_onQuickRespawnActivationFromSystemMethod = new ListenerMethod<ObjectId>(OnQuickRespawnActivationFromSystem);
            m_onQuickRespawnRespawnFromSystem = new ListenerMethod<ObjectId>(OnQuickRespawnRespawnFromSystem);
        }

        /// <summary>
        /// Static helper that maps true to Activate and false to Deactivate.
        /// </summary>
        public static void ActivateGameEventObserver(GameEventObserver observer, bool activate)
        {
            if (activate)
            {
                observer.Activate();
            }
            else
            {
                observer.Deactivate();
            }
        }

        public void Activate()
        {
            // Running only while inactive keeps a second Activate from registering again.
            if (!m_active)
            {
                // Each event follows the same pattern: a flag that is on with a callback set
                // registers the forwarder, a flag that is on without a callback logs an error, and
                // a flag that is off is skipped.
                if (subscribeToCheckPointActivation)
                {
                    if (mOnCheckpointActivated != null)
                    {
                        RegisterCheckpointActivationDelegateToSystem();
                    }
                    else
                    {
                        Debug.LogError("Requested registration to CheckPointActivation but no callback set");
                    }
                }
                if (subscribeToCheckPointRespawn)
                {
                    if (mOnCheckpointRespawn != null)
                    {
                        RegisterCheckpointRespawnDelegateToSystem();
                    }
                    else
                    {
                        Debug.LogError("Requested registration to CheckPointRespawn but no callback set");
                    }
                }
                if (subscribeToQuickRespawnActivation)
                {
                    if (mOnQuickRespawnActivated != null)
                    {
                        RegisterQuickRespawnActivationDelegateToSystem();
                    }
                    else
                    {
                        Debug.LogError("Requested registration to QuickRespawnActivation but no callback set");
                    }
                }
                if (subscribeToQuickRespawnRespawn)
                {
                    if (mOnQuickRespawnRespawn != null)
                    {
                        RegisterQuickRespawnRespawnDelegateToSystem();
                    }
                    else
                    {
                        Debug.LogError("Requested registration to QuickRespawnRespawn but no callback set");
                    }
                }
                // Set even when nothing was registered, for example with all flags off, so a later
                // Activate does nothing until Deactivate runs.
                m_active = true;
            }
        }

        public void Deactivate()
        {
            if (m_active)
            {
                // All four forwarders are removed regardless of the flags, which also covers
                // forwarders registered earlier by SetOn calls.
                UnregisterCheckpointActivationDelegateToSystem();
                UnregisterCheckpointRespawnDelegateToSystem();
                UnregisterQuickRespawnActivationDelegateToSystem();
                UnregisterQuickRespawnRespawnDelegateToSystem();
                m_active = false;
            }
        }

        public void SetOnCheckpointActivated(OnCheckpointActivated onCheckpointActivated)
        {
            // A non-null callback with its flag on unregisters first so the swap leaves no stale
            // registration, then stores the callback, registers again and marks the observer
            // active. A non-null callback with its flag off changes nothing. Null unregisters and
            // forgets the callback.
            if (onCheckpointActivated != null)
            {
                if (subscribeToCheckPointActivation)
                {
                    UnregisterCheckpointActivationDelegateToSystem();
                    mOnCheckpointActivated = onCheckpointActivated;
                    RegisterCheckpointActivationDelegateToSystem();
                    // Marking active here makes a later Activate skip the other flagged events;
                    // only Deactivate followed by Activate registers them.
                    m_active = true;
                }
            }
            else
            {
                UnregisterCheckpointActivationDelegateToSystem();
                mOnCheckpointActivated = null;
            }
        }

        /// <summary>
        /// Same rules as SetOnCheckpointActivated, for checkpoint respawn.
        /// </summary>
        public void SetOnCheckpointRespawn(OnCheckpointRespawn onCheckPointRespawn)
        {
            if (onCheckPointRespawn != null)
            {
                if (subscribeToCheckPointRespawn)
                {
                    UnregisterCheckpointRespawnDelegateToSystem();
                    mOnCheckpointRespawn = onCheckPointRespawn;
                    RegisterCheckpointRespawnDelegateToSystem();
                    m_active = true;
                }
            }
            else
            {
                UnregisterCheckpointRespawnDelegateToSystem();
                mOnCheckpointRespawn = null;
            }
        }

        public void SetOnQuickRespawnActivated(OnQuickRespawnActivated onQuickRespawnActivated)
        {
            if (onQuickRespawnActivated != null)
            {
                if (subscribeToQuickRespawnActivation)
                {
                    UnregisterQuickRespawnActivationDelegateToSystem();
                    mOnQuickRespawnActivated = onQuickRespawnActivated;
                    RegisterQuickRespawnActivationDelegateToSystem();
                    m_active = true;
                }
            }
            else
            {
                UnregisterQuickRespawnActivationDelegateToSystem();
                mOnQuickRespawnActivated = null;
            }
        }

        public void SetOnQuickRespawnRespawn(OnQuickRespawnRespawn onQuickRespawnRespawn)
        {
            if (onQuickRespawnRespawn != null)
            {
                if (subscribeToQuickRespawnRespawn)
                {
                    UnregisterQuickRespawnRespawnDelegateToSystem();
                    mOnQuickRespawnRespawn = onQuickRespawnRespawn;
                    RegisterQuickRespawnRespawnDelegateToSystem();
                    m_active = true;
                }
            }
            else
            {
                UnregisterQuickRespawnRespawnDelegateToSystem();
                mOnQuickRespawnRespawn = null;
            }
        }

        private void RegisterCheckpointActivationDelegateToSystem()
        {
            // Does nothing when no MainRespawnSystem instance is set, either before its Awake or
            // after its OnDestroy. An Activate that runs that early leaves the observer marked
            // active with no subscription.
            MainRespawnSystem mainRespawnSystem = MainRespawnSystem.Instance;
            if (mainRespawnSystem != null)
            {
                mainRespawnSystem.CheckpointSystem.SubscribeToActivation(m_onCheckPointActivationFromSystemMethod);
            }
        }

        private void UnregisterCheckpointActivationDelegateToSystem()
        {
            MainRespawnSystem mainRespawnSystem = MainRespawnSystem.Instance;
            if (mainRespawnSystem != null)
            {
                mainRespawnSystem.CheckpointSystem.UnsubscribeToActivation(m_onCheckPointActivationFromSystemMethod);
            }
        }

        private void RegisterCheckpointRespawnDelegateToSystem()
        {
            MainRespawnSystem mainRespawnSystem = MainRespawnSystem.Instance;
            if (mainRespawnSystem != null)
            {
                mainRespawnSystem.CheckpointSystem.SubscribeToRespawn(m_onCheckPointRespawnFromSystemMethod);
            }
        }

        private void UnregisterCheckpointRespawnDelegateToSystem()
        {
            MainRespawnSystem mainRespawnSystem = MainRespawnSystem.Instance;
            if (mainRespawnSystem != null)
            {
                mainRespawnSystem.CheckpointSystem.UnsubscribeToRespawn(m_onCheckPointRespawnFromSystemMethod);
            }
        }

        private void RegisterQuickRespawnActivationDelegateToSystem()
        {
            MainRespawnSystem mainRespawnSystem = MainRespawnSystem.Instance;
            if (mainRespawnSystem != null)
            {
                mainRespawnSystem.QuickRespawnSystem.SubscribeToActivation(m_onQuickRespawnActivationFromSystemMethod);
            }
        }

        private void UnregisterQuickRespawnActivationDelegateToSystem()
        {
            MainRespawnSystem mainRespawnSystem = MainRespawnSystem.Instance;
            if (mainRespawnSystem != null)
            {
                mainRespawnSystem.QuickRespawnSystem.UnsubscribeToActivation(m_onQuickRespawnActivationFromSystemMethod);
            }
        }

        private void RegisterQuickRespawnRespawnDelegateToSystem()
        {
            MainRespawnSystem mainRespawnSystem = MainRespawnSystem.Instance;
            if (mainRespawnSystem != null)
            {
                mainRespawnSystem.QuickRespawnSystem.SubscribeToRespawn(m_onQuickRespawnRespawnFromSystem);
            }
        }

        private void UnregisterQuickRespawnRespawnDelegateToSystem()
        {
            MainRespawnSystem mainRespawnSystem = MainRespawnSystem.Instance;
            if (mainRespawnSystem != null)
            {
                mainRespawnSystem.QuickRespawnSystem.UnsubscribeToRespawn(m_onQuickRespawnRespawnFromSystem);
            }
        }

        /// <summary>
        /// Forwarders called by the systems; each one guards against its stored callback being null
        /// when the event fires.
        /// </summary>
        private void OnCheckPointActivationFromSystem(ObjectId Id)
        {
            if (mOnCheckpointActivated != null)
            {
                mOnCheckpointActivated(Id);
            }
        }

        private void OnCheckPointRespawnFromSystem(ObjectId Id)
        {
            if (mOnCheckpointRespawn != null)
            {
                mOnCheckpointRespawn(Id);
            }
        }

        private void OnQuickRespawnActivationFromSystem(ObjectId Id)
        {
            if (mOnQuickRespawnActivated != null)
            {
                mOnQuickRespawnActivated(Id);
            }
        }

        private void OnQuickRespawnRespawnFromSystem(ObjectId Id)
        {
            if (mOnQuickRespawnRespawn != null)
            {
                mOnQuickRespawnRespawn(Id);
            }
        }
    }
}
