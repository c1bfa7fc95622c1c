using UnityEngine;

namespace Storybook
{
    //--------------------------------------------------------------------------
    // PullPushObj
    //--------------------------------------------------------------------------
    /// <summary>
    /// Class used to manage an object that can be pushed and pull by the main character
    /// </summary>
    public class PullPushObj : MonoBehaviour
    {
        [Tooltip("The rigid body of the pull push object")]
        public Rigidbody2D pullPushBody;
        [Tooltip("Used to save/restore the original position of this object")]
        public GameEventObserver gameEventObserver;
        [Tooltip("Position Constraints during movement")]
        public RigidbodyConstraints2D movingConstraints;
        [Tooltip("Freeze rotation during movements")]
        public bool freezeRotation;
        [Header("Stop detection")]
        [Tooltip("Layers that block this object")]
        public LayerMask blockingLayerMask;
        [Tooltip("If this layer is not detected by the probes this object will stop")]
        public LayerMask terrainLayerMask;
        [Tooltip("Collider used to stop movements on the right")]
        public Collider2D rightCollider;
        [Tooltip("Collider used to stop movements on the left")]
        public Collider2D leftCollider;
        [Tooltip("Collider used to stop movements if not on the terrain")]
        public Collider2D rightProbe;
        [Tooltip("Collider used to stop movements if not on the terrain")]
        public Collider2D leftProbe;
        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject;
        public PullPushObjEffectInput effectInput;
        public PullPushObjAudioInput audioInput;

        [System.Serializable]
        public class PullPushSaveState : SavableData
        {
            /// <summary>
            /// Vector3 is rebuilt from three plain floats; the floats are what get serialized, and
            /// m_position is only a cache.
            /// </summary>
            public Vector3 Position
            {
                get
                {
                    m_position.Set(m_x, m_y, m_z);
                    return m_position;
                }
                set
                {
                    m_position = value;
                    m_x = m_position.x;
                    m_y = m_position.y;
                    m_z = m_position.z;
                }
            }

            // members used to serialize values
            [SerializeField]
            float m_x;
            [SerializeField]
            float m_y;
            [SerializeField]
            float m_z;

            // Only for cache
            [System.NonSerialized]
            Vector3 m_position;
        }

        #region public methods        
        /// <summary>
        /// Set the configuration for movement
        /// </summary>
        public void SetMovingConfiguration()
        {
            // set physics
            pullPushBody.isKinematic = false;
            // Mass and constraints apply only while pushed. SetStationaryConfiguration restores
            // constraints and freezeRotation but not the mass.
            pullPushBody.mass = movingMass;
            pullPushBody.constraints = movingConstraints;
            pullPushBody.freezeRotation = freezeRotation;

            effectInput.SetMovingConfiguration();
            audioInput.SetMovingConfiguration();

            // Activate the checkpoint and respawn observer
            // so the position is saved when the user
            // reaches a new checkpoint or respawn
            gameEventObserver.Activate();

            if (savableObject != null)
            {
                savableObject.SetObjectModified();
            }
        }

        /// <summary>
        /// Set the configuration if stationary
        /// </summary>
        public void SetStationaryConfiguration()
        {
            // set physics
            pullPushBody.isKinematic = true;
            // Original values come from Start, so calling this before Start applies default
            // constraints.
            pullPushBody.constraints = m_originalConstraints;
            pullPushBody.freezeRotation = m_originalFreezeRotation;
            pullPushBody.velocity = Vector2.zero;

            effectInput.SetStationaryConfiguration();
            audioInput.SetStationaryConfiguration();
        }

        /// <summary>
        /// Sets the Pull Push parent so this object moves with another object in game
        /// </summary>
        /// <param name="parent">Object to set as parent</param>
        public void SetPullPushParent(Transform parent)
        {
            m_parent = parent;
            if (m_parent != null)
            	this.transform.parent = m_parent;
            else
            	this.transform.parent = m_originalParent;
        }

        /// <summary>
        /// Checks if this object is blocked on the right
        /// </summary>
        /// <returns>True if blocked</returns>
        public bool IsBlockedOnRight()
        {
            // Blocked when touching a blocking layer, or when the probe has left the terrain so
            // there is no ground ahead.
            return rightCollider.IsTouchingLayers(blockingLayerMask) || !rightProbe.IsTouchingLayers(terrainLayerMask);
        }

        /// <summary>
        /// Checks if this object is blocked on the left
        /// </summary>
        /// <returns>True if blocked</returns>
        public bool IsBlockedOnLeft()
        {
            return leftCollider.IsTouchingLayers(blockingLayerMask) || !leftProbe.IsTouchingLayers(terrainLayerMask);
        }

        #endregion

        #region MonoBehaviour
        void Start()
        {
            // Cached before any movement so the stationary state can return to the authored
            // physics settings.
            m_originalConstraints = pullPushBody.constraints;
            m_originalFreezeRotation = pullPushBody.freezeRotation;
            m_originalParent = transform.parent;

            gameEventObserver.SetOnCheckpointActivated(SaveState);
            gameEventObserver.SetOnCheckpointRespawn(RestoreState);

            gameEventObserver.SetOnQuickRespawnActivated(SaveState);
            gameEventObserver.SetOnQuickRespawnRespawn(RestoreState);

            // Deactivate for inital state
            // this observer will be activated
            // when this object will be pulled
            gameEventObserver.Deactivate();

            // subscribe to save system event
            if (savableObject != null)
            {
                StorybookSaveGameDataConfig saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                m_saveState = savableObject.InitAndRetrieveSavableData(m_saveState, saveGameDataConfig.GetCheckpointSectionId(),
                                                                        SavePullPushObjState, SavePullPushObjState,
                                                                        SavableObject.SaveMode.SAVE_ON_CHANGES) as PullPushSaveState;
                // Null respawner marks a load-time restore. Without saved data, m_saveState is
                // whatever Init stored, which is the current position.
                RestoreState(null);
            }

            effectInput.Init(pullPushBody);
            audioInput.Init(pullPushBody);
        }
        #endregion

        #region private methods
        void SaveState(ObjectId respawnerId)
        {
            SavePullPushObjState();
        }

        /// <summary>
        /// The position is written directly to the transform, which gives a correct physics state
        /// only when the body is already kinematic.
        /// </summary>
        void RestoreState(ObjectId respawnerId)
        {
            // NOTE: the physics state is restored corret only if the object
            //       is set as kinematic first

            // restore transform
            transform.position = m_saveState.Position;
        }

        void SavePullPushObjState()
        {
            // Deactivates the observer after saving, so later checkpoints do not re-save until the
            // object is moved again.
            m_saveState.Position = transform.position;

            // When the object is saved this observer is deactivated so when the user finish the level
            // the next time he will play the object will be in default configuration
            // if we want to play with the saved position this line should be removed
            gameEventObserver.Deactivate();
        }
        #endregion

        private RigidbodyConstraints2D m_originalConstraints;
        private bool m_originalFreezeRotation;
        private Transform m_originalParent;

        // parent used to move with another object
        private Transform m_parent;

        /// <summary>
        /// Defaults to 1, which is Rigidbody2D's own default mass.
        /// </summary>
        [Header("Moving physics")]
        [Tooltip("Mass during movement")]
        public float movingMass = 1.0f;
        private PullPushSaveState m_saveState = new PullPushSaveState();

        private void Update()
        {
            effectInput.Update();

            audioInput.Update();    
        }
    }
}//end namespace
