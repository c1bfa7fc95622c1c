/*
 * Fires the merman song attack from the character tied to its special. SetupMermanSongLogic
 * registers the special on the formation and finds the slot whose character id matches the
 * special's associated character. Once the special is unlocked and input arrives, Update spawns
 * the effect at that character plus an offset. It then configures the effect with this object's
 * attack settings and flags that character's formation module to start the song.
 */
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class MermanSongLogic {
		[Tooltip("ID of the merman song skill")]
		public ObjectId mermanSongSpecialId = new ObjectId ("Merman song special id", ObjectId.Usage.Animator);
		[Tooltip("Firing position offset relative to the character associated to the time freeze skill")]
		public Vector3 firingPositionOffset = Vector3.zero;
		[Header ("Attack section")]
		[Tooltip("Id of the merman song attack/effect")]
		public ObjectId mermanSongEffectId = new ObjectId ("Merman song effect ID", ObjectId.Usage.Animator);
		[Tooltip("Attack data relative to the merman song attack")]
		public AttackData attackData;
		[Tooltip("Scale value")]
		public float scale;
		[Tooltip("Stun info relative to the merman song attack")]
		public StunInfo stunInfo;
		[Tooltip("Physics layer identifing the objects that will be hit")]
		public LayerMask collisionLayerMask;

		[System.NonSerialized]
		ISpecial m_mermanSongSpecial;
		[System.NonSerialized]
		IFormation m_formation;
		[System.NonSerialized]
		Character m_mermanSongChara;

		public void SetupMermanSongLogic(IFormation formation){
			m_formation = formation;
			m_formation.AddSpecial (mermanSongSpecialId);

			SpecialManager specialManager = Brigade.SpecialManager;
			if (specialManager != null) {
				m_mermanSongSpecial = specialManager.GetSpecialById (mermanSongSpecialId);
				ObjectId associatedCharaId = m_mermanSongSpecial.GetAssociatedCharaId ();
				for (int i = 0; i < m_formation.GetCharacterCount (); i++) {
					Character charaInSlot = m_formation.GetCharacterInSlot (i);
					// Only the first matching slot is kept; without a match, Update never fires
					// the attack.
					if (charaInSlot.characterId == associatedCharaId) {
						m_mermanSongChara = charaInSlot;
						break;
					}
				}
			}
		}
		public void Update(bool mermanSongActivation){
			if (m_mermanSongSpecial != null && m_mermanSongSpecial.IsUnlocked ()) {
				// TryUse is evaluated last, so a use is taken only when a character is available.
				if (mermanSongActivation && m_mermanSongChara != null && m_mermanSongSpecial.TryUse ()) {
					PerformMermanSongAttack ();
				}
			}
		}

		public void ResetLogic(){
		}

		void PerformMermanSongAttack(){
			EffectSystem effectSystem = EffectSystem.Instance;
			GameObject timeFreezer = effectSystem.SpawnBombEffect (mermanSongEffectId);
			// Without a spawned effect, the character is not flagged to start the song.
			if (timeFreezer == null) {
				return;
			}
			timeFreezer.transform.position = m_mermanSongChara.transform.position + firingPositionOffset;
			ExplosionEffect timeFreezerComp = timeFreezer.GetComponent<ExplosionEffect> ();
			timeFreezerComp.SetParams (scale, false);
			timeFreezerComp.attackTechnique.attackData = attackData;
			timeFreezerComp.attackTechnique.stunInfo = stunInfo;
			timeFreezerComp.collisionMaskLayer = collisionLayerMask;
			// The effect is configured while inactive and activated only afterwards, so it starts
			// with these values.
			timeFreezer.SetActive (true);
			SetStartMermanSong ();
		}
		void SetStartMermanSong(){
			for (int i = 0; i < m_formation.GetCharacterCount (); i++) {
				Character charaInSlot = m_formation.GetCharacterInSlot (i);
				// Compared by reference to find the slot whose formation module receives the start
				// flag.
				if (charaInSlot == m_mermanSongChara) {
					CharaFormationModule charaFormationModule = m_formation.GetCharaFormationModuleInSlot (i);
					charaFormationModule.IsStartMermanSong = true;
					break;
				}
			}
		}
	}
}
