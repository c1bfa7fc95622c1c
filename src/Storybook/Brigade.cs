/*
 * Keeps a party of characters that move and fight together as one unit: its members, its shared
 * health, stamina and power in BrigadeStats, its reactions to hits, its death and its restore at
 * checkpoints. Awake loads the member list from the save state, or from startCharacterList, and
 * hooks each member's damage event to OnBrigadeMemberAttacked. That handler passes damage to
 * ApplyDamage, which leads to stun, petrify, last-chance healing or death, and then re-sends the
 * hit on brigadeDamageEvent. Update counts down the timers, FixedUpdate turns the attack
 * velocities and forces cached on members into formation impulses, and LastFrameUpdate clears the
 * flags that only last one frame. Checkpoint activation makes the current members the baseline,
 * and checkpoint respawn removes any member added after it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rewired;

namespace Storybook
{
  [RequireComponent(typeof(FormationManager))]
  public class Brigade : MonoBehaviour, ISceneReference, ILastUpdateListener, IPausable
  {
    [Header("SceneReference")]
    public ObjectId sceneReferenceName = null;

    public GameEventObserver gameEventObserver = null;
    /// <summary>
    /// When this is null, Awake builds the save state from startCharacterList and does not restore
    /// anything.
    /// </summary>
    [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
    public SavableObject savableObject = null;

    /// <summary>
    /// List of all characters that will be part of the Brigade
    /// </summary>
    [Tooltip("List of all characters that will be part of the Brigade")]
    public List<Character> allCharacterList = new List<Character>();

    /// <summary>
    /// List of Brigade's characters at the beginnig of the game
    /// </summary>
    [Tooltip("List of Brigade's characters at the beginnig of the game")]
    public List<Character> startCharacterList = new List<Character>();

    /// <summary>
    /// Holds the health, power, stamina and memory values that every member shares; damage, healing
    /// and checkpoint refills all go through it.
    /// </summary>
    public BrigadeStats brigadeStatistics = null;

    /// <summary>
    /// Re-sent for each member hit that the brigade survives, carrying that hit's attack type,
    /// damage, parry and immediate-respawn values.
    /// </summary>
    public DamageEvent brigadeDamageEvent = new DamageEvent();
    /// <summary>
    /// Invoked once, when health falls below Mathf.Epsilon and the last chance cannot be used.
    /// </summary>
    public UnityEngine.Events.UnityEvent brigadeDeadEvent = null;

    [Header("Healing")]
    public BaseHealingComponent brigadeHealingComponent = null;

    /// <summary>
    /// It determines the attack that will petrify the brigade
    /// </summary>
    [BitMaskAttribute(typeof(BitMask), typeof(FreezeLayerAssociation))]
    [Tooltip("It determines the attack that will petrify the brigade")]
    public BitMask brigadePetrifyMask;

    [Header("Specials")]
    public ObjectId lastChanceSpecialId = null;
    /// <summary>
    /// Health added by UseLastChance, clamped by Heal to the range from 0 to MaxHealth.
    /// </summary>
    public float lastChanceFillValue;

    [Header("Stunned")]
    /// <summary>
    /// On brigade every attack generate a stun that lasts this time interval
    /// </summary>
    [Tooltip("On brigade every attack generate a stun that lasts this time interval")]
    public float stunnedTime = 0.2f;
    [Header("Petrified")]
    /// <summary>
    /// Petrify duration after a petrifying attack
    /// </summary>
    [Tooltip("Petrify duration after a petrifying attack")]
    public float petrifiedTime = 5.0f;

    /// <summary>
    /// State of the Brigade
    /// </summary>
    private bool m_brigadeDead = false;
    /// <summary>
    /// While false, OnBrigadeMemberAttacked ignores every hit, so health, stun and petrify stay
    /// unchanged.
    /// </summary>
    private bool m_damageEnabled = true;
    private bool m_brigadeVisible = true;
    private bool m_isRespawning = false;
    private bool m_notEnoughStamina = false;
    private bool m_notEnoughPower = false;
    private bool m_isSpeaking = false;
    private bool m_isHealing = false;
    private bool m_isTestudo = false;
    /// <summary>
    /// Set by BlockRefillStatsOnNextCheckpoint; it skips one stat refill in OnCheckpointActivation
    /// and is then cleared there.
    /// </summary>
    private bool m_blockRefillStatsOnNextCheckpoint = false;
    private List<Character> m_currentCharacterList = new List<Character>();
    /// <summary>
    /// Members added since the last checkpoint, or since Awake. OnCheckpointRespawn removes them to
    /// get back to the saved membership. RemoveCharacter does not take entries out of this list, so
    /// the respawn loop can read it by index safely.
    /// </summary>
    private List<Character> m_addedCharacterFromLastCheckpoint = new List<Character>();
    private CharacterSide m_speakingSide;

    /// <summary>
    /// Set during a frame by other code and cleared in LastFrameUpdate, so it only reports a
    /// failure from the current frame.
    /// </summary>
    private IFormation m_formationActivationFailed = null;
    private FormationFailOverlay m_formationFailOverlayReference = null;

    private PausableObject m_pausableObject = new PausableObject();
    private EventPublisher<float> m_collectMemoryEvent = new EventPublisher<float>(1);
    private EventPublisher m_lastChanceEvent = new EventPublisher(13);

    /// <summary>
    /// These timers are counted down in Update while they are at or above zero, so they end just
    /// below zero and then stay there. The state properties test for &gt; 0.
    /// </summary>
    private float m_stunnedTimer = 0.0f;
    private float m_petrifiedTimer = 0.0f;
    private float m_bersekerTimer = 0.0f;
    /// <summary>
    /// Berserk time left at or below which IsBersekerEnding reports true.
    /// </summary>
    private float m_bersekerEndWarning = 0.0f;

    private float m_lastSkillStaminaRequired = 0.0f;

    private FormationManager m_formationManager = null;

    private ISpecial m_lastChanceSpecial = null;
    /// <summary>
    /// Allows one last chance per checkpoint cycle; it is reset on checkpoint respawn, and on
    /// activation unless the refill is blocked.
    /// </summary>
    private bool m_lastChanceUsed = false;
    private bool m_lastChanceActive = false;

    /// <summary>
    /// The delegates are stored so the same instances are the ones subscribed to MainRespawnSystem.
    /// </summary>
    private ListenerMethod<RespawnType> m_onRespawnStartMethod = null;
    private ListenerMethod<RespawnType> m_onRespawnEndMethod = null;

    /// <summary>
    /// Adding a listener that is already registered does nothing, so it can never be called twice
    /// for one collection.
    /// </summary>
    public void SubscribeToCollectMemoryEvent(ListenerMethod<float> collectMemoryEvent)
    {
      if (m_collectMemoryEvent.ContainsListenerMethod(collectMemoryEvent))
      {
        return;
      }

      m_collectMemoryEvent.AddListenerMethod(collectMemoryEvent);
    }

    public void UnsubscribeFromCollectMemoryEvent(ListenerMethod<float> collectMemoryEvent)
    {
      m_collectMemoryEvent.RemoveListenerMethod(collectMemoryEvent);
    }

    public void SubscribeToLastChanceEvent(ListenerMethod lastChanceEvent)
    {
      if (m_lastChanceEvent.ContainsListenerMethod(lastChanceEvent))
      {
        return;
      }

      m_lastChanceEvent.AddListenerMethod(lastChanceEvent);
    }

    public void UnsubscribeFromLastChanceEvent(ListenerMethod lastChanceEvent)
    {
      m_lastChanceEvent.RemoveListenerMethod(lastChanceEvent);
    }

    public bool DamageEnabled
    {
      get { return m_damageEnabled; }
      set { m_damageEnabled = value; }
    }

    public bool IsBrigadeDead()
    {
      return m_brigadeDead;
    }

    public bool IsBrigadeVisible()
    {
      return m_brigadeVisible;
    }

    public bool IsRespawning()
    {
      return m_isRespawning;
    }

    public bool IsStunned
    {
      get { return m_stunnedTimer > 0.0f;  }
    }

    public bool IsPetrified
    {
      get { return m_petrifiedTimer > 0.0f; }
    }

    public bool IsBerseker
    {
      get { return m_bersekerTimer > 0.0f; }
    }

    /// <summary>
    /// Example: SetBerseker(10, 2) gives true once the timer is at 2 seconds or less, and false
    /// again after it ends.
    /// </summary>
    public bool IsBersekerEnding
    {
      get { return m_bersekerTimer > 0.0f && m_bersekerTimer <= m_bersekerEndWarning; }
    }

    public bool IsHealing
    {
      get { return m_isHealing; }
      set { m_isHealing = value; }
    }

    public bool IsTestudo
    {
      get { return m_isTestudo; }
      set { m_isTestudo = value; }
    }

    public bool IsPaused
    {
      get { return m_pausableObject.IsPaused; }
    }

    /// <summary>
    /// Any duration at or below zero clears the berserk flag on every current member. Members added
    /// later do not pick up the flag.
    /// </summary>
    public void SetBerseker(float duration, float endWarning)
    {
      bool isBerseker = duration > 0.0f;
      
      for (int i = 0; i < CharacterList.Count; ++i)
      {
        CharacterList[i].IsBerseker = isBerseker;
      }

      m_bersekerTimer = duration;
      m_bersekerEndWarning = endWarning;
    }

    public void BlockRefillStatsOnNextCheckpoint()
    {
      m_blockRefillStatsOnNextCheckpoint = true;
    }


    /// <summary>
    /// Static shortcut to the singleton. Awake gives it this brigade's formation manager.
    /// </summary>
    public static BrigadeInputManager BrigadeInputManager
    {
      get { return BrigadeInputManager.Instance; }
    }

    public static SpecialManager SpecialManager
    {
      get { return SpecialManager.Instance; }
    }

    public FormationFailOverlay FormationFailOverlayReference
    {
      get { return m_formationFailOverlayReference; }
      set { m_formationFailOverlayReference = value; }
    }

    public List<Character> CharacterList
    {
      get { return m_currentCharacterList; }
      set { m_currentCharacterList = value; }
    }

    // Use this for initialization
    void Awake()
    {
      // The order matters here: m_formationManager must be set before InitBrigadeSaveState runs,
      // because that method reads it.
      SceneReferenceSystem.Instance.RegisterObject(this);

      m_formationManager = GetComponent<FormationManager>();

      if (savableObject != null)
      {
        StorybookSaveGameDataConfig saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
        // Restores the saved brigade state for the current checkpoint section.
        // PrepareBrigadeSaveState and InitBrigadeSaveState are passed in as callbacks to fill and
        // initialise that state.
        m_brigadeSaveState = savableObject.InitAndRetrieveSavableData(m_brigadeSaveState, saveGameDataConfig.GetCheckpointSectionId(),
          PrepareBrigadeSaveState, InitBrigadeSaveState,
          SavableObject.SaveMode.SAVE_ALWAYS) as BrigadeSaveState;
      }
      else
      {
        InitBrigadeSaveState();
      }

      // The formation manager and the stats get the nested save objects of m_brigadeSaveState, so
      // each one works on its own part of the state.
      m_formationManager.SaveStateData = m_brigadeSaveState.formationManagerSaveState;
      brigadeStatistics.SaveStateData = m_brigadeSaveState.brigadeStatsSaveState;
      
      List<ObjectId> charactersIdInBrigade = m_brigadeSaveState.brigadeMemberCharacterList;

      int charactersCount = charactersIdInBrigade.Count;
      for (int i = 0; i < charactersCount; ++i)
      {
        // AddCharacterById records each member in m_addedCharacterFromLastCheckpoint, so the list
        // has to be cleared afterwards.
        AddCharacterById(charactersIdInBrigade[i]);
      }
  
      // The initial members are the state to return to on a checkpoint respawn.
      m_addedCharacterFromLastCheckpoint.Clear();
      BrigadeInputManager.formationManager = m_formationManager;

      // Runs after SaveStateData is assigned, so the stats set themselves up from the loaded or
      // initial state.
      brigadeStatistics.SetupFromAwake();

      gameEventObserver.SetOnCheckpointRespawn(OnCheckpointRespawn);
      gameEventObserver.SetOnCheckpointActivated(OnCheckpointActivation);

      MainRespawnSystem mainRespawnSystem = MainRespawnSystem.Instance;
      m_onRespawnStartMethod = new ListenerMethod<RespawnType>(OnRespawnStart);
      m_onRespawnEndMethod = new ListenerMethod<RespawnType>(OnRespawnEnd);
      mainRespawnSystem.SubscribeToStartRespawn(m_onRespawnStartMethod);
      mainRespawnSystem.SubscribeToEndRespawn(m_onRespawnEndMethod);
      
      SpecialManager.InitializeSpecial(this);
      
      // Looked up after InitializeSpecial(this). IsLastChanceAvailable calls into this value
      // without a null check.
      m_lastChanceSpecial = SpecialManager.GetSpecialById(lastChanceSpecialId);
    }
    
    // Update is called once per frame
    void Update()
    {
      //to avoid FPS drop we always need to check before any iteration on character list even if 
      //it's a one simple if(m_pausableObject.IsPaused){ return; }
      //each iteration means to check m_pausableObject then to return from Update method
      //In this method there are many instruction for every if(m_pausableObject.IsPaused){return;} statements
      if (m_pausableObject.IsPaused)
      {
        return;
      }
      UpdateStats(Time.deltaTime);

      // Example: with stunnedTime 0.2 at 60 frames per second, the stun lasts about 12 frames
      // before the timer goes below zero.
      if (m_stunnedTimer >= 0.0f)
      {
        m_stunnedTimer -= Time.deltaTime;
      }

      if (m_petrifiedTimer >= 0.0f)
      {
        m_petrifiedTimer -= Time.deltaTime;
      }

      if (m_bersekerTimer >= 0.0f)
      {
        m_bersekerTimer -= Time.deltaTime;

        // SetBerseker(-1, 0) clears the members' flags and sets the timer to -1, which stops the
        // countdown.
        if(m_bersekerTimer < 0.0f)
        {
          //reset berseker
          SetBerseker(-1.0f, 0.0f);
        }
      }
    }

    private void OnEnable()
    {
      LastUpdateObserver lastUpdateObserver = LastUpdateObserver.Instance;
      if (lastUpdateObserver != null)
      {
        // OnEnable also runs before Start, so Start registers the same gameObject again.
        lastUpdateObserver.Register(gameObject, this);
      }

      m_pausableObject.SubscribeToGamePauseEvent();
    }

    void Start()
    {
      LastUpdateObserver.Instance.Register(gameObject, this);
    }

    private void OnDisable()
    {
      LastUpdateObserver lastUpdateObserver = LastUpdateObserver.Instance;
      if (lastUpdateObserver != null)
      {
        lastUpdateObserver.Unregister(gameObject);
      }

      m_pausableObject.UnsubscribeFromGamePauseEvent();
    }

    public ObjectId GetReferenceId()
    {
      return sceneReferenceName;
    }

    public GameObject GetGameObject()
    {
      return gameObject;
    }

    public int GetCharacterCount()
    {
      return CharacterList.Count;
    }

    public Character GetCharacterAt(int index)
    {
      return CharacterList[index];
    }

    /// <summary>
    /// Matches on characterId.Id, not on the list index, and returns null when no current member
    /// matches.
    /// </summary>
    public Character GetCharacterById(int id)
    {
      Character eachCharacter;
      int charactersCount = CharacterList.Count;
      for (int i = 0; i < charactersCount; ++i)
      {
        eachCharacter = CharacterList[i];
        if (eachCharacter.characterId.Id == id)
        {
          return eachCharacter;
        }
      }

      return null;
    }

    /// <summary>
    /// When the list is empty the loop never runs, so m_brigadeVisible keeps its old value.
    /// </summary>
    public void SetVisibility(bool show)
    {
      foreach (Character character in CharacterList)
      {
        if (show)
        {
          character.Show();
          m_brigadeVisible = true;
        }
        else
        {
          character.Hide();
          m_brigadeVisible = false;
        }
      }
    }

    public Character GetCharacterByName(string name)
    {
      // Builds a temporary ObjectId from the name only to get its numeric Id, then searches by
      // that Id.
      ObjectId objectId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
      objectId.SetId(name);
      return GetCharacterById(objectId.Id);
    }

    public void MoveBrigadeTo(Vector3 position)
    {
      IFormation currentFormation = m_formationManager.GetActiveFormation();
      Vector3 currentBrigadePosition = this.transform.position;
      // The formation is moved by an offset from the brigade's transform, not to the absolute
      // position.
      Vector3 deltaPosition = position - currentBrigadePosition;

      const bool resetRotation = true;
      currentFormation.MoveFormationTo(deltaPosition, resetRotation);
    }

    /// <summary>
    /// Searches allCharacterList, not only current members. An unknown id does nothing and sends no
    /// state-change notification.
    /// </summary>
    public void AddCharacterById(ObjectId charaId, bool recreateFormations = false, bool notifyStateChange = false)
    {
      Character character = null;

      int allCharactersCount = allCharacterList.Count;
      for (int i = 0; i < allCharactersCount; ++i)
      {
        Character eachCHaracter = allCharacterList[i];
        if (eachCHaracter.characterId == charaId)
        {
          character = eachCHaracter;
          break;
        }
      }

      if (character != null)
      {
        AddCharacter(character, recreateFormations);
        if (notifyStateChange == true)
        {
          ItemChangeStateObserver itemObserver = ItemChangeStateObserver.Instance;

          if (itemObserver != null)
          {
            itemObserver.NotifyItemStateChanged(EChangingStatusItemType.eBrigadeCharacter, character.characterId);
          }
        }
      }
    }

    public void AddCharacter(Character chara, bool recreateFormations = false)
    {
      // Adding a character that is already a member returns early, before any side effect. This
      // also keeps it out of m_addedCharacterFromLastCheckpoint a second time.
      int charactersCount = CharacterList.Count;
      for (int i = 0; i < charactersCount; ++i)
      {
        if (CharacterList[i] == chara)
        {
          return;
        }
      }

      chara.gameObject.SetActive(true);
      CharacterList.Add(chara);

      chara.BelongingBrigade = this;

      chara.healingComponent = brigadeHealingComponent;

      // From here on this member's hits reach OnBrigadeMemberAttacked; RemoveCharacter takes the
      // listener off again.
      chara.damageReceivedEvent.damageEvent.AddListener(OnBrigadeMemberAttacked);

      //we need to recreate the formation if a character was added at run-time
      if (recreateFormations)
      {
        // The active formation's position is read before formations are rebuilt, and the new
        // default formation is placed there, so the brigade does not jump.
        IFormation currentFormation = m_formationManager.GetActiveFormation();
        Vector3 currentFormationPosition = currentFormation.GetFormationPosition();
        m_formationManager.RecreateFormations();
        m_formationManager.ActivateDefaultFormation(-1.0f);
        currentFormation = m_formationManager.GetActiveFormation();

        const bool resetRotation = true;
        currentFormation.MoveFormationTo(currentFormationPosition, resetRotation);
      }

      // Recorded so that a checkpoint respawn can undo this addition.
      m_addedCharacterFromLastCheckpoint.Add(chara);
    }

    public void RemoveCharacter(Character chara, bool recreateFormations = false)
    {
      // The removed member is put under the brigade's transform and deactivated, not destroyed, so
      // it can be added back later.
      chara.gameObject.transform.parent = gameObject.transform;
      chara.gameObject.SetActive(false);
      CharacterList.Remove(chara);

      chara.BelongingBrigade = null;

      chara.healingComponent = null;

      chara.damageReceivedEvent.damageEvent.RemoveListener(OnBrigadeMemberAttacked);

      //we need to recreate the formation if a character was removed at run-time
      if (recreateFormations)
      {
        IFormation currentFormation = m_formationManager.GetActiveFormation();
        Vector3 currentFormationPosition = currentFormation.GetFormationPosition();
        m_formationManager.RecreateFormations();
        m_formationManager.ActivateDefaultFormation(-1.0f);
        currentFormation = m_formationManager.GetActiveFormation();

        const bool resetRotation = true;
        currentFormation.MoveFormationTo(currentFormationPosition, resetRotation);
      }
    }

    public void Heal(float value)
    {
      // Example: with health -5 after a lethal hit and value 30, health becomes 25 if MaxHealth is
      // 25 or more. The result is never below 0 or above MaxHealth.
      brigadeStatistics.CurrentHealth = Mathf.Clamp(brigadeStatistics.CurrentHealth + value, 0.0f, brigadeStatistics.MaxHealth);
    }

    public void CollectMemory(float value)
    {
      brigadeStatistics.CurrentMemory += value;
      // Listeners get the new memory total, not the amount just collected.
      m_collectMemoryEvent.FireEvent(brigadeStatistics.CurrentMemory);
    }

    public void OnBrigadeMemberAttacked(EventParameters parameters)
    {
      if (DamageEnabled)
      {
        float damage = parameters.GetFloatParameter(DamageEvent.DAMAGE_PARAM);
        bool immediateRespawn = parameters.GetBoolParameter(DamageEvent.IMMEDIATE_RESPAWN);
        bool parried = parameters.GetBoolParameter(DamageEvent.PARRIED);

        // Damage is applied before the alive check, so the hit that kills the brigade neither
        // petrifies it nor reaches brigadeDamageEvent.
        ApplyDamage(damage);

        if (!IsBrigadeDead())
        {
          // The freeze mask arrives as a float parameter and is cast to int to restore the flags.
          BitMask causedBitMask = (BitMask)(int)parameters.GetFloatParameter(DamageEvent.FREEZE_MASK);
          // A petrify that is already running is not extended by later petrifying hits.
          if (m_petrifiedTimer <= 0.0f)
          {
            //check petrify condition
            if (BitMaskUtil.HasCommonFlags(brigadePetrifyMask, causedBitMask))
            {
              m_petrifiedTimer = petrifiedTime;
            }
          }

          ObjectId attackTypeId = parameters.GetObjectIdParameter(DamageEvent.ATTACK_TYPE_PARAM);
          brigadeDamageEvent.SetAttackType(attackTypeId);
          brigadeDamageEvent.SetDamage(damage);
          brigadeDamageEvent.SetImmediateRespawn(immediateRespawn);
          brigadeDamageEvent.SetParried(parried);

          brigadeDamageEvent.SendDamageEvent();
        }
      }
    }

    public FormationManager GetFormationManager()
    {
      return m_formationManager;
    }

    public bool NotEnoughStamina
    {
      get { return m_notEnoughStamina; }
      set { m_notEnoughStamina = value; }
    }

    public float LastSkillStaminaRequired
    {
      get { return m_lastSkillStaminaRequired; }
      set { m_lastSkillStaminaRequired = value; }
    }

    public bool NotEnoughPower
    {
      get { return m_notEnoughPower; }
      set { m_notEnoughPower = value; }
    }

    public bool LastChanceActive
    {
      get { return m_lastChanceActive; }
      set { m_lastChanceActive = value; }
    }

    public IFormation FormationActivationFailed
    {
      get { return m_formationActivationFailed; }
      set { m_formationActivationFailed = value; }
    }

    public void SetSpeaking(bool speaking)
    {
      m_isSpeaking = speaking;
    }

    public bool IsSpeaking()
    {
      return m_isSpeaking;
    }

    public void SetSpeakingSide(CharacterSide speakingSide)
    {
      m_speakingSide = speakingSide;
    }

    public CharacterSide GetSpeakingSide()
    {
      return m_speakingSide;
    }

    /// <summary>
    /// Runs after the frame's updates. It clears the per-frame failure and last-chance flags so
    /// they only describe events of the frame that just ended.
    /// </summary>
    public void LastFrameUpdate()
    {
			//to avoid FPS drop we always need to check before any iteration on character list even if 
			//it's a one simple if(m_pausableObject.IsPaused){ return; }
			//each iteration means to check m_pausableObject then to return from Update method
			//In this method there are many instruction for every if(m_pausableObject.IsPaused){return;} statements
			if (m_pausableObject.IsPaused)
      {
        return;
      }

      NotEnoughStamina = false;
      NotEnoughPower = false;
      LastChanceActive = false;
      FormationActivationFailed = null;

      m_formationManager.LastFrameUpdate();
    }

    public bool IsLastChanceAvailable()
    {
      // True once per checkpoint cycle, and only while the special is unlocked.
      return !m_lastChanceUsed && m_lastChanceSpecial.IsUnlocked();
    }

    void FixedUpdate()
    {
			//to avoid FPS drop we always need to check before any iteration on character list even if 
			//it's a one simple if(m_pausableObject.IsPaused){ return; }
			//each iteration means to check m_pausableObject then to return from Update method.
			//In this method there are many instruction for every if(m_pausableObject.IsPaused){return;} statements
			if (m_pausableObject.IsPaused || m_brigadeDead)
      {
        return;
      }

      // The members' cached attack velocities and forces are summed and normalised, so every
      // member is pushed in one shared direction. Each member's own magnitude still sets how
      // strong its push is.
      Vector2 totalAccumulatedVelocityNormalized = Vector2.zero;
      Vector2 totalAccumulatedForceNormalized = Vector2.zero;

      int charactersCount = CharacterList.Count;
      Character eachCharacter;
      for (int i = 0; i < charactersCount; ++i)
      {
        eachCharacter = CharacterList[i];
        totalAccumulatedVelocityNormalized += eachCharacter.VelocityFromAttackCache;
        totalAccumulatedForceNormalized += eachCharacter.AccumulatedForceFromAttack;
      }

      totalAccumulatedVelocityNormalized = totalAccumulatedVelocityNormalized.normalized;
      totalAccumulatedForceNormalized = totalAccumulatedForceNormalized.normalized;

      IFormation activeFormation = m_formationManager.GetActiveFormation();

      // Compute mass contribution by each character in the formation
      // Note, for now we use an arithmetic mean. If needed, we could compute something more reliable by taking into account the contact position and the rotation.
      float brigadeMass = activeFormation.GetFormationConfiguration().GetTotalMass();
      // Example: a total mass of 300 shared by 3 members gives 100 each.
      float brigadeMassCharacterContribution = brigadeMass / CharacterList.Count;

      // Apply velocities from attacks
      for (int i = 0; i < CharacterList.Count; ++i)
      {
        Character cachedCharacter = CharacterList[i];

        // Ignore this movement if the formation is in transition as the movement can cause unwanted side effects
        if (!activeFormation.IsInTransition())
        {
          // Velocities
          float velocity = cachedCharacter.VelocityFromAttackCache.magnitude;
          if (velocity > Mathf.Epsilon)
          {
            // Continuing the example: a member rigidbody of mass 50 gives a factor of 2, so a
            // cached speed of 4 becomes an impulse of 8 along the shared direction.
            float massFactorVelocity = brigadeMassCharacterContribution / cachedCharacter.RigidBody.mass;
            Vector2 impulseVelocity = velocity * totalAccumulatedVelocityNormalized * massFactorVelocity;
            // The formation can change the impulse, and the changed value is what is applied to
            // the character.
            activeFormation.ApplyDamageImpulseToFormation(impulseVelocity, out impulseVelocity);
            cachedCharacter.SetVelocityFromAttack(impulseVelocity);
          }

          // Forces
          float force = cachedCharacter.AccumulatedForceFromAttack.magnitude;
          if (force > Mathf.Epsilon)
          {
            float massFactorForce = brigadeMassCharacterContribution;
            // The force factor is divided by the rigidbody mass only when
            // ignoreMassOnAttackImpulse is set on the character.
            if (cachedCharacter.ignoreMassOnAttackImpulse)
            {
              massFactorForce /= cachedCharacter.RigidBody.mass;
            }
            Vector2 impulseForce = force * totalAccumulatedForceNormalized * massFactorForce;
            activeFormation.ApplyDamageForceToFormation(impulseForce, out impulseForce);

            // Apply the forces directly since we are doing this physics computation inside FixedUpdate() which is tied to the physics engine rate
            cachedCharacter.ApplyForceFromAttack(impulseForce);
          }
        }

        // Always Clear cache of velocities and forces from attack that just kicked in the formation
        cachedCharacter.VelocityFromAttackCache = Vector2.zero;
        // Caches are cleared even during a formation transition, so hits taken then are dropped
        // instead of applied later.
        cachedCharacter.AccumulatedForceFromAttack = Vector2.zero;
      }
    }

    private void UpdateStats(float dt)
    {
      brigadeStatistics.UpdateStamina(dt);
    }

    private void ApplyDamage(float damage)
    {
      if (!m_brigadeDead)
      {
        brigadeStatistics.CurrentHealth -= damage;
        // A stun that is already running is not restarted, so steady hits cannot keep the brigade
        // stunned without end.
        if (m_stunnedTimer <= 0.0f)
        {
          m_stunnedTimer = stunnedTime;
        }

        // The Epsilon test counts health that is only just above zero as dead too.
        if (brigadeStatistics.CurrentHealth < Mathf.Epsilon)
        {
          if (IsLastChanceAvailable())
          {
            //the brigade must not die, use specialy to get a chance
            UseLastChance();
          }
          else
          {
            // Runs the physics step once more before m_brigadeDead is set. FixedUpdate returns
            // early once the brigade is dead, so this is the last chance to apply the knockback
            // from the killing hit.
            FixedUpdate();

            m_brigadeDead = true;
            if (brigadeDeadEvent != null)
            {
              brigadeDeadEvent.Invoke();
            }
            m_bersekerTimer = 0.0f;

            //let the brigade die
            for (int i = 0; i < CharacterList.Count; ++i)
            {
              CharacterList[i].SetDead(DeathType.NORMAL);
              CharacterList[i].ResetBerseker();

              //Set brigade member panic state: if hit by a physical attack (no ReceivedAttackInfo) the brigade memeber will panic
              CharacterList[i].IsPanic = !CharacterList[i].ReceivedAttackInfo.IsValid;
            }

            m_formationManager.BreakFormation();
          }
        }
      }
    }

    private void OnCheckpointRespawn(ObjectId Id)
    {
      // Stats are first restored from their saved state, and health, power and stamina are then
      // set to their maximums further down.
      m_formationManager.OnCheckpointRespawn(Id);

      brigadeStatistics.RestoreBrigadeStatsSaveState();

      //reset brigade stats
      for (int i = 0; i < CharacterList.Count; ++i)
      {
        Character eachCharacter = CharacterList[i];
        eachCharacter.IsDead = false;
        eachCharacter.IsPanic = false;
      }

      int addedCharactersCount = m_addedCharacterFromLastCheckpoint.Count;
      for (int i = 0; i < addedCharactersCount; ++i)
      {
        //we restore the default state by cleaning the brigade from all the characters that 
        //we have added on the execution of this checkpoint
        Character eachCharacter = m_addedCharacterFromLastCheckpoint[i];

        // Formations are rebuilt only with the last removal, so they are rebuilt once and not once
        // for each removed member.
        bool isLastOne = i == (addedCharactersCount - 1);
        RemoveCharacter(eachCharacter, isLastOne);
      }

      m_addedCharacterFromLastCheckpoint.Clear();

      m_brigadeDead = false;
      m_stunnedTimer = 0.0f;
      m_petrifiedTimer = 0.0f;
      brigadeStatistics.CurrentHealth = brigadeStatistics.MaxHealth;
      brigadeStatistics.CurrentPower = brigadeStatistics.MaxPower;
      brigadeStatistics.CurrentStamina = brigadeStatistics.MaxStamina;
      m_lastChanceUsed = false;
      // Called after stamina is set to its maximum.
      brigadeStatistics.StaminaRefillStart();
    }

    private void OnCheckpointActivation(ObjectId Id)
    {
      //clean the list of added chars becaus we are going to update the save state
      //so every member of the brigade will be considered as an initial member
      //that is the state we want to go back at checkpoint respawn
      m_addedCharacterFromLastCheckpoint.Clear();
      // The list is cleared before the formation manager's handler, so current members count as
      // the baseline from now on.
      m_formationManager.OnCheckpointActivation(Id);

      //on checkpoint activation the brigade will be healed
      if (!m_blockRefillStatsOnNextCheckpoint)
      {
        brigadeStatistics.CurrentHealth = brigadeStatistics.MaxHealth;
        brigadeStatistics.CurrentPower = brigadeStatistics.MaxPower;
        brigadeStatistics.CurrentStamina = brigadeStatistics.MaxStamina;
        m_lastChanceUsed = false;
      }

      m_blockRefillStatsOnNextCheckpoint = false;
    }

    private void OnRespawnStart(RespawnType type)
    {
      // A respawn ends any petrify at once. Stun and berserk timers are left running.
      m_petrifiedTimer = 0.0f;
      m_isRespawning = true;
    }

    private void OnRespawnEnd(RespawnType type)
    {
      m_isRespawning = false;
    }

    private void UseLastChance()
    {
      // The flag is set before healing, so only one last chance is used until the next checkpoint,
      // even if more hits arrive in the same frame.
      m_lastChanceUsed = true;
      Heal(lastChanceFillValue);
      LastChanceActive = true;
      m_lastChanceEvent.FireEvent();
    }

    /// <summary>
    /// Filled by its field initializer before Awake, which then fills it or replaces it with the
    /// restored state.
    /// </summary>
    private BrigadeSaveState m_brigadeSaveState = new BrigadeSaveState();

    [Serializable]
    public class BrigadeSaveState : SavableData
    {
      /// <summary>
      /// These nested states are the objects handed to the formation manager and the stats in
      /// Awake.
      /// </summary>
      public FormationManager.FormationManagerSaveState formationManagerSaveState = null;
      public BrigadeStats.BrigadeStatsSaveData brigadeStatsSaveState = null;
      public List<ObjectId> brigadeMemberCharacterList = new List<ObjectId>();
    }

    private void InitBrigadeSaveState()
    {
      // Saves the characterId of each starting member. Awake then turns these ids back into
      // characters through AddCharacterById.
      m_brigadeSaveState.brigadeMemberCharacterList.Clear();
      int startCharactersCount = startCharacterList.Count;
      for(int i=0; i < startCharactersCount; ++i)
      {
        m_brigadeSaveState.brigadeMemberCharacterList.Add(startCharacterList[i].characterId);
      }

      m_formationManager.InitFormationManagerSaveState();
      m_brigadeSaveState.formationManagerSaveState = m_formationManager.SaveStateData;

      brigadeStatistics.InitBrigadeStatsSaveState();
      m_brigadeSaveState.brigadeStatsSaveState = brigadeStatistics.SaveStateData;
    }

    private void PrepareBrigadeSaveState()
    {
      // Rebuilds the saved member ids from the current members, so members added since the last
      // save are included.
      m_brigadeSaveState.brigadeMemberCharacterList.Clear();
      int charactersCount = CharacterList.Count;
      for(int i = 0; i<charactersCount; ++i)
      {
        m_brigadeSaveState.brigadeMemberCharacterList.Add(CharacterList[i].characterId);
      }

      m_formationManager.PrepareFormationManagerSaveState();
      brigadeStatistics.PrepareBrigadeStatsSaveState();
    }
  }
}
