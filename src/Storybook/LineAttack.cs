/*
 * Turns the two attack inputs into per-character attack techniques for a line formation. Update
 * sends the regular input to the combo path, along with the cannon input while its skill is absent
 * or locked; otherwise the cannon input goes to the conveyor-belt path. That path classifies every
 * enemy a character detects into m_attackList, which FilterAttack reduces to the single
 * highest-priority technique and then clears before the next character. When nothing qualifies,
 * one random character attacks anyway, with a hop direction that depends on its distance from the
 * formation ends. SetupLineAttack must run first to fetch both specials.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Storybook {
	[System.Serializable]
	public class LineAttack {
		[Header("Skill Info")]
		public ObjectId tapisCannonId = new ObjectId ("TapisCannon", ObjectId.Usage.Animator);
		private ISpecial mEnemyBombSpecial;
		private ISpecial m_tapisCannonSkill;

		[Header("EnemyBomb")]
		public ObjectId EnemyBombId = new ObjectId ("TapisCannonBomb special id", ObjectId.Usage.Animator);

		[Header("NumHits")]
		public int NumRequiredHits = 3;
		[Header("Charcaters from both Border that launch enemy toward brigade center")]
		public int CharFromBorder = 3;
		/// <summary>
		/// Vertical distance above which an uppercut is chosen instead of the first uppercut.
		/// </summary>
		public float DistanceThreshold = 1.2f;
		private enum LineAttackType{ ALTERNATIVE, UPPERCUT, FIRSTUPPERCUT, ENEMYBULLET };
		/// <summary>
		/// Scratch list filled per character and emptied by FilterAttack.
		/// </summary>
		private List <LineAttackType>m_attackList = new List <LineAttackType>();
		public void SetupLineAttack(){
			SpecialManager specialManager = Brigade.SpecialManager;
			if (specialManager != null) {
				mEnemyBombSpecial = specialManager.GetSpecialById (EnemyBombId);
				m_tapisCannonSkill = specialManager.GetSpecialById (tapisCannonId);
			}
		}
		public void Update(bool attackInput, bool cannonAttackInput, IFormation formation){
			if (attackInput ||(cannonAttackInput && (m_tapisCannonSkill == null || !m_tapisCannonSkill.IsUnlocked()))) {
				PerformBasicAttack (formation);
			} else if (cannonAttackInput && m_tapisCannonSkill != null && m_tapisCannonSkill.IsUnlocked ()) {
				PerformEnemyBulletAttack (formation);
			}
		}
		/// <summary>
		/// Every idle character with a pending combo technique and at least one detected enemy
		/// attacks. If none did, one random slot tries its next technique without checking for
		/// enemies.
		/// </summary>
		void PerformBasicAttack(IFormation formation){
			bool performed = false;
			int charaCount = formation.GetCharacterCount ();
			for (int i = 0; i < charaCount; i++) {
				Character chara = formation.GetCharacterInSlot (i);
				if (!chara.attackManager.IsPerformingAttack ()) {
					ComboAttack comboAttackModule = chara.attackManager.comboAttackModule;
					if (comboAttackModule != null) {
						ComboAttackTecnique nextAttackTecnique = comboAttackModule.GetNextAttackTecnique ();
						if (nextAttackTecnique != null) {
							int detectedEnemies = comboAttackModule.DetectEnemies ();
							if (detectedEnemies > 0) {
								comboAttackModule.StartAttackTecnique (nextAttackTecnique, false, 0f, 0f);
								performed = true;
							}
						}
					}
				}
			}
			if (!performed) {
				// Random.Range with ints excludes the upper bound, so this picks a slot from 0 to
				// charaCount - 1.
				int charaNum = Random.Range (0, charaCount);
				Character chara = formation.GetCharacterInSlot (charaNum);
				if (!chara.attackManager.IsPerformingAttack ()) {
					ComboAttack comboAttackModule = chara.attackManager.comboAttackModule;
					if (comboAttackModule != null) {
						ComboAttackTecnique nextAttackTecnique = comboAttackModule.GetNextAttackTecnique ();
						if (nextAttackTecnique != null) {
							comboAttackModule.StartAttackTecnique (nextAttackTecnique, false, 0f, 0f);
						}
					}
				}
			}
		}
		void PerformEnemyBulletAttack(IFormation formation){
			int charaCount = formation.GetCharacterCount ();
			bool performed = false;
			for (int i = 0; i < charaCount; i++) {
				Character chara = formation.GetCharacterInSlot (i);
				if (!chara.attackManager.IsPerformingAttack ()) {
					ConveyorBeltAttack tapisAttackModule = chara.attackManager.tapisAttackModule;
					if (tapisAttackModule != null) {
						int detectedEnemies = tapisAttackModule.DetectEnemies ();
						if (detectedEnemies > 0) {
							for (int j = 0; j < detectedEnemies; j++) {
								ElevatorCannonComponent elevatorComponent = tapisAttackModule.DetectedEnemiesArray [j].GetComponentInChildren<ElevatorCannonComponent> ();
								// A detected enemy without an elevator cannon component gets the
								// alternative attack.
								if (elevatorComponent == null) {
									m_attackList.Add (LineAttackType.ALTERNATIVE);
									performed = true;
								} else if (elevatorComponent.IsAttackable ()) {
									int offendersCount = elevatorComponent.GetOffendersCount ();
									if (offendersCount >= NumRequiredHits && !elevatorComponent.IsSpecialStarted ()) { //ENEMY BULLET
										m_attackList.Add (LineAttackType.ENEMYBULLET);
										performed = true;
									} else if (!elevatorComponent.IsSpecialStarted ()) {
										//UPPER CUT
										Vector3 chPos = formation.GetCharacterInSlot (i).transform.position;
										Vector3 enPos = tapisAttackModule.DetectedEnemiesArray [j].transform.position;
										// E.g. a character at y 0 and an enemy at y 1.5 with
										// threshold 1.2 yield UPPERCUT; with the enemy at y 1.0
										// the result is FIRSTUPPERCUT.
										if (Mathf.Abs (chPos.y - enPos.y) > DistanceThreshold) {
											m_attackList.Add (LineAttackType.UPPERCUT);
										} else {
											m_attackList.Add (LineAttackType.FIRSTUPPERCUT);
										}
										performed = true;
									}
								} else {
									// A non-attackable cannon adds no attack but still counts as
									// handled, so no random fallback follows.
									performed = true;
								}									
							}
						}
					}
					if (m_attackList.Count != 0) {
						// Runs once per character after all its enemies are classified, so each
						// character starts at most one technique here.
						FilterAttack (tapisAttackModule, charaCount, i);
					}
				}
			}
			if (!performed) {
				// Fallback when no detected enemy was handled for any character.
				PerformRandomAttack (formation);
			}
		}
		void PerformRandomAttack(IFormation formation){
			int charaCount = formation.GetCharacterCount ();
			int charaNum = Random.Range (0, charaCount);
			Character chara = formation.GetCharacterInSlot (charaNum);
			if (!chara.attackManager.IsPerformingAttack ()) {
				ConveyorBeltAttack tapisAttackModule =  chara.attackManager.tapisAttackModule;
				if (tapisAttackModule != null) {
					ConveyorBeltTechnique baseAttack = tapisAttackModule.GetUppercutTechnique ();
					baseAttack.SetImpulseDirection (CalculateDirectionToHop (charaCount, charaNum));
					tapisAttackModule.StartAttackTecnique (baseAttack, false, 0f, 0f);
				}
			}
		}
		int CalculateDirectionToHop(int totalBrigadeCharacters, int currentCharacter){
			int dir;
			// E.g. with 8 characters and CharFromBorder 3, slots 5 to 7 get -1, slots 0 to 2 get
			// 1, and slots 3 and 4 get a random -1 or 1. When the ends overlap, as with 4
			// characters, the first test wins, so slot 1 gets -1.
			if (currentCharacter >= totalBrigadeCharacters - CharFromBorder) {
				dir = -1;
			} else if(currentCharacter < CharFromBorder) {
				dir = 1;
			} else {
				// Random.Range(0, 2) yields 0 or 1, mapped to -1 or 1.
				dir = Random.Range (0, 2) * 2 - 1;
			}
			return dir;
		}
		void FilterAttack(ConveyorBeltAttack attack, int characterCount, int currentCharaIndex){
			// Priority order is enemy bullet, uppercut, first uppercut, then alternative; only the
			// first match starts.
			if (m_attackList.Contains (LineAttackType.ENEMYBULLET)) {
				EnemyBulletTechnique enemyBullet = attack.GetEnemyBulletTechnique ();
				// The belt variant is used once the enemy bomb special is unlocked.
				enemyBullet.attackType = mEnemyBombSpecial != null && mEnemyBombSpecial.IsUnlocked () ? AttackType.ENEMY_BULLET_BELT : AttackType.ENEMY_BULLET;
				attack.StartAttackTecnique (enemyBullet, false, 0f, 0f);
			} else if (m_attackList.Contains (LineAttackType.UPPERCUT)) {
				ConveyorBeltTechnique uppercut = attack.GetUppercutTechnique ();
				uppercut.SetImpulseDirection (CalculateDirectionToHop (characterCount, currentCharaIndex));
				attack.StartAttackTecnique (uppercut, false, 0f, 0f);
			} else if (m_attackList.Contains (LineAttackType.FIRSTUPPERCUT)) {
				ConveyorBeltTechnique firstUppercut = attack.GetFirstUppercutTechnique ();
				firstUppercut.SetImpulseDirection (CalculateDirectionToHop (characterCount, currentCharaIndex));
				attack.StartAttackTecnique (firstUppercut, false, 0f, 0f);
			} else if (m_attackList.Contains (LineAttackType.ALTERNATIVE)) {
				AttackTecnique alternative = attack.GetAlternativeTechnique ();
				attack.StartAttackTecnique (alternative, false, 0f, 0f);
			}
			m_attackList.Clear ();
		}

	}
}
