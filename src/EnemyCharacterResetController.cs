/*
 * Saves and restores an enemy's alive flag, facing side, position and rotation, so that
 * checkpoints and quick respawns can bring the enemy back as it was when the respawn point was
 * activated. Start registers four event handlers: the two "activated" events take a snapshot
 * through SaveState, and the two "respawn" events apply it through RestoreState. When a
 * SavableObject is assigned, the snapshot is also linked to the save system and applied at once in
 * Start. ExecuteReset is a lighter reset. It clears the character, its FSMs and its effects, but
 * leaves the transform and active state alone.
 */
using System;
using Storybook;
using Storybook.Utils;
using UnityEngine;

public class EnemyCharacterResetController : MonoBehaviour, IRestorableObject, IResettable
{
    /// <summary>
    /// Serializable snapshot. Vector3 and Quaternion are stored as separate serialized floats, and
    /// the NonSerialized struct fields only act as return buffers for the properties.
    /// </summary>
    [Serializable]
    public class EnemyCharacterState : SavableData
    {
        public bool alive;
        public CharacterSide side;
        [NonSerialized] Vector3 m_position;
        [SerializeField] float m_px, m_py, m_pz;
        [NonSerialized] Quaternion m_rotation;
        [SerializeField] float m_rx, m_ry, m_rz, m_rw;
        public Vector3 Position
        {
            // The getter always rebuilds the vector from the stored floats, so a value loaded from
            // a save is read correctly even though m_position itself is never serialized.
            get { m_position.Set(m_px, m_py, m_pz); return m_position; }
            set { m_position = value; m_px = m_position.x; m_py = m_position.y; m_pz = m_position.z; }
        }
        public Quaternion Rotation
        {
            get { m_rotation.Set(m_rx, m_ry, m_rz, m_rw); return m_rotation; }
            // Writes all four components, so a rotation survives the round trip exactly, for
            // example (0, 0, 0.7071, 0.7071) comes back unchanged.
            set { m_rotation = value; m_rx = m_rotation.x; m_ry = m_rotation.y; m_rz = m_rotation.z; m_rw = m_rotation.w; }
        }
    }
    
    public PlayMakerFSM DamageComponent;
    public ElevatorCannonComponent ElevatorCannon;
    public EnemyAnimationInput mEnemyAnimationInput;
    public EnemyHealingComponent healingComponent;

    public GameEventObserver EventObserver = new GameEventObserver();

    public float standardGravityScale = 1;
    [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
    public SavableObject savableObject;

    [Header("Events on Restore State")]
    [Tooltip("Event fired when the character is deactivated after a restore state")]
    public UnityEngine.Events.UnityEvent characterDeactivatedOnRestore;

    private PlayMakerFSM mMainFSM;
    private Character mCharacter;

    /// <summary>
    /// Starts as a default snapshot (dead, zero position) until Start either fills it from the
    /// current state or replaces it with the one the save system returns.
    /// </summary>
    EnemyCharacterState mSavedState = new EnemyCharacterState();



    /// <summary>
    /// All three references are required. Any one missing disables this component, and a disabled
    /// component never gets Start, so no respawn handlers are registered.
    /// </summary>
    public void Awake()
    {
        mMainFSM = GetComponent<PlayMakerFSM>();
        if (mMainFSM == null)
        {
            Debug.LogErrorFormat("Playmaker component not found! {0}", this.gameObject.name);
            enabled = false;
            return;
        }

        mCharacter = GetComponent<Character>();
        if (mCharacter == null)
        {
            Debug.LogErrorFormat("Cannot find Character! {0}", this.gameObject.name);
            enabled = false;
            return;
        }

        if (mEnemyAnimationInput == null)
        {
            Debug.LogError("Cannot find EnemyAnimationInput!");
            enabled = false;
            return;
        }

    }

    /// <summary>
    /// Runs on every activation, including the SetActive(true) in RestoreState, so a revived
    /// enemy's cannon starts with its offender and special state cleared.
    /// </summary>
    public void OnEnable()
    {
        if (ElevatorCannon)
        {
            ElevatorCannon.ResetOffenders();
            ElevatorCannon.ResetSpecial();
        }
    }

    public void Start()
    {
        EventObserver.SetOnCheckpointActivated(OnCheckpointActivated);
        EventObserver.SetOnCheckpointRespawn(OnCheckpointRespawn);
        EventObserver.SetOnQuickRespawnActivated(OnQuickRespawnActivated);
        EventObserver.SetOnQuickRespawnRespawn(OnQuickRespawnRespawn);

        // With a SavableObject, the state returned for the current checkpoint section is applied
        // immediately through RestoreState(null), which may revive or deactivate the enemy on
        // load. The same snapshot method is passed for both save callbacks.
        if (savableObject != null)
        {
            StorybookSaveGameDataConfig storybookSaveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
            
            
            mSavedState = savableObject.InitAndRetrieveSavableData(mSavedState, storybookSaveGameDataConfig.GetCheckpointSectionId(),SaveEnemyCharacterResetState,SaveEnemyCharacterResetState,SavableObject.SaveMode.SAVE_ALWAYS) as EnemyCharacterState;
            RestoreState(null);
        }
        else
        {
            // Without saving, the enemy's state at scene start becomes the baseline that a respawn
            // returns to before any checkpoint is activated.
            SaveEnemyCharacterResetState();
        }
    }

    void OnCheckpointActivated(ObjectId id)
    {
        SaveState(id);
    }

    void OnCheckpointRespawn(ObjectId id)
    {
        RestoreState(id);
    }

    void OnQuickRespawnActivated(ObjectId id)
    {
        SaveState(id);
    }

    void OnQuickRespawnRespawn(ObjectId id)
    {
        RestoreState(id);
    }

    /// <summary>
    /// The respawner id is ignored, so every checkpoint or quick-respawn activation overwrites the
    /// single snapshot.
    /// </summary>
    public void SaveState(ObjectId respawnerId)
    {
        SaveEnemyCharacterResetState();
    }

    public void RestoreState(ObjectId respawnerId)
    {
        // An alive snapshot reactivates the object first, then resets the logic, and only then
        // places the transform, so the reset code runs on an active object before it is moved.
        if (mSavedState.alive)
        {
            gameObject.SetActive(true);

            mCharacter.ResetCharacterState();

            if (DamageComponent != null)
            {
                // Putting the FSMs back into their start state drops whatever attack or damage
                // state was running when the player respawned.
                DamageComponent.Fsm.SetState(DamageComponent.Fsm.StartState);
            }

            mMainFSM.SetState(mMainFSM.Fsm.StartState);
            

            mEnemyAnimationInput.ResetEffects();

            if (healingComponent != null)
            {
                healingComponent.ResetComponent();
            }

            transform.position = mSavedState.Position;
            transform.rotation = mSavedState.Rotation;
            Vector3 scaleVec = transform.localScale;
            // A RIGHT side gives positive x scale and LEFT gives negative, as GetCharacterSide
            // reads it, keeping the scale's size.
            scaleVec.x = Mathf.Abs(scaleVec.x) * (mSavedState.side == CharacterSide.RIGHT ? 1 : -1);
            transform.localScale = scaleVec;
        }
        else
        {
            // A dead snapshot marks the character dead before deactivating it, so anything reading
            // IsDead sees a consistent value.
            mCharacter.IsDead = true;
            gameObject.SetActive(false);

            if (characterDeactivatedOnRestore != null)
            {
                characterDeactivatedOnRestore.Invoke();
            }
        }
    }

    void SaveEnemyCharacterResetState()
    {
        // Alive is stored as the inverse of IsDead. The side is read from the character's own
        // facing query, which RestoreState turns back into the sign of the x scale.
        mSavedState.alive = !mCharacter.IsDead;
        mSavedState.side = mCharacter.GetCharacterSide;
        mSavedState.Position = transform.position;
        mSavedState.Rotation = transform.rotation;
    }

    #region Reset Controller

    /// <summary>
    /// Unlike RestoreState, this does not change position, activity or facing, but it does restore
    /// the gravity scale to standardGravityScale.
    /// </summary>
    public void ExecuteReset()
    {
        mCharacter.ResetCharacterState();
        mCharacter.SetGravityScale(standardGravityScale);

        if (DamageComponent != null)
        {
            DamageComponent.Fsm.SetState(DamageComponent.Fsm.StartState);
        }

        mMainFSM.Fsm.SetState(mMainFSM.Fsm.StartState);

        mEnemyAnimationInput.ResetEffects();

        if (healingComponent != null)
        {
            healingComponent.ResetComponent();
        }
       
    }
    #endregion
}
