/*
 * Turns an attack press into combo attacks for the formation's characters. A character starts its
 * next technique when it is idle, has a combo module with a next technique and detects at least
 * one enemy. When all detected enemies are on one side, the attack is turned toward them first. If
 * no character started an attack this way, one slot is picked at random and starts its next
 * technique without any enemy check.
 */
using UnityEngine;

namespace Storybook {

    [System.Serializable]
    public class StandardAttack {

        public void Update (bool attackInput, IFormation formation) {
            if (attackInput) {
                // Any character that attacks in the loop sets this, and several characters can
                // attack in the same call.
                bool attackLaunched = false;
                int characterCount = formation.GetCharacterCount ();

                // Uses character's attackManager to compute attack
                for (int i = 0; i < characterCount; i++) {
                    Character character = formation.GetCharacterInSlot (i);
                    if (!character.attackManager.IsPerformingAttack ()) {
                        ComboAttack comboAttack = character.attackManager.comboAttackModule;
                        if (comboAttack != null) {
                            ComboAttackTecnique comboTecnique = comboAttack.GetNextAttackTecnique ();
                            if (comboTecnique != null) {
                                int enemiesDetected = comboAttack.DetectEnemies ();
                                if (enemiesDetected > 0) {
                                    Collider2D[] detectedEnemies = comboAttack.DetectedEnemiesArray;
                                    CharacterSide enemiesSide;

                                    // The helper returns true when enemies are on both sides.
                                    // Otherwise all of them are on one side, enemiesSide names
                                    // that side, and the attack is turned toward it; with enemies
                                    // on both sides the module keeps its own side.
                                    bool oneSide = AreEnemiesOnBothSide (character, detectedEnemies, enemiesDetected, out enemiesSide);
                                    if (!oneSide) {
                                        comboAttack.OverrideSide (enemiesSide);
                                    }

                                    comboAttack.StartAttackTecnique (comboTecnique);
                                    attackLaunched = true;
                                }
                            }
                        }
                    }
                }
                if (!attackLaunched) {
                    // if there isn't any character attacking, choose one randomly
                    int randomCharacterInSlot = Random.Range (0, characterCount);
                    Character character = formation.GetCharacterInSlot (randomCharacterInSlot);
                    if (!character.attackManager.IsPerformingAttack ()) {
                        ComboAttack comboAttack = character.attackManager.comboAttackModule;
                        if (comboAttack != null) {
                            ComboAttackTecnique comboTecnique = comboAttack.GetNextAttackTecnique ();
                            if (comboTecnique != null) {
                                comboAttack.StartAttackTecnique (comboTecnique);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the first enemiesDetected entries and returns as soon as one enemy is at or left
        /// of the attacker and another is right of it. With the attacker at x 0, enemies at -1 and
        /// 2 return true, while enemies at 1 and 3 return false with enemySide RIGHT. An enemy at
        /// exactly the attacker's x counts as left, and with zero enemies the result is false with
        /// LEFT.
        /// </summary>
        private bool AreEnemiesOnBothSide (Character attackingChara, Collider2D[] detectedEnemiesArray, int enemiesDetected, out CharacterSide enemySide) {
            float x = attackingChara.transform.position.x;

            bool leftSideDetection = false;
            bool rightSideDetection = false;
            enemySide = CharacterSide.LEFT;

            for (int i = 0; i < enemiesDetected; i++) {
                float x2 = detectedEnemiesArray[i].transform.position.x;

                enemySide = x2 <= x ? CharacterSide.LEFT : CharacterSide.RIGHT;
                leftSideDetection = leftSideDetection || x2 <= x;
                rightSideDetection = rightSideDetection || x2 > x;
                if (leftSideDetection)
                    if (rightSideDetection) {
                        return true;
                    }
            }
            return false;
        }
    }

}
