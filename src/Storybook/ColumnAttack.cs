/*
 * Routes the formation's two attack inputs to per-character attack modules. Update sends a normal
 * attack, or a cannon attack while the elevator cannon special is locked, to PerformBasicAttack,
 * and sends a cannon attack with the special unlocked to PerformEnemyBulletAttack. Both paths scan
 * every slot for characters that are not mid-attack and have enemies in range, and start a
 * technique on each. When none starts, they fall back to one randomly chosen slot.
 * SetupColumnAttack must run first so that both specials are looked up from the SpecialManager.
 */
using UnityEngine;

namespace Storybook {

    [System.Serializable]
    public class ColumnAttack {
        /// <summary>
        /// Looked up in SetupColumnAttack; its unlock state picks the belt or plain bomb type for
        /// the enemy bullet technique.
        /// </summary>
        private ISpecial mEnemyBombSpecial;
        /// <summary>
        /// Its unlock state decides which of the two attack paths the cannon input takes in Update.
        /// </summary>
        private ISpecial m_elevatorCannon;

        [Header("Skill Info")]
        public ObjectId tapisCannonId = new ObjectId("ElevatorCannon", ObjectId.Usage.Animator);

        [Header("EnemyBomb")]
        public ObjectId EnemyBombId = new ObjectId("ElevatorCannonBomb special id", ObjectId.Usage.Animator);

        /// <summary>
        /// Offender count a cannon must reach before the last slot's character launches the enemy
        /// bullet technique at it; with 5, a cannon with 4 offenders still only gets uppercuts.
        /// </summary>
        [Header("NumHits")]
        public int NumRequiredHits = 5;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void SetupColumnAttack()
        {
            SpecialManager specialManager = Brigade.SpecialManager;
            // Both specials stay null when no SpecialManager exists.
            if (specialManager != null)
            {
                mEnemyBombSpecial = specialManager.GetSpecialById(EnemyBombId);
                m_elevatorCannon = specialManager.GetSpecialById(tapisCannonId);
            }
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void Update(bool attackInput, bool cannonAttackInput, IFormation formation) {

            // A normal attack input takes precedence. A cannon input while the cannon special is
            // locked becomes the same basic attack, so the else branch runs only for cannon input
            // with the special unlocked.
            if (attackInput || (cannonAttackInput && !m_elevatorCannon.IsUnlocked())) {

                //The user wants to use the regular attack
                PerformBasicAttack(formation);
            }
            else if(cannonAttackInput && m_elevatorCannon.IsUnlocked()){

                //The user wants to use the enemy power
                 PerformEnemyBulletAttack(formation);
            }
        }

        //---------------------------------------------------------------------
        private void PerformBasicAttack(IFormation formation) {
            //Perform the attack only if is any chara in formation that can perform the attack
            var characterCount = formation.GetCharacterCount();

            // Set when any slot starts an attack, which skips the random fallback below.
            bool isAttacking = false;

            //Get reference to the best chara that could hit an enemy
            for (int i = 0; i < characterCount; i++) {
                Character chara = formation.GetCharacterInSlot(i);
                // Characters already mid-attack are skipped so their current technique is not
                // restarted.
                if (!chara.attackManager.IsPerformingAttack()) {
                    var comboAttack = chara.attackManager.comboAttackModule;
                    if (comboAttack != null) {
                        var attataTecnique = comboAttack.GetNextAttackTecnique();
                        // A null technique means the combo module has nothing to offer next, and
                        // the slot is skipped.
                        if (attataTecnique != null) {

                            int numEnemiesDetected = comboAttack.DetectEnemies();

                            // Every qualifying slot attacks, not only the first, because the loop
                            // never breaks.
                            if (numEnemiesDetected > 0) {
                                comboAttack.StartAttackTecnique(attataTecnique, false, 0f, 0f);
                                isAttacking = true;
                            }
                        }
                    }
                }
            }

            //No enemies found, so, choose a random chara to stream somewhere :)
            if (!isAttacking) {

                // The int overload of Random.Range excludes the upper bound, so this picks a slot
                // from 0 to characterCount - 1.
                var chaId = Random.Range(0, characterCount);

                Character c = formation.GetCharacterInSlot(chaId);
                // The random character attacks only if it is free and has a next technique;
                // otherwise nothing happens on this call.
                if (!c.attackManager.IsPerformingAttack()) {
                    var comboAttack = c.attackManager.comboAttackModule;
                    if (comboAttack != null) {

                        var attataTecnique = comboAttack.GetNextAttackTecnique();
                        if (attataTecnique != null) {
                            comboAttack.StartAttackTecnique(attataTecnique, false, 0f, 0f);
                        }
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        //Perform enemies bullet attack, start with first chara found with enemies in range
        private void PerformEnemyBulletAttack(IFormation formation) {

            int charaCount = formation.GetCharacterCount();

            bool isAttacking = false;

            for (int i = 0; i < charaCount; i++) {
                Character chara = formation.GetCharacterInSlot(i);
                if (!chara.attackManager.IsPerformingAttack()) {
                    ElevatorCannonAttack attack = chara.attackManager.elevatorAttackModule;

                    if (attack != null) {
                        int numEnemiesDetected = attack.DetectEnemies();

                        if (numEnemiesDetected > 0) {
                            // Each detected enemy is handled in turn, so one character can have
                            // StartAttackTecnique called several times in a single pass.
                            for (int j = 0; j < numEnemiesDetected; j++) {
                                ElevatorCannonComponent cannon = attack.DetectedEnemiesArray[j].GetComponentInChildren<ElevatorCannonComponent>();
                                // Enemies with no ElevatorCannonComponent in their children get
                                // the alternative technique.
                                if (cannon == null) {
                                    AttackTecnique tecnique = attack.GetAlternativeTechnique();
                                    attack.StartAttackTecnique(tecnique, false, 0f, 0f);
                                    isAttacking = true;
                                }
                                else {
                                    int offendersCount = cannon.GetOffendersCount();
                                    // Only the character in the last slot launches the enemy
                                    // bullet, and only when the cannon has at least
                                    // NumRequiredHits offenders and its special has not begun. For
                                    // example, in a 3-slot formation with NumRequiredHits 5 and 5
                                    // offenders, slots 0 and 1 take the uppercut branch and slot 2
                                    // fires.
                                    if (offendersCount >= NumRequiredHits && i == charaCount - 1 && !cannon.IsSpecialStarted()) {
                                        var techninue = attack.GetEnemyBulletTechnique();
                                        // The attack type is written onto the returned technique
                                        // before it starts: the belt variant when the enemy bomb
                                        // special is unlocked, the plain bomb otherwise.
                                        techninue.attackType = (mEnemyBombSpecial.IsUnlocked() ? AttackType.ENEMY_BOMB_BELT : AttackType.ENEMY_BOMB);
                                        attack.StartAttackTecnique(techninue, false, 0f, 0f);
                                        isAttacking = true;
                                    }
                                    else {
                                        var techninue = attack.GetUppercutTechnique();
                                        // Once the cannon's special has started, no uppercut is
                                        // started against it and isAttacking is left as it was.
                                        if (!cannon.IsSpecialStarted()) {
                                            attack.StartAttackTecnique(techninue, false, 0f, 0f);
                                            isAttacking = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached when no slot started anything in the loop, including when the formation
            // found no enemies at all.
            if (!isAttacking) {
                PerformRandomAttack(formation);
            }
        }

        /// <summary>
        /// Same random choice as above, with the elevator module null-checked.
        /// </summary>
        private void PerformRandomAttack(IFormation formation) {
            //No enemies found, so, choose a random chara to stream somewhere :)
            var charaCount = formation.GetCharacterCount();

            var chaId = Random.Range(0, charaCount);

            Character c = formation.GetCharacterInSlot(chaId);
            if (!c.attackManager.IsPerformingAttack()) {
                ElevatorCannonAttack attack = c.attackManager.elevatorAttackModule;

                // Characters without an elevator attack module do nothing here.
                if (attack != null) {
                    var technique = attack.GetUppercutTechnique();
                    attack.StartAttackTecnique(technique, false, 0f, 0f);
                }
            }
        }
    }
}
