/*
 * Drives jumping for every character in a formation during physics steps. FixedUpdate starts a
 * jump or double jump on a fresh press, then keeps setting upward velocity while the press is held
 * within the inputTime window, and finally damps vertical speed on landing. SaveState and
 * ResetLogic carry the hold timer, the release flag and double-jump availability into another
 * logic instance. SetupJumpLogic must run first so the double-jump special is looked up and
 * registered. AllocateJumpAid sizes the per-slot jump aid values before SetJumpAid or GetJumpAid
 * index into them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Storybook {
	[System.Serializable]
	public class JumpLogic {
		public float jumpSpeed;
		/// <summary>
		/// Length in seconds of the hold window. While it runs and input stays pressed, the jump
		/// speed is reapplied every physics step, so longer holds keep the upward speed for longer.
		/// </summary>
		public float inputTime = 0.2f;
			
		[Range(0f, 1f)]
		public float onLandDamp = 0.6f;

		[Header("Damp after jump")]
		public bool dampOnLandBehaviour;

		/// <summary>
		/// Number of air jumps granted each time a jump starts from the ground. Zero disables the
		/// double jump and skips registering its special.
		/// </summary>
		public int doubleJumpAvailable;
		[Header("DoubleJump")]
		public ObjectId doubleJumpSpecialId = new ObjectId("DoubleJump special id", ObjectId.Usage.Animator);

		private bool m_wasOnAir;
		private int m_doubleJumpCounter;
		private float m_inputTimer;
		private bool m_jumpHasBeenReleased = true;

		private List<float> m_jumpAidList = new List<float> ();

		private	ISpecial m_doubleJumpSpecial;

		public void SaveState(out CharacterControllerState charaControllerState){
			charaControllerState.jumpInputTimer = m_inputTimer;
			charaControllerState.jumpHasBeenReleased = m_jumpHasBeenReleased;
			// Only whether any double jump remains is saved, not how many.
			charaControllerState.canDoubleJump = m_doubleJumpCounter > 0;
		}

		public void ResetLogic(IFormation formation, ref CharacterControllerState prevCharaControllerState){
			m_jumpHasBeenReleased = prevCharaControllerState.jumpHasBeenReleased;
			m_wasOnAir = !formation.IsFormationOnGround();
			// The saved timer is reduced by the new configuration's build time, e.g. 0.15 left
			// minus a 0.1 build time leaves 0.05 of hold window.
			m_inputTimer = prevCharaControllerState.jumpInputTimer - formation.GetFormationConfiguration().GetConfigurationBuildTime();
			// When entering in a new mode, double jump counter must be updated too
			if (prevCharaControllerState.canDoubleJump) {
				m_doubleJumpCounter = doubleJumpAvailable;
			} else {
				m_doubleJumpCounter = 0;
			}
		}
		
		public void SetupJumpLogic(IFormation formation){

			SpecialManager specialManager = Brigade.SpecialManager;
			if (specialManager != null) {
				m_doubleJumpSpecial = specialManager.GetSpecialById(doubleJumpSpecialId);
			}
			if (doubleJumpAvailable > 0) {
				formation.AddSpecial (doubleJumpSpecialId);
			}
		}

		public bool FixedUpdate(float jumpInput, IFormation formation){
			bool jumpTriggered = false;
			float jumpTotalSpeed = 0f;
			// While the hold window runs, holding input keeps the jump speed, and releasing ends
			// the window at once.
			if (m_inputTimer > 0f) {
				if (jumpInput > 0f) {
					m_inputTimer -= Time.fixedDeltaTime;
					jumpTotalSpeed = jumpInput * jumpSpeed;
				} else {
					m_inputTimer = 0f;
				}

			}
			bool doubleJumpTriggered = false;
			// A new jump needs a press after a release and an expired hold window, so holding the
			// button never retriggers it.
			if (m_jumpHasBeenReleased && m_inputTimer <= 0f && jumpInput > 0f) {
				bool performingJump = false;
				if (formation.IsFormationOnGround ()) {
					m_doubleJumpCounter = doubleJumpAvailable;
					performingJump = true;
				}
				// canUseDoubleJump consumes a use of the special through TryUse, so it is only
				// evaluated when the formation is not on the ground.
				if (!performingJump && canUseDoubleJump()) {
					m_doubleJumpCounter--;
					doubleJumpTriggered = true;
					performingJump = true;
				}

				if (performingJump) {
					FormationModule formationModule = formation.GetFormationModule ();
					formationModule.IsJumpTriggered = true;
					jumpTotalSpeed = jumpInput * jumpSpeed;
					m_inputTimer = inputTime;
					m_jumpHasBeenReleased = false;
				}
			}
			// Standing on the ground without input clears remaining air jumps; the next ground
			// jump refills them.
			if (jumpInput <= 0f && formation.IsFormationOnGround ()) {
				m_doubleJumpCounter = 0;
			}
			if (doubleJumpTriggered) {
				FormationModule formationModule = formation.GetFormationModule ();
				formationModule.IsDoubleJumpTriggered = true;
			}
			bool formationIsOnCeil = formation.IsFormationOnCeil ();
			if (jumpTotalSpeed > 0f && !formationIsOnCeil) {
				int charaCount = formation.GetCharacterCount ();
				for (int i = 0; i < charaCount; i++) {
					float jumpAid = 0f;
					// Per-slot aid adds to the speed on ground jumps only, and slots beyond the
					// aid list get none. E.g. input 1, jumpSpeed 10 and aid 2 give velocity.y 12.
					if (!doubleJumpTriggered && i < m_jumpAidList.Count) {
						jumpAid = m_jumpAidList [i];
					}
					Character chara = formation.GetCharacterInSlot (i);
					Rigidbody2D rigidBody = chara.RigidBody;
					Vector2 velocity = rigidBody.velocity;
					velocity.y = jumpTotalSpeed + jumpAid;
					rigidBody.velocity = velocity;
				}
				jumpTriggered = true;
			}
			// Recorded every step, so the release flag reflects this step's input whatever was
			// assigned earlier in the step.
			m_jumpHasBeenReleased = jumpInput <= 0f;
			DampOnLand (formation);
			return jumpTriggered;
		}

		public void AllocateJumpAid(int jumpAidCount){
			m_jumpAidList.Clear ();
			for (int i = 0; i < jumpAidCount; i++) {
				m_jumpAidList.Add (0f);
			}
		}

		public void SetJumpAid(int charaIndex, float aidValue){
			// The index must be below the count given to AllocateJumpAid.
			m_jumpAidList [charaIndex] = aidValue;
		}
			
		public float GetJumpAid(int charaIndex){
			return m_jumpAidList[charaIndex];
		}

		void DampOnLand(IFormation formation){
			if (dampOnLandBehaviour) {
				bool formationOnGround = formation.IsFormationOnGround ();
				// Damps only on the step where the formation goes from airborne to grounded, e.g.
				// a vertical velocity of -5 with onLandDamp 0.6 becomes -3.
				if (m_wasOnAir) {	
					if (formationOnGround) {
						int charaCount = formation.GetCharacterCount ();
						for (int i = 0; i < charaCount; i++) {
							Character chara = formation.GetCharacterInSlot (i);
							Rigidbody2D rigidBody = chara.RigidBody;
							Vector2 velocity = rigidBody.velocity;
							velocity.y = velocity.y * onLandDamp;
							rigidBody.velocity = velocity;
						}
					}
				}
				// Updated only while the damping behaviour is enabled.
				m_wasOnAir = !formationOnGround;
			}
		}

		bool canUseDoubleJump(){
			return m_doubleJumpCounter > 0 && m_doubleJumpSpecial != null && m_doubleJumpSpecial.TryUse();
		}
	}
}
