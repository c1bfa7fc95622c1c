/*
 * Handles 2D melee combat: attack techniques find opponents overlapping a collider and send them
 * damage, impulse, stun and freeze data, while attack modules and their manager decide which
 * technique is live and when it may hit. A module's StartAttackTecnique records a technique and
 * makes the module active in its AttackModuleManager. The manager keeps that module while
 * AttackCompleted is false, calls HitOpponent on each FixedUpdate for every-frame attacks inside a
 * time window, and drops the module in LastFrameUpdate once the attack is complete. AttackTecnique
 * rolls its AttackData values, builds an impulse direction from the angle and the facing, and
 * fills its own AttackInfo for Character.ReceiveAttack, limiting repeat hits on each target by
 * recorded times. EnemyAttackBehaviour and ContinuousAttack drive techniques from animation events
 * or start/stop calls, AnimationInput feeds rigidbody velocity and facing into an Animator, and an
 * animator state spawns a tint effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Rewired;

namespace Storybook
{
	/* BrigadeCharacterBlinkerBehaviour.cs */
	public class BrigadeCharacterBlinkerBehaviour : StateMachineBehaviour
	{
		/// <summary>
		/// Turned into the tint effect id each time the state is entered, so an edit here takes
		/// effect on the next entry.
		/// </summary>
		public string brigadeTintEffectString = "BrigadeTintEffect";

		/// <summary>
		/// Starts empty; OnStateEnter fills it from brigadeTintEffectString before every spawn.
		/// </summary>
		private ObjectId mBrigadeTintEffectId = new ObjectId (string.Empty, ObjectId.Usage.Animator);

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			mBrigadeTintEffectId.SetId (brigadeTintEffectString);
			// The tint needs MaterialProperties on the same GameObject as the Animator; without it
			// no effect is spawned and only an error is logged.
			MaterialProperties tintTarget = animator.GetComponent<MaterialProperties> ();
			if (tintTarget != null)
			{
				EffectSystem.Instance.SpawnTintEffect(mBrigadeTintEffectId, tintTarget);
			}
			else
			{
				Debug.LogError ("Cannot find MaterialProperties in target");
			}
		}
	}

	
	/* AnimationInput.cs */
	[Serializable]
	public class AnimationInput : MonoBehaviour {

		/// <summary>
		/// Passed to SetCharacter at Start; if it is null, m_animator and m_materialProperties stay
		/// unset, and the Set helpers below need them.
		/// </summary>
		[Header("Linked character")]
		public Character character;

		protected Animator m_animator;

		/**
		*	Cache the material property used for animation
		*/
		protected MaterialProperties m_materialProperties;

		/// <summary>
		/// Each parameter is written only while its ObjectId reports IsInvalid() as false, so an
		/// invalid id makes the matching Set call do nothing.
		/// </summary>
		[Header("Animation parameters")]
		public ObjectId VerticalSpeedParam = new ObjectId("Vertical Speed float", ObjectId.Usage.Animator);
		public ObjectId HorizontalSpeedParam = new ObjectId("Horizontal Speed float", ObjectId.Usage.Animator);
		public ObjectId OnGroundParam = new ObjectId("OnGround bool", ObjectId.Usage.Animator);

		/// <summary>
		/// In Unity, OnEnable runs before Start on first activation, so the first
		/// OnAnimationInputEnabled call comes before SetCharacter has cached the animator.
		/// </summary>
		protected void Start ()
		{
			SetCharacter (character);

			// Manage case when the object is a starting object
			OnAnimationInputStarted ();
		}

		private void OnEnable()
		{
			OnAnimationInputEnabled ();
		}

		private void OnDisable()
		{
			OnAnimationInputDisabled ();
		}

		/// <summary>
		/// A null argument is ignored, and the previous character and cached components stay in
		/// place.
		/// </summary>
		public void SetCharacter(Character chara)
		{
			if (chara != null) {

				character = chara;

				OnSetCharacter ();
			}
		}

		/**
		*	Cache the animator of the linked character
		*/
		protected virtual void OnSetCharacter()
		{
			// An override that skips this base call leaves the animator and material caches empty.
			m_animator = character.Animator;
			m_materialProperties = character.MaterialProperties;
		}

		//sets the "OnGround" parameter in the Animator if it is valid
		protected void SetOnGround(bool value) {
			if(!OnGroundParam.IsInvalid())
				m_animator.SetBool(OnGroundParam.Id, value);
		} 

		/**
		*	We pass speed in X and Y at the same time so the animator updates correctly
		*/
		protected void SetSpeed(Vector2 speed) {
			// Vertical speed keeps its sign, while horizontal speed is sent as a magnitude and
			// direction comes from the sign of localScale.x (see UpdateFacing); e.g. speed (-3, 2)
			// writes 2 and 3.
			if(!VerticalSpeedParam.IsInvalid())
				m_animator.SetFloat(VerticalSpeedParam.Id, speed.y);

			if(!HorizontalSpeedParam.IsInvalid())
				m_animator.SetFloat(HorizontalSpeedParam.Id, Mathf.Abs(speed.x));
		}

		/**
		* Update facing of the game object according to the velocity 
		**/
		protected virtual void UpdateFacing(Rigidbody2D charaRigidBody)
		{
			// Start facing only if velocity is over a threshold. This is to avoid vibration
			float velocityThreshold = character.IsOnGround ? 0.1f : 1.5f;//the threshold is bigger when in the air

			// Example: on the ground with velocity.x = -0.5, |-0.5| > 0.1, so the character turns
			// left; the same velocity in the air is below 1.5 and the facing is kept.
			Vector2 velocity = charaRigidBody.velocity;
			if (Mathf.Abs (velocity.x) > velocityThreshold) {

				Vector3 scale = character.transform.localScale;
				float velocityDirection = Mathf.Sign(charaRigidBody.velocity.x);
				// Only the sign of scale.x changes; its magnitude is kept, so the character's
				// scaling survives each flip.
				scale.x = Mathf.Abs(scale.x) * velocityDirection;//define left or rigt facing
				character.transform.localScale = scale;

				ConfigureRenderingOrder();
			}
		}

		protected void ForceFacing(CharacterSide characterSide)
		{
			Vector3 scale = character.transform.localScale;
			// Any side other than RIGHT faces left.
			scale.x = Mathf.Abs(scale.x) * (characterSide == CharacterSide.RIGHT ? 1 : -1);
			character.transform.localScale = scale;

			ConfigureRenderingOrder();
		}


		protected virtual void OnAnimationInputStarted()
		{

		}

		/// <summary>
		/// ConfigureRenderingOrder is empty in this class; subclasses override it, and it runs on
		/// enable and after each facing change.
		/// </summary>
		protected virtual void OnAnimationInputEnabled()
		{
			ConfigureRenderingOrder();
		}

		protected virtual void OnAnimationInputDisabled()
		{

		}

		protected virtual void ConfigureRenderingOrder()
		{
		}
	}

	/* AttackData.cs */
	[Serializable]
	public class AttackData {
		/// <summary>
		/// These are designer-set ranges. Each Random* getter rolls a new value on every read, so a
		/// caller that needs the same value twice must store it.
		/// </summary>
		[SerializeField]
		private float m_damageMin;
		[SerializeField]
		private float m_damageMax;
		[SerializeField]
		private float m_impulseMin;
		[SerializeField]
		private float m_impulseMax;
		[SerializeField]
		private DamageMode m_damageMode;
		/// <summary>
		/// Angles are stored in degrees; RandomAngle converts the roll to radians, e.g. a roll of
		/// 30 gives about 0.524.
		/// </summary>
		[SerializeField]
		[Range(-180,180)]
		private float m_angleMin;
		[SerializeField]
		[Range(-180,180)]
		private float m_angleMax;
		/// <summary>
		/// AttackTecnique.HitOpponent passes this flag through unchanged to
		/// AttackInfo.ImmediateRespawn.
		/// </summary>
		[SerializeField]
		private bool m_ImmediateRespawn;

		public float RandomDamage { 
			get { return UnityEngine.Random.Range (m_damageMin, m_damageMax); } 
		}

		public float RandomImpulse {
			get { 
				return UnityEngine.Random.Range (m_impulseMin, m_impulseMax); 
			}
		}

		public float RandomAngle {
			get { 
				return Mathf.Deg2Rad * UnityEngine.Random.Range (m_angleMin, m_angleMax); 
			}
		}

		public float DamageMin {
			get {
				return m_damageMin;
			}
			set {
				m_damageMin = value;
			}
		}

		public float DamageMax {
			get {
				return m_damageMax;
			}
			set {
				m_damageMax = value;
			}
		}

		public float ImpulseMin {
			get {
				return m_impulseMin;
			}
			set {
				m_impulseMin = value;
			}
		}

		public float ImpulseMax {
			get {
				return m_impulseMax;
			}
			set {
				m_impulseMax = value;
			}
		}

		public DamageMode Mode {
			get {
				return m_damageMode;
			}
			set {
				m_damageMode = value;
			}
		}

		public float AngleMin {
			get {
				return m_angleMin;
			}
			set {
				m_angleMin = value;
			}
		}

		public float AngleMax {
			get {
				return m_angleMax;
			}
			set {
				m_angleMax = value;
			}
		}

		public bool ImmediateRespawn {
			get {
				return m_ImmediateRespawn;
			}
			set {
				m_ImmediateRespawn = value;
			}
		}
	}

	/* AttackInfo.cs */
	[Serializable]
	public class AttackInfo {
		/// <summary>
		/// Holds the values that one hit delivers. Each AttackTecnique keeps one instance and
		/// overwrites it for every hit before passing it to Character.ReceiveAttack.
		/// </summary>
		private bool m_isValid;
		private AttackType m_attackType;
		private Vector2 m_impulse = new Vector2();
		[BitMask(typeof(BitMask), typeof(ParryLayerAssociation))]
		private BitMask m_parryLayer;
		private DamageMode m_damageMode;
		private float m_damage;
		private bool m_immediateRespawn;
		private bool m_fromBerseker;
		private bool m_CanInterrupt;
		/// <summary>
		/// Starts as an empty animator ObjectId; ApplyHit does not set it, so it keeps whatever was
		/// assigned through BlockedBy.
		/// </summary>
		private ObjectId m_blockedBy = new ObjectId (string.Empty, ObjectId.Usage.Animator);
		private Collider2D m_attackCollider;
		private StunInfo m_stunInfo;
		private FreezeInfo m_freezeInfo;
		/// <summary>
		/// ApplyHit stores the technique's tecniqueId.Id here, not the per-instance TechniqueUID
		/// that is used to limit repeat hits.
		/// </summary>
		private int m_attackTechniqueUID;

		public bool CanInterrrupt {
			get { return m_CanInterrupt; }
			set { m_CanInterrupt = value; }
		}

		public StunInfo StunInfo {
			get { return m_stunInfo; }
			set { m_stunInfo = value; }
		}

		public FreezeInfo FreezeInfo {
			get { return m_freezeInfo; }
			set { m_freezeInfo = value; }
		}

		public AttackType AttackType {
			get { return m_attackType; }
			set { m_attackType = value; }
		}

		public Vector2 Impulse {
			get { return m_impulse; }
			set { m_impulse = value; }
		}

		public DamageMode Mode {
			get { return m_damageMode; }
			set { m_damageMode = value; }
		}
		
		public float Damage {
			get { return m_damage; }
			set { m_damage = value; }
		}

		public bool ImmediateRespawn {
			get { return m_immediateRespawn; }
			set { m_immediateRespawn = value; }
		}

		public bool FromBerseker {
			get { return m_fromBerseker; }
			set { m_fromBerseker = value; }
		}

		public bool IsValid {
			get { return m_isValid; }
			set { m_isValid = value; }
		}

		public ObjectId BlockedBy {
			get { return m_blockedBy; }
			set { m_blockedBy = value; }
		}

		public Collider2D AttackCollider {
			get { return m_attackCollider; }
			set { m_attackCollider = value; }
		}

		public BitMask ParryLayer {
			get { return m_parryLayer; }
			set { m_parryLayer = value; }
		}

		public int AttackTecnhiqueUID {
			get { return m_attackTechniqueUID; }
			set { m_attackTechniqueUID = value; }
		}

		/// <summary>
		/// Copies field by field into an existing object; IsValid is not copied and keeps the
		/// target's value, and reference fields such as AttackCollider end up shared.
		/// </summary>
		public void CopyTo(ref AttackInfo other) {
			other.AttackType = AttackType;
			other.Damage = Damage;
			other.Mode = Mode;
			other.Impulse = Impulse;
			other.ImmediateRespawn = ImmediateRespawn;
			other.FromBerseker = FromBerseker;
			other.StunInfo = StunInfo;
			other.CanInterrrupt = CanInterrrupt;
			other.AttackCollider = AttackCollider;
			other.BlockedBy = BlockedBy;
			other.ParryLayer = ParryLayer;
			other.FreezeInfo = FreezeInfo;
			other.AttackTecnhiqueUID = AttackTecnhiqueUID;
		}
	}

	/* AttackModule.cs */
	[Serializable]
	public abstract class AttackModule {
		/// <summary>
		/// Sets the size of m_detectedEnemiesArray in SetupModule; a change made later has no
		/// effect until SetupModule runs again.
		/// </summary>
		[Tooltip("Loaded at start: max number of enemies to detect, the number of enemies to attack is specified inside the attack technique")]
		public int maxTargetDetect = 1;
		public BoxCollider2D enemyDetector;

		protected Character m_attackingCharacter;
		private AttackModuleManager m_moduleManager;
		private AttackTecnique m_lastAttackTecnique;
		/// <summary>
		/// When true, the manager's FixedUpdate calls HitOpponent repeatedly inside the
		/// StartAttackTime to EndAttackTime window, and AttackCompleted stays false until
		/// StopAttackTecnique.
		/// </summary>
		private bool m_everyFrameAttack;
		private bool m_attackStarted;
		private bool m_attackOverrideSide;
		private float m_startAttackTime;
		private float m_endAttackTime;
		private CharacterSide m_side;
		protected Collider2D[] m_detectedEnemiesArray;

		/**
		* Call this method only from an animation or other
		**/
		public void StartAttackTecnique(AttackTecnique attackTecnique, bool everyFrameAttack = false, float startAttackTime = 0.0f, float endAttackTime = 0.0f) {
			// The order matters: the timing fields are set first, the subclass picks the
			// technique, the module becomes the manager's active module, then
			// AttackTecniqueStarted records the technique and stamps it. SetupModule must have run
			// so that the manager exists.
			m_everyFrameAttack = everyFrameAttack;
			m_startAttackTime = startAttackTime;
			m_endAttackTime = endAttackTime;

			AttackTecnique lastTecniqueStarted = InternalStartTecnique (attackTecnique);

			m_moduleManager.SetActiveModule(this);

			AttackTecniqueStarted (lastTecniqueStarted);
		}

		/// <summary>
		/// Clearing the technique makes AttackCompleted return true, so the manager releases this
		/// module at its next LastFrameUpdate.
		/// </summary>
		public void StopAttackTecnique() {
			m_everyFrameAttack = false;
			m_startAttackTime = 0.0f;
			m_endAttackTime = 0.0f;

			m_lastAttackTecnique = null;
		}

		/**
		* This method is used to start a technique from the specific module
		**/
		protected abstract AttackTecnique InternalStartTecnique (AttackTecnique attackTecnique);

		public abstract void HitOpponent ();

		/**
		* Override this method to do the loading at Start() time. You can cache Character, etc.
		**/
		protected abstract void InternalSetup ();

		//GETTERS /////
		public bool AttackStarted { get { return m_attackStarted; } }

		public bool EveryFrameAttack { get { return m_everyFrameAttack; } }

		public float StartAttackTime { get { return m_startAttackTime; } }

		public float EndAttackTime { get { return m_endAttackTime; } }

		public AttackTecnique LastAttackTecnique { get { return m_lastAttackTecnique; } }

		public Collider2D[] DetectedEnemiesArray { get { return m_detectedEnemiesArray; } }

		//GETTERS_SETTERS //////
		public void SetAttackingCharacter(Character chara) {
			m_attackingCharacter = chara ;
		}

		public Character AttackingCharacter { get { return m_attackingCharacter; } }

		public bool AttackOverrideSide { get { return m_attackOverrideSide; } }

		public CharacterSide OverridenSide { get { return m_side; } }

		///////// METHODS /////
		public void OverrideSide(CharacterSide side) {
			m_attackOverrideSide = true;
			m_side = side;
		}

		/// <summary>
		/// Called by AttackModuleManager.LastFrameUpdate; AttackStarted stays true from
		/// AttackTecniqueStarted until this end-of-frame reset.
		/// </summary>
		public void ResetAtEOF () {
			m_attackStarted = false;

			//If the attack technique is over we can reset the side that was overriden
			if (AttackCompleted()) {
				m_attackOverrideSide = false;
			}
		}

		public Vector2 GetPosition () {
			return m_moduleManager.transform.position;
		}

		/// <summary>
		/// AttackModuleManager.Start calls this for each module whose Usable flag is set, and it
		/// must come before StartAttackTecnique.
		/// </summary>
		public void SetupModule (AttackModuleManager moduleManager){
			m_moduleManager = moduleManager;

			//Before try to detect an enemy the CharacterAttackManager must be setted
			m_detectedEnemiesArray = new Collider2D[maxTargetDetect];

			InternalSetup ();
		}

		/// <summary>
		/// Example: minDuration 0.4 with activation at 10.0 means that at time 10.3 the elapsed
		/// time is 0.3, so the attack is not complete; at 10.4 it is.
		/// </summary>
		public bool AttackCompleted () {
			//If last attack tecnique is null the attack is "completed"
			if (LastAttackTecnique != null) {
				if (m_everyFrameAttack) {
					return false;
				}

				return ElapsedTimeFromStart >= LastAttackTecnique.minDuration;
			}

			return true;
		}

		/// <summary>
		/// Needs LastAttackTecnique to be set; AttackCompleted checks for null first, and
		/// FixedUpdate reads this only while EveryFrameAttack is true.
		/// </summary>
		public float ElapsedTimeFromStart { get { return GameTimeManager.Time - LastAttackTecnique.ActivationTime; } }

		///
		/// Return the number of enemies detected by Chara with the GameObject containing
		/// the BoxCollider2D named enemyDetector
		///
		public virtual int DetectEnemies () {
			// Define attack layers according to hit side
			CharacterGroup enemyGroup = Character.CharacterGroupManager.GetEnemyGroup(m_attackingCharacter);

			// Query layers
			LayerMask layerMask = GameDB.Instance.layerGroup.GetLayerByGroup(enemyGroup);

			// Do attack
            Vector2 backEndColliderWorldPosition = MathUtility.GetBoxCollider2DWorldPosition(enemyDetector);
            Vector2 backEndColliderWorldSize = MathUtility.GetBoxCollider2DWorldSize(enemyDetector);
            // Results go into the buffer sized by maxTargetDetect; with maxTargetDetect = 1, at
            // most one collider is reported even when three overlap. The box is rotated by the
            // detector's z angle.
            int numberOfDetectedEnemies = Physics2D.OverlapBoxNonAlloc(backEndColliderWorldPosition, backEndColliderWorldSize, enemyDetector.transform.eulerAngles.z, m_detectedEnemiesArray, layerMask);
			numberOfDetectedEnemies = Math.Min(m_detectedEnemiesArray.Length, numberOfDetectedEnemies);//for safety we trunk in this way

			return numberOfDetectedEnemies;
		}

		///
		/// This method must be called from subclass
		///
		protected void AttackTecniqueStarted (AttackTecnique lastTecnique) {
			// The activation time is stamped on the technique object itself, so AttackCompleted
			// and ElapsedTimeFromStart measure from this call.
			m_lastAttackTecnique = lastTecnique;
			m_lastAttackTecnique.ActivationTime = GameTimeManager.Time;
			m_attackStarted = true;
		}
	}

	/* AttackModuleManager.cs */
	public class AttackModuleManager : MonoBehaviour, ILastUpdateListener {
		/// <summary>
		/// Each module is set up and given the attacking character only when its Usable flag is
		/// true; a module whose flag is false is left untouched.
		/// </summary>
		public ComboAttack comboAttackModule;
		public bool comboAttackModuleUsable = true;
		public ElevatorCannonAttack elevatorAttackModule;
		public bool elevatorCannonAttackModuleUsable = true;
		public SimpleAttack simpleAttackModule;
		public bool simpleAttackModuleUsable = false;
		public ConveyorBeltAttack tapisAttackModule;
		public bool tapisCannonAttackModuleUsable = true;
		/// <summary>
		/// Stays set after the attack completes until LastFrameUpdate clears it; in the meantime
		/// GetActiveModule hides it by returning null.
		/// </summary>
		private AttackModule m_activeAttackModule;

		//Is an attack module performing an attack?
		public bool IsPerformingAttack() {
			// True only while the active module's technique is not completed, because
			// GetActiveModule filters out completed modules.
			return !(GetActiveModule () == null);
		}

		public void SetActiveModule(AttackModule attackModule) {
			m_activeAttackModule = attackModule;
		}

		public void SetAttackingCharacter(Character attackingChara) {
			if (comboAttackModuleUsable) {
				comboAttackModule.SetAttackingCharacter (attackingChara);
			}

			if (elevatorCannonAttackModuleUsable) {
				elevatorAttackModule.SetAttackingCharacter (attackingChara);
			}

			if (simpleAttackModuleUsable) {
				simpleAttackModule.SetAttackingCharacter (attackingChara);
			}

			if(tapisCannonAttackModuleUsable) {
				tapisAttackModule.SetAttackingCharacter(attackingChara);
			}
		}

		/// <summary>
		/// Unlike GetActiveModule, this does not check completion, so a module that finished this
		/// frame can still hit until the end-of-frame cleanup.
		/// </summary>
		public void HitOpponent() {
			if(m_activeAttackModule != null)
				m_activeAttackModule.HitOpponent ();
		}

		/**
		* If is performing an attack, return the attack module active else return null
		**/
		public AttackModule GetActiveModule() {
			AttackModule activeModule = m_activeAttackModule;

			if (activeModule != null && !activeModule.AttackCompleted ()) {
				return activeModule;
			}

			return null;
		}

		/// <summary>
		/// Runs at the end of the frame through LastUpdateObserver. The module's per-frame reset
		/// comes first; then the module is dropped if its technique is complete, e.g. after
		/// StopAttackTecnique or once minDuration has passed for an attack that is not an
		/// every-frame attack.
		/// </summary>
		public void LastFrameUpdate()
		{
			if(m_activeAttackModule != null)
			{
				m_activeAttackModule.ResetAtEOF();

				if(!IsPerformingAttack())
				{
					m_activeAttackModule = null;
				}
			}
		}

		private void OnEnable()
		{
			// Registers only when the observer already exists; Start registers again after the
			// modules are set up.
			LastUpdateObserver lastUpdateObserver = LastUpdateObserver.Instance;
			if(lastUpdateObserver != null)
			{
				lastUpdateObserver.Register(this.gameObject, this);
			}
		}

		private void Start() {
			if(comboAttackModuleUsable) {
				comboAttackModule.SetupModule (this);
			}

			if(elevatorCannonAttackModuleUsable) {
				elevatorAttackModule.SetupModule (this);
			}

			if (simpleAttackModuleUsable) {
				simpleAttackModule.SetupModule (this);
			}

			if(tapisCannonAttackModuleUsable) {
				tapisAttackModule.SetupModule(this);
			}

			LastUpdateObserver.Instance.Register(this.gameObject, this);
		}

		private void FixedUpdate() {
			if(m_activeAttackModule != null && m_activeAttackModule.EveryFrameAttack) {
				float elapsedTime = m_activeAttackModule.ElapsedTimeFromStart;
				// An end time that is not above the start time means no end. Example: start 0.2
				// and end 0.5 hit while the elapsed time is between them (0.3 hits, 0.6 does not);
				// start 0 and end 0 hit at every elapsed time above 0.
				float endTime = m_activeAttackModule.EndAttackTime > m_activeAttackModule.StartAttackTime ? m_activeAttackModule.EndAttackTime : float.PositiveInfinity;
				bool shouldHit = elapsedTime > m_activeAttackModule.StartAttackTime && elapsedTime < endTime;
				if(shouldHit) {
					HitOpponent ();
				}
			}
		}

		private void OnDisable()
		{
			// Unregisters by GameObject, so end-of-frame updates stop while the component is
			// disabled.
			LastUpdateObserver lastUpdateObserver = LastUpdateObserver.Instance;
			if(lastUpdateObserver != null)
			{
				lastUpdateObserver.Unregister(this.gameObject);
			}
		}
	}

	/* FreezeLayerAssociation.cs */
	[CreateAssetMenu(fileName = "FreezeLayer", menuName = "CustomBitMask/FreezeLayer", order = 1)]
	public class FreezeLayerAssociation : LayerAssociation
	{
		[Header("All Freeze layers names")]
		public List<string> FreezeLayersNames = new List<string>();

		/// <summary>
		/// Returns the serialized list itself, not a copy, so a caller that changes the result
		/// changes the asset's data.
		/// </summary>
		public override List<string> GetLayerNames() {
			return FreezeLayersNames;
		}
	}

	/* LayerAssociation.cs */
	public abstract class LayerAssociation : ScriptableObject
	{
		/// <summary>
		/// Each subclass returns the names held in its own asset list.
		/// </summary>
		public abstract List<string> GetLayerNames();
	}

	/* StunLayerAssociation.cs */
	[CreateAssetMenu(fileName = "StunConfig", menuName = "CustomBitMask/StunConfig", order = 1)]
	public class StunLayerAssociation : LayerAssociation
	{
		[Header("All Stun Names")]
		public List<string> StunLayersNames = new List<string>();

		/// <summary>
		/// Returns the serialized list itself, as FreezeLayerAssociation does.
		/// </summary>
		public override List<string> GetLayerNames() {
			return StunLayersNames;
		}
	}

	/* AttackTecnique.cs */
	[Serializable]
	public class AttackTecnique {
		/// <summary>
		/// Its Id is reported in AttackInfo by ApplyHit, and EnemyAttackBehaviour uses this
		/// ObjectId as its dictionary key.
		/// </summary>
		public ObjectId tecniqueId = new ObjectId ("Tecnique Id", ObjectId.Usage.Animator);
		public AttackType attackType;
		public Collider2D tecniqueCollider;
		[BitMask(typeof(BitMask), typeof(ParryLayerAssociation))]
		[Tooltip("Use this layer to assign a layer that the parry module can filter")]
		public BitMask parryLayer = BitMask.CUSTOM_BITMASK_1 ;
		public AttackData attackData;
		public StunInfo stunInfo;
		public FreezeInfo freezeInfo;
		[Tooltip("Max number of character that can be attacked simultaneously")]
		public int maxTargetAttack = 1;
		[Tooltip("Before this time is not possible to start another attack")]
		public float minDuration;
		[Tooltip("Can this attack Interrupt others?")]
		public bool canInterrupt;
		[Tooltip("This value specifies how much time must elapse from two attack to have effect on the same chara")]
		public float hitTimeIntervalPerChara;
		[Tooltip("The attack animation Trigger, it can be ignored if the attack is not linked with animation")]
		public ObjectId animationTrigger = new ObjectId("Animation Trigger", ObjectId.Usage.Animator);

		[Tooltip("Damage applied if the attacker is in berseker mode")]
		public float bersekerDamage = 0.0f;

		//var used by some module calculation
		protected float m_activationTime;
		/// <summary>
		/// One instance per technique, refilled for each target that is hit.
		/// </summary>
		protected AttackInfo m_attackInfo = new AttackInfo();
		protected bool m_startAnimationOnAttack = true;
		protected Collider2D[] m_enemiesToHitArray;
		/// <summary>
		/// Counts the techniques constructed; each constructor call takes the next value, so the
		/// first technique gets 1 and the second 2. The value keys the per-target hit limiting in
		/// ApplyHit.
		/// </summary>
		private static int TECHNIQUE_INSTANCE = 0;
		private int m_techniqueUID;

		public AttackTecnique() {
			TECHNIQUE_INSTANCE++;
			TechniqueUID = TECHNIQUE_INSTANCE;
		}

		public void InitAttackTechnique() {
			m_enemiesToHitArray = new Collider2D[maxTargetAttack];
		}

		//GETTERS_SETTERS /////
		public float ActivationTime {
			get { return m_activationTime; }
			set { m_activationTime = value; }
		}

		/// <summary>
		/// Works like the four-argument overload but also hands out the internal buffer; only the
		/// first entries, up to the returned count, belong to this call, and later slots may hold
		/// colliders from earlier calls.
		/// </summary>
		public int HitOpponent (CharacterGroup opponentGroup, CharacterSide attackFacing, Transform attackingTransform, bool isAttackerBerseker, out Collider2D[] enemyHitArray) {
			int hitOpponentCount = HitOpponent (opponentGroup, attackFacing, attackingTransform, isAttackerBerseker);

			enemyHitArray = m_enemiesToHitArray;

			return hitOpponentCount;
		}

		///
		/// Attack the opponent detecting him with the helpe of the collider attribute
		///
		public virtual int HitOpponent (CharacterGroup opponentGroup, CharacterSide attackFacing, Transform attackingTransform, bool isAttackerBerseker) {
			// Rolled once per call, so every enemy hit by this call gets the same damage, impulse
			// and angle.
			float damage = attackData.RandomDamage;
			float impulse = attackData.RandomImpulse;
			float angle = attackData.RandomAngle;
			bool immediateRespawn = attackData.ImmediateRespawn;
			DamageMode mode = attackData.Mode;

			int enemyCount = GetEnemiesToHitArray(opponentGroup, m_enemiesToHitArray);
			for (int i = 0; i < enemyCount; ++i) {
				Collider2D enemyCollider = m_enemiesToHitArray[i];
				Character enemyChara = enemyCollider.gameObject.GetComponent<Character>();
				if (enemyChara == null) {
					// This fallback looks for the Character on the attached rigidbody's object
					// when the hit collider's own GameObject has none.
					enemyChara = enemyCollider.attachedRigidbody.GetComponent<Character>();
				}

				if (enemyChara != null) {
					Vector2 enemyPos = enemyChara.transform.position ;
					Vector2 impulseDirection = Vector2.zero;
					//COSINE is the closeness of the reference line to the X-axis
					float cosAngle = Mathf.Cos(angle); 
					//SINE is the closeness of the reference line to the Y-axis.
					//using Pythagorean identity we know that 1 = cosAngle^2 + sinAngle^2
					float sinAngle = Mathf.Sqrt(1.0f - cosAngle * cosAngle);
					// Example: a 30-degree roll, facing left, and impulse 10 give direction
					// (-0.866, 0.5) and impulse (-8.66, 5). Because sinAngle comes from a square
					// root, it is never negative, so -30 and 30 degrees both push upward.
					impulseDirection.Set(attackFacing == CharacterSide.RIGHT ? cosAngle : -cosAngle, sinAngle);
					ApplyHit(enemyChara, enemyCollider, impulse * impulseDirection,
						damage,
						immediateRespawn,
						isAttackerBerseker,
						mode);
				}
			}
			// The count covers every overlap found, including colliders without a Character and
			// targets skipped by hit limiting.
			return enemyCount;
		}

		/// <summary>
		/// Single-target variant for a collider found by other means; it skips the overlap query
		/// and does not use the hit buffer.
		/// </summary>
		public void HitOpponent (Collider2D enemyCollider, CharacterSide attackFacing, Transform attackingTransform, bool isAttackerBerseker) {
            Character enemyChara = enemyCollider.gameObject.GetComponent<Character>();
			if (enemyChara == null) {
				enemyChara = enemyCollider.attachedRigidbody.GetComponent<Character>();
            }

            if (enemyChara != null) {
				float damage = attackData.RandomDamage;
				float impulse = attackData.RandomImpulse;
				float angle = attackData.RandomAngle;
				bool immediateRespawn = attackData.ImmediateRespawn;
				DamageMode mode = attackData.Mode;

				Vector2 enemyPos = enemyChara.transform.position;
				Vector2 impulseDirection = Vector2.zero;
				float cosAngle = Mathf.Cos(angle); //COSINE is the closeness of the reference line to the X-axis
				float sinAngle = Mathf.Sqrt(1.0f - cosAngle * cosAngle); //SINE is the closeness of the reference line to the Y-axis, using Pythagorean identity we know that 1 = cosAngle^2 + sinAngle^2
				impulseDirection.Set(attackFacing == CharacterSide.RIGHT ? cosAngle : -cosAngle, sinAngle);
				ApplyHit(enemyChara, enemyCollider, impulse * impulseDirection,
					damage,
					immediateRespawn,
					isAttackerBerseker,
					mode);
			}
		}

		public bool StartAnimationOnAttack {
			get { return m_startAnimationOnAttack; }
			set { m_startAnimationOnAttack = value; }
		}

		/// <summary>
		/// Per-instance id from the constructor counter, read only by ApplyHit for hit limiting.
		/// </summary>
		int TechniqueUID {
			get { return m_techniqueUID; }
			set { m_techniqueUID = value; }
		}

		///
		/// Return the number of enemies detected by Chara with the GameObject containing
		/// the Collider2D named tecniqueCollider
		///
		protected int GetEnemiesToHitArray (CharacterGroup opponentGroup, Collider2D[] enemiesToHitArray) {
			ContactFilter2D contactFilter;
			contactFilter = new ContactFilter2D ();
			LayerMask layerMask = GameDB.Instance.layerGroup.GetLayerByGroup(opponentGroup);

			contactFilter.SetLayerMask(layerMask);
			// Trigger colliders count as hits, and the layer mask limits results to the opponent
			// group's layers.
			contactFilter.useTriggers = true;

			int enemyCount = Physics2D.OverlapCollider (tecniqueCollider, contactFilter, enemiesToHitArray);
			if(enemyCount > enemiesToHitArray.Length)
			{
				Debug.LogWarning("Enemies detected are more than the maximum specified.");
			}
			// Clamped so that the caller's loop stays inside the buffer.
			enemyCount = Math.Min(enemiesToHitArray.Length, enemyCount);

			return enemyCount;
		}

		///
		/// Apply Damage to the specified character knowing the character's collider that has been hit
		///
		protected virtual void ApplyHit(Character enemyChara, Collider2D enemyCollider, Vector2 impulse, float damage, bool immediateRespawn, bool isAttackerBerseker, DamageMode mode) {
			//Check if the chara has been hit in timeInterval seconds (the tecnique hit time interval allows more
			//attack tecniques to hit an enemy at the same time without overlapping)
			if (hitTimeIntervalPerChara > 0) {
				// Example: with an interval of 0.5 and a recorded time of 10.0 for this technique
				// on the target, a hit at 10.3 gives an elapsed time of 0.3 and is skipped.
				float attackCharacterHitElapsed = GameTimeManager.Time - enemyChara.GetTimedAttackTechnique(TechniqueUID);
				if (attackCharacterHitElapsed < hitTimeIntervalPerChara) {
					return;
				}
			}

			m_attackInfo.AttackType = attackType;

			m_attackInfo.AttackTecnhiqueUID = tecniqueId.Id;
			m_attackInfo.Impulse = impulse;
			// A berserker attacker deals the flat bersekerDamage instead of the rolled value, e.g.
			// a roll of 12 with bersekerDamage 0 gives 0.
			m_attackInfo.Damage = !isAttackerBerseker ? damage : bersekerDamage;
			m_attackInfo.ImmediateRespawn = immediateRespawn;
			m_attackInfo.FromBerseker = isAttackerBerseker;
			m_attackInfo.Mode = mode;
			m_attackInfo.StunInfo = stunInfo;
			m_attackInfo.FreezeInfo = freezeInfo;
			m_attackInfo.CanInterrrupt = canInterrupt;
			m_attackInfo.AttackCollider = tecniqueCollider;
			m_attackInfo.ParryLayer = parryLayer;

			//Attack the enemy chara
			bool attacked = enemyChara.ReceiveAttack(m_attackInfo);
			// Only hits the target accepted are recorded, and intervals at or below Mathf.Epsilon
			// record nothing. The call passes the current time and the current time plus the
			// interval, e.g. 10.0 and 10.5 for an interval of 0.5.
			if (attacked && hitTimeIntervalPerChara > Mathf.Epsilon) {
				float endTimeAttack = GameTimeManager.Time;
				float startTimeAttack = endTimeAttack + hitTimeIntervalPerChara;
				enemyChara.SetTimedAttackTechnique(TechniqueUID, endTimeAttack, startTimeAttack);
			}
		}
	}

	/* AttackTecniqueBehaviour.cs */
	public class AttackTecniqueBehaviour : MonoBehaviour {
		/// <summary>
		/// Start allocates this technique's hit buffer, which HitOpponent calls that query overlaps
		/// need.
		/// </summary>
		public AttackTecnique attackTecnique;

		private void Start() {
			attackTecnique.InitAttackTechnique ();
		}
	}

	/* ContinuousAttack.cs */
	[Serializable]
	public class ContinuousAttack {
		public ObjectId attackTechniqueId ;

		private bool m_attackStarted = false;
		private Character m_attackingChara;
		private AttackTecnique m_attackTechnique;

		public void SetupContinuousAttack(Character attackingChara, Collider2D attackingCollider, bool hasAnimation) {
			m_attackingChara = attackingChara ;

			// The technique comes from the character's simple attack module, and the setters below
			// change the returned technique's collider and animation flag.
			m_attackTechnique = m_attackingChara.attackManager.simpleAttackModule.GetAttackTechnique (attackTechniqueId);

			m_attackTechnique.tecniqueCollider = attackingCollider as BoxCollider2D;

			m_attackTechnique.StartAnimationOnAttack = hasAnimation;
		}

		public void SetupContinuousAttack(Character attackingChara, bool hasAnimation) {
			m_attackingChara = attackingChara ;

			m_attackTechnique = m_attackingChara.attackManager.simpleAttackModule.GetAttackTechnique (attackTechniqueId);

			m_attackTechnique.StartAnimationOnAttack = hasAnimation;
		}

		public void StartAttack() {
			// Refuses to start while any module of the character is in the middle of an attack.
			if (m_attackingChara != null && !m_attackingChara.attackManager.IsPerformingAttack ()) {
				SimpleAttack simpleAttack = m_attackingChara.attackManager.simpleAttackModule;
				if(simpleAttack != null)
				{
					// Every-frame mode with start and end times of 0: FixedUpdate treats the end
					// as infinite, so a hit is tried on each physics step after activation until
					// EndAttack.
					simpleAttack.StartAttackTecnique(m_attackTechnique, true, 0.0f);

					m_attackStarted = true;
				}
			}
		}

		public void EndAttack() {
			// Stops only an attack this object started; otherwise StopAttackTecnique is not
			// called.
			if (m_attackStarted) {
				SimpleAttack simpleAttack = m_attackingChara.attackManager.simpleAttackModule;
				if(simpleAttack != null)
				{
					simpleAttack.StopAttackTecnique();

					m_attackStarted = false;
				}
			}
		}
	}

	/* EnemyAttackBehaviour.cs */
	[RequireComponent(typeof(Collider2D))]
	public class EnemyAttackBehaviour : MonoBehaviour {
		//Character performing the attack
		public Character attackingChara;
		/// <summary>
		/// Indexed by tecniqueId in Awake; when two entries have equal ids, only the later one
		/// stays reachable.
		/// </summary>
		public List<AttackTecnique> attackList;
		private Dictionary<ObjectId, AttackTecnique> m_attackDictionary = new Dictionary<ObjectId, AttackTecnique>();

		private void Awake() {
			for (int i = 0; i < attackList.Count; ++i) {
				AttackTecnique attackTecnique = attackList [i];

				// Allocates each hit buffer in Awake, before animation events can call
				// HitOpponent.
				attackTecnique.InitAttackTechnique ();

				ObjectId attackTecniqueId = attackTecnique.tecniqueId;
				m_attackDictionary [attackTecniqueId] = attackTecnique;
			}
		}

		/// <summary>
		/// Entry point for animation events: the first ObjectId parameter names the technique, and
		/// a null parameter or an unknown id does nothing.
		/// </summary>
		public void HitOpponent(EventParameters eventParameters) {
			EventObjectIdParameter attackTecniqueIdParameter = eventParameters.objectIdParameterList[0];
			if (attackTecniqueIdParameter != null) {
				AttackTecnique attackTecnique = null;
				m_attackDictionary.TryGetValue (attackTecniqueIdParameter.value, out attackTecnique);
				if (attackTecnique != null) {
					CharacterGroup enemyGroup = Character.CharacterGroupManager.GetEnemyGroup(attackingChara);

					// Uses the attacker's side and berserker state as they are when the event
					// fires.
					attackTecnique.HitOpponent (enemyGroup, attackingChara.GetCharacterSide, attackingChara.transform, attackingChara.IsBerseker);
				}
			}
		}
	}
}
